/*
 * Defines a Flags set of device problems. Each member is a distinct power of two, so several
 * states combine in one uint value, and None (0) means no problem.
 */
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect
{
    [Flags]
    public enum DeviceErrorStates : uint
    {
        None = 0,
        IsDead = 1,
        WrongID = 2,
        WrongCoProcessorID = 4,
        WrongTargetIP = 8,
        WrongUnitType = 16,
        WrongAntenna = 32,
        WrongDBM = 64,
        WrongFB = 128,
        WrongBandwidth = 256,
        WrongFirmware = 512,
        ConnectedViaMoxa = 1024,
        WrongBus = 2048,
        DuplicateBus = 4096,
        TrackingInactive = 8192,
        UnsupportedFeatures = 16384,
        NoReplyReceived = 32768
    }
}
