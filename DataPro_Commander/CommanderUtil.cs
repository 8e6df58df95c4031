/*
 * Runs a single SMS command carried in an SFCommand and reports the outcome in that SFCommand's
 * Results list. SendBatchSMSCommand reads the command, sender ID and device ID from the parameters
 * and decides between a query and an action. It then routes the request to the matching
 * ParameterBatchHelper call for UATv1, UATv2, UATv4 or generic frames. EnsureHWManager obtains an
 * SMSDeviceManager by raising a Get request through a command output source and reading the reply
 * from the same SFCommand's Results. Both methods communicate only through Results, whose first
 * entry tells whether the request was handled.
 */
using System;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.App.Manager;
using System.Reflection;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Util;
using SmartFrame.Modules.DataPro.Commander.Properties;

namespace SmartFrame.Modules.DataPro.Commander
{
    public static class CommanderUtil
    {
        /// <summary>
        /// handle SFCommand with Parameter SMSCommand as single batch
        /// </summary>
        public static void SendBatchSMSCommand(ParameterBatchHelper parameterBatchHelper, SFCommand sfCommand)
        {
            // Results start as [false], so every early return, including a failed parameter
            // validation, reports failure. On normal completion they become [true, done], and on
            // an exception [false, message].
            sfCommand.Results.Clear();
            sfCommand.Results.Add(false);

            try
            {
                // The parameters must be an SMSCommand, the sender ID and the receiving device ID,
                // which are read below by index 0, 1 and 2.
                if (!sfCommand.ValidateParameter(new Type[] { typeof(SmartFrame.Modules.View.SMSCommand.SMSCommand), typeof(int), typeof(int) }))
                    return;

                SmartFrame.Modules.View.SMSCommand.SMSCommand parSMSCommand = sfCommand.GetParameter<SmartFrame.Modules.View.SMSCommand.SMSCommand>(0);
                // Any mode other than Write counts as a query.
                bool isQuery = parSMSCommand.ParReadWrite != ReadWriteModes.Write; // "Query" instead "Read" to avoid mis-interpretation as File I/O !!!

                object objOut = null;
                int txSenderID = sfCommand.GetParameter<int>(1);
                int rxDeviceID = sfCommand.GetParameter<int>(2);
                int section = parSMSCommand.ParAction.getInt();
                int ParNo = parSMSCommand.ParNumber.getInt();
                // parValue is the value converted by CommandUtil.getParValue. Most branches pass
                // it, but the UATv1 query passes the command's ParValue instead.
                object parValue = CommandUtil.getParValue(parSMSCommand);

                bool done = false;

                #region UATv1 Query Action 
                if (parSMSCommand.SendAsUAT) // UAT frames
                {
                    switch (parSMSCommand.UATFormatVersion)
                    {
                        case UATFormatVersions.UATv1:
                            if (isQuery)
                                done = parameterBatchHelper.BatchSingleUATQuery(txSenderID, rxDeviceID, section, ParNo, parSMSCommand.ParValue, parSMSCommand.ParReadWrite, ref objOut, true);
                            else
                                done = parameterBatchHelper.BatchSingleUATAction(txSenderID, rxDeviceID, section, ParNo, parValue, parSMSCommand.ParReadWrite);
                            break;
                        case UATFormatVersions.UATv2:
                            if (isQuery)
                                done = parameterBatchHelper.BatchSingleUATQuery(txSenderID, rxDeviceID, section, ParNo, parValue, parSMSCommand.ParReadWrite, ref objOut, parSMSCommand.UATv2Index1, parSMSCommand.UATv2Index2, parSMSCommand.UATv2Index3, parSMSCommand.UATv2Index4, true);
                            else
                                done = parameterBatchHelper.BatchSingleUATAction(txSenderID, rxDeviceID, section, ParNo, parValue, parSMSCommand.ParReadWrite, parSMSCommand.UATv2Index1, parSMSCommand.UATv2Index2, parSMSCommand.UATv2Index3, parSMSCommand.UATv2Index4);
                            break;
                        case UATFormatVersions.UATv4:
                            // The device is looked up by txSenderID, and its software info
                            // supplies the version and interface ID that the UATv4 calls need.
                            // Without it, Results become [false, no-matching-device text].
                            var deviceProxy = SMSDeviceManager.GetDevice(txSenderID);
                            var deviceSWInfo = deviceProxy == null ? null : DeviceProxyUtil.SWInfo(deviceProxy);
                            if (deviceSWInfo == null)
                            {
                                sfCommand.Results.Clear();
                                sfCommand.Results.Add(false);
                                sfCommand.Results.Add(Resources.str_SFResult_NoMatchingDevice);
                                return;
                            }

                            // For UATv4 the query decision is remade from MessageType:
                            // ParameterRead, UAT_Print_v4 and UAT_Question_v4 are queries, and any
                            // other type is sent as an action. If UserIfcID holds no value, .Value
                            // throws and the catch turns that into a failure result.
                            if (isQuery = parSMSCommand.MessageType== MessageType.ParameterRead || parSMSCommand.MessageType == MessageType.UAT_Print_v4 || parSMSCommand.MessageType == MessageType.UAT_Question_v4)
                                done = parameterBatchHelper.BatchSingleUATQuery(txSenderID, rxDeviceID, section, ParNo, parValue, parSMSCommand.MessageType, ref objOut, parSMSCommand.UATv2Index1, parSMSCommand.UATv2Index2, deviceSWInfo, deviceSWInfo.VersionMM(), (SMSInterfaceUtils.InterfaceID)deviceSWInfo.UserIfcID.Value , true);
                            else
                                done = parameterBatchHelper.BatchSingleUATAction(txSenderID, rxDeviceID, section, ParNo, parValue, parSMSCommand.MessageType, parSMSCommand.UATv2Index1, parSMSCommand.UATv2Index2, deviceSWInfo, deviceSWInfo.VersionMM(), (SMSInterfaceUtils.InterfaceID)deviceSWInfo.UserIfcID.Value);
                            break;
                        // An unsupported format only logs a warning; Results still end as [true,
                        // false], meaning handled but not executed.
                        default:
                            done = false;
                            ErrorManager.Warning($"SendBatchSMSCommand: {parSMSCommand.UATFormatVersion} not supported.");
                            break;
                    }
                }
                else // generic frames
                {
                    if (isQuery)
                        done = parameterBatchHelper.BatchSingleQuery(txSenderID, rxDeviceID, section, ParNo, parValue, parSMSCommand.ParReadWrite, ref objOut, true);
                    else
                        done = parameterBatchHelper.BatchSingleAction(txSenderID, rxDeviceID, section, ParNo, parValue, parSMSCommand.ParReadWrite);
                }
                #endregion // UATv1 Query Action

                // Results[0] set to true means the request was processed, and Results[1] carries
                // done from the batch helper.
                sfCommand.Results[0] = true;
                sfCommand.Results.Add(done); // reqested operation executed (yes/no)
            }
            catch (Exception x)
            {
                sfCommand.Results.Clear();
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("Unexpected exception in SendBatchSMSCommand:" + Environment.NewLine + x.Message);
            }
        }

