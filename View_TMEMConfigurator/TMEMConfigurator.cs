/*
 * Declares shared contracts for the configurator view and holds no logic. It defines renderer and
 * render-control interfaces for drawing lines and strings, a communication state enum, and
 * delegates for background work and for sensor angle and module-control events. It also declares
 * interfaces for loading settings, calculating lanes and exposing info text, plus enums for
 * display, sensor page and topology modes.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Timers;

// Microsoft
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Resources;

// SmartFrame
using SmartFrame.App;
using SmartFrame.Basic;
using SmartFrame.Generics;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using SmartFrame.Modules.HW.SMSEthernet;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.WPF.Controls;

using System.Windows.Media.Animation;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public interface IMDXRenderer
    {
        void Invalidate();

        void UpdateLines(Object o, List<Line2D> lineList);

        void UpdateStrings(Object o, List<String2D> stringList);
        RenderControl GetRenderControl(Type type);

        System.Drawing.Color GetItemColor(Object itemSettings);
        TMEMConfiguratorSettings Settings { get; }
        event PropertyChangedEventHandler PropertyChanged;

    } // interface IMDXRenderer   


    /// <summary>
    /// Derives from IDisposable, so whoever obtains a RenderControl can release it through Dispose.
    /// </summary>
    public interface RenderControl : IDisposable
    {
        void Update();
        void Invalidate(Object o);
    }
    public enum CommunicationState
    {
        CONNECTED,
        ERROR,
        OPEN,
        INITIALIZED,
        DISCONNECTED
    }

    /// <summary>
    /// All three background-work delegates take the View_TMEMConfigurator and a
    /// BGWDelegateArguments context. The work delegate returns a string, the progress delegate
    /// returns a bool, and the third receives a String result.
    /// </summary>
    public delegate string BGWDelegate(View_TMEMConfigurator Master, BGWDelegateArguments Context);
    public delegate bool BGWProgressDelegate(View_TMEMConfigurator Master, BGWDelegateArguments Context, System.ComponentModel.ProgressChangedEventArgs e);
    public delegate void BGWOWFDelegate(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result);

    public delegate void SensorAngleEventHandler(object sender, SensorAngleEventArgs e);
    public delegate void SensorModCtrlEventHandler(object sender, SensorModCtrlDataEventArgs e);

    /// <summary>
    /// Declared with no access modifier, so it is internal to its assembly. EnsureValidSettings
    /// takes settings by ref, which lets an implementation replace the caller's TISFSettings
    /// instance.
    /// </summary>
    interface ISettingsLoader
    {
        Boolean Prepare();
        Boolean Commit(WContext.WorkModes workMode, TISFSettings settings);

        Boolean EnsureValidSettings(WContext.WorkModes mode, TISFConfiguration.WorkingMode modeEM, String fileToLoad, ref TISFSettings settings);
    }
    public interface ICalculatedLane
    {
        CalculatedLane getCalculatedLane(TISF.LaneSettings ls);
        void ResetCalculatedLane(TISF.LaneSettings ls);
    }

    public interface InfoOutput
    {
        String Info { get; set; }
    }

    public enum DisplayMode
    {
        Text,
        Image
    };

    public enum SensorPageMode
    {
        Default,
        ApplyDetected,
        AutoDetect
    }

    public enum TopologyModes
    {
        None,
        Setup,
        AutoDetect
    }

}
