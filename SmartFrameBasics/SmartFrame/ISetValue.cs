/*
 * A typed set-and-reset contract in the SmartFrame namespace, separate from the non-generic
 * ISetValue in SmartFrame.Basic.CANSpec.
 */
using System;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using SmartFrame.Basic.CANSpecUtils.RRCommand;
using SmartFrame.Basic;

namespace SmartFrame
{
    public interface ISetValue<TValue> where TValue : IConvertible
    {
        void Set(TValue newValue);
        void Reset();
    }
}