        #region helper functions
        /// <summary>
        /// get SMSDeviceManager instance from DataProInterpretation module
        /// </summary>
        public static bool EnsureHWManager(TDataSource<SFCommand> commandOutput, ref SMSDeviceManager hwManager)
        {
            // Nothing is requested when a manager is already known or there is no output source.
            // In the second case true is returned even though hwManager may still be null.
            if (hwManager != null || commandOutput == null) return true; // no source ...

            try
            {// ask for Hardware Manager object
                SFCommand command = new SFCommand(SFCommandSwitch.SetParameter);
                command.Parameters.Clear();
                command.Parameters.Add(SMSModuleParameterDef.Op.Get);
                command.Parameters.Add("SMSDeviceManager");
                command.Results.Clear();
                // The receiver must fill Results with [true, manager] synchronously during
                // RaiseNewDataEvent. Any other shape of Results leaves hwManager unchanged.
                commandOutput.RaiseNewDataEvent(new DataEventArgs(command));
                if (command.Results != null && command.Results.Count == 2)
                    if (command.Results[0] is bool && ((bool)command.Results[0]))
                        hwManager = command.Results[1] as SMSDeviceManager;
            }
            catch { }

            // Exceptions from the request are swallowed, so the result is simply whether a manager
            // was obtained.
            return hwManager != null;
        }
        #endregion
    }


}
