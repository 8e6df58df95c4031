/*
 * Defines the event arguments that carry parameter commands to a CommandEventHandler. Each
 * single-command class turns its constructor arguments into one query through a private
 * setCommandParameters. That method reorders device and bus into the query's bus-first order and
 * fixes the data type to Int. The UAT variant also stamps a numeric UAT version that matches how
 * many indices were given. BatchCommandEventArgs reuses those constructors to build queries, keeps
 * only the query and sorts plain and UAT queries into two separate lists. Each CommandType
 * constructor builds a preset query for exactly one matching type.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.View.RALBETOCommand
{
    public delegate void CommandEventHandler(object source, CommandEventArgs e);
    
    public abstract class CommandEventArgs : EventArgs
    {
        public delegate void CommandResultDelegate(object resultValue);
        /// <summary>
        /// Public delegate field that stays null until a caller assigns it. Nothing in these
        /// classes invokes it, and BatchCommandEventArgs does not copy it from the commands it
        /// absorbs.
        /// </summary>
        public CommandResultDelegate HandleCommandResult;
        /// <summary>
        /// NONE is 0. Each preset is handled by one class only: SAVE_TO_EEPROM_DSP by
        /// SingleCommandEventArgs and UAT_SAVE_TO_EEPROM_COPROCESSOR by SingleUATCommandEventArgs.
        /// </summary>
        public enum CommandType { NONE = 0, SAVE_TO_EEPROM_DSP = 1, UAT_SAVE_TO_EEPROM_COPROCESSOR = 2,};
    }

    public class SingleCommandEventArgs : CommandEventArgs
    {
        /// <summary>
        /// Stays null after the parameterless constructor, or after a CommandType the switch below
        /// does not handle.
        /// </summary>
        public ParameterBatchHelperUtils.ParameterQueryToSend Query { get; private set; }

        public SingleCommandEventArgs()
        {}

        /// <summary>
        /// Only SAVE_TO_EEPROM_DSP builds a query: action 136, parameter 0, value 0, written with
        /// no read-back. NONE or UAT_SAVE_TO_EEPROM_COPROCESSOR leave Query null.
        /// </summary>
        public SingleCommandEventArgs(int deviceID, int busNr, CommandType type)
        {
            switch (type)
            {
                case CommandType.SAVE_TO_EEPROM_DSP:
                    setCommandParameters(deviceID,
                                         busNr,
                                         136,
                                         0,
                                         0,
                                         ReadWriteModes.Write,
                                         true);
                    break;
                default:
                    break;
            }
        }

        public SingleCommandEventArgs(int deviceID,
                                      int busNr,
                                      int action,
                                      int parameter,
                                      int value,
                                      ReadWriteModes mode,
                                      bool noReadBack)
            : this()
        {
            // The chained parameterless constructor does nothing, so this call is the only place
            // Query gets set for this overload.
            setCommandParameters(deviceID, busNr, action, parameter, value, mode, noReadBack);
        }

        private void setCommandParameters(int deviceID, int busNr, int action, int parameter, int value, ReadWriteModes mode, bool noReadBack)
        {
            // The query takes bus first and device second, the reverse of this method's order. The
            // label string is the device ID, and the data type is always Int, matching the int
            // value parameter.
            Query = new ParameterBatchHelperUtils.ParameterQueryToSend(busNr,
                                                                       deviceID,
                                                                       action,
                                                                       parameter,
                                                                       value,
                                                                       mode,
                                                                       DataTypes.Int,
                                                                       CommandUtil.Bus(busNr),
                                                                       deviceID.ToString(),
                                                                       noReadBack);
        }
    }

    public class SingleUATCommandEventArgs : CommandEventArgs
    {
        /// <summary>
        /// Backing field written only by setCommandParameters; null until that runs.
        /// </summary>
        private ParameterBatchHelperUtils.UATParameterQueryToSend query;

        public ParameterBatchHelperUtils.UATParameterQueryToSend Query
        {
            get { return query; }
        }
       
        public SingleUATCommandEventArgs()
        {}

        /// <summary>
        /// Only UAT_SAVE_TO_EEPROM_COPROCESSOR builds a query: action 265, parameter 30, value 0, a
        /// write with no read-back, all eight indices 0, tagged UATv1. Any other type leaves Query
        /// null and skips the version line with it.
        /// </summary>
        public SingleUATCommandEventArgs(int deviceID, int busNr, CommandType type)
        {
            switch (type)
            {
                case CommandType.UAT_SAVE_TO_EEPROM_COPROCESSOR:
                    setCommandParameters(deviceID,
                                         busNr,
                                         265,
                                         30,
                                         0,
                                         ReadWriteModes.Write,
                                         true,
                                         0,
                                         0,
                                         0,
                                         0,
                                         0,
                                         0,
                                         0,
                                         0);
                    Query.UATVersion = CommandUtil.ConvertUATVersionEnum2Int(UATFormatVersions.UATv1);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A write without read-back.
        /// </summary>
        public SingleUATCommandEventArgs(int deviceID, int busNr, int action, int parameter, int value)
            : this(deviceID, busNr, action, parameter, value, ReadWriteModes.Write, true)
        {
        }

        /// <summary>
        /// No indices are given, so all eight are 0 and the query is tagged UATv1.
        /// </summary>
        public SingleUATCommandEventArgs(int deviceID,
                                         int busNr,
                                         int action,
                                         int parameter,
                                         int value,
                                         ReadWriteModes mode,
                                         bool noReadback)
            : this()
        {
            setCommandParameters(deviceID, busNr, action, parameter, value, mode, noReadback, 0, 0, 0, 0, 0, 0, 0, 0);
            
            // This must follow setCommandParameters, because Query is null until that call. Unlike
            // DeviceBatch, this sets the numeric UATVersion directly rather than the enum tag.
            Query.UATVersion = CommandUtil.ConvertUATVersionEnum2Int(UATFormatVersions.UATv1);
        }

        /// <summary>
        /// Four indices with the other four 0, tagged UATv2.
        /// </summary>
        public SingleUATCommandEventArgs(int deviceID,
                                         int busNr,
                                         int action,
                                         int parameter,
                                         int value,
                                         ReadWriteModes mode,
                                         bool noReadback,
                                         ushort index0,
                                         ushort index1,
                                         ushort index2,
                                         ushort index3)
            : this()
        {
            setCommandParameters(deviceID, busNr, action, parameter, value, mode, noReadback, index0, index1, index2, index3, 0, 0, 0, 0);
           
            Query.UATVersion = CommandUtil.ConvertUATVersionEnum2Int(UATFormatVersions.UATv2);
        }

        /// <summary>
        /// All eight indices, tagged UATv3; the version follows the index count, as in
        /// DeviceBatch's AddUATEntry overloads.
        /// </summary>
        public SingleUATCommandEventArgs(int deviceID,
                                         int busNr,
                                         int action,
                                         int parameter,
                                         int value,
                                         ReadWriteModes mode,
                                         bool noReadback,
                                         ushort index0,
                                         ushort index1,
                                         ushort index2,
                                         ushort index3,
                                         ushort index4,
                                         ushort index5,
                                         ushort index6,
                                         ushort index7) : this()
        {
            setCommandParameters(deviceID,
                               busNr,
                               action,
                               parameter,
                               value,
                               mode,
                               noReadback,
                               index0,
                               index1,
                               index2,
                               index3,
                               index4,
                               index5,
                               index6,
                               index7);

            Query.UATVersion = CommandUtil.ConvertUATVersionEnum2Int(UATFormatVersions.UATv3);
        }

        private void setCommandParameters(int deviceID,
                                          int busNr,
                                          int action,
                                          int parameter,
                                          int value,
                                          ReadWriteModes mode,
                                          bool noReadback,
                                          ushort index0,
                                          ushort index1,
                                          ushort index2,
                                          ushort index3,
                                          ushort index4,
                                          ushort index5,
                                          ushort index6,
                                          ushort index7)
        {
            // Same bus-first order and fixed Int data type as the plain variant; noReadback and
            // the eight indices pass straight through.
            query = new ParameterBatchHelperUtils.UATParameterQueryToSend(busNr,
                                                                          deviceID,
                                                                          action,
                                                                          parameter,
                                                                          value,
                                                                          mode,
                                                                          DataTypes.Int,
                                                                          CommandUtil.Bus(busNr),
                                                                          deviceID.ToString(),
                                                                          noReadback,
                                                                          index0,
                                                                          index1,
                                                                          index2,
                                                                          index3,
                                                                          index4,
                                                                          index5,
                                                                          index6,
                                                                          index7);
        }
    }

	/// <summary>
	/// Accumulates commands into two lists by kind: plain queries in Querys and UAT queries in
	/// UATQuerys. Nothing here merges or orders entries across the two.
	/// </summary>
	public class BatchCommandEventArgs : CommandEventArgs
	{
        private List<ParameterBatchHelperUtils.ParameterQueryToSend> querys = new List<ParameterBatchHelperUtils.ParameterQueryToSend>();
        private List<ParameterBatchHelperUtils.UATParameterQueryToSend> uatQuerys = new List<ParameterBatchHelperUtils.UATParameterQueryToSend>();

        /// <summary>
        /// Returns the live list, not a copy, so callers that add or remove entries change the
        /// batch itself.
        /// </summary>
        public List<ParameterBatchHelperUtils.ParameterQueryToSend> Querys
        {
			get
			{
				return this.querys;
			}
		}

        public List<ParameterBatchHelperUtils.UATParameterQueryToSend> UATQuerys
        {
            get
            {
                return this.uatQuerys;
            }
        }

        /// <summary>
        /// A throwaway SingleCommandEventArgs builds the query; only its Query is kept.
        /// </summary>
        public void addCommand(int deviceID, int busNr, int action, int parameter, int value, ReadWriteModes mode, bool noReadBack)
		{
			SingleCommandEventArgs cmd = new SingleCommandEventArgs(deviceID, busNr, action, parameter, value, mode, noReadBack);
			this.Querys.Add(cmd.Query);
		}

		/// <summary>
		/// Only SAVE_TO_EEPROM_DSP yields a query; for any other type the constructed Query is
		/// null, and null is what gets added to Querys.
		/// </summary>
		public void addCommand(int deviceID, int busNr, CommandType type)
		{
			SingleCommandEventArgs cmd = new SingleCommandEventArgs(deviceID, busNr, type);
			this.Querys.Add(cmd.Query);
		}

        /// <summary>
        /// No indices: the added query is tagged UATv1.
        /// </summary>
        public void addUATCommand(int deviceID, int busNr, int action, int parameter, int value, ReadWriteModes mode, bool noReadBack)
        {
            SingleUATCommandEventArgs cmd = new SingleUATCommandEventArgs(deviceID, busNr, action, parameter, value, mode, noReadBack);
            this.uatQuerys.Add(cmd.Query);
        }

        /// <summary>
        /// Four indices: the added query is tagged UATv2.
        /// </summary>
        public void addUATCommand(int deviceID, int busNr, int action, int parameter, int value, ReadWriteModes mode, bool noReadBack, ushort index0, ushort index1, ushort index2, ushort index3)
        {
            SingleUATCommandEventArgs cmd = new SingleUATCommandEventArgs(deviceID, busNr, action, parameter, value, mode, noReadBack, index0, index1, index2, index3);
            this.uatQuerys.Add(cmd.Query);
        }

        /// <summary>
        /// Eight indices: the added query is tagged UATv3.
        /// </summary>
        public void addUATCommand(int deviceID, int busNr, int action, int parameter, int value, ReadWriteModes mode, bool noReadBack, ushort index0, ushort index1, ushort index2, ushort index3, ushort index4, ushort index5, ushort index6, ushort index7)
        {
            SingleUATCommandEventArgs cmd = new SingleUATCommandEventArgs(deviceID, busNr, action, parameter, value, mode, noReadBack, index0, index1, index2, index3, index4, index5, index6, index7);
            this.uatQuerys.Add(cmd.Query);
        }

        /// <summary>
        /// Only UAT_SAVE_TO_EEPROM_COPROCESSOR yields a query; any other type adds null to
        /// UATQuerys.
        /// </summary>
        public void addUATCommand(int deviceID, int busNr, CommandType type)
        {
            SingleUATCommandEventArgs cmd = new SingleUATCommandEventArgs(deviceID, busNr, type);
            this.uatQuerys.Add(cmd.Query);
        }

        /// <summary>
        /// Sorts by runtime type: single plain commands go to Querys and single UAT commands to
        /// UATQuerys. The same query object is added rather than a copy, since the query types are
        /// classes. A null command, or any other subclass such as another BatchCommandEventArgs, is
        /// ignored without error.
        /// </summary>
        public void addCommand(CommandEventArgs command)
		{
            if (command is SingleCommandEventArgs)
            {
                SingleCommandEventArgs cmd = command as SingleCommandEventArgs;
                this.Querys.Add(cmd.Query);
            }
            else if (command is SingleUATCommandEventArgs)
            {
                SingleUATCommandEventArgs cmd = command as SingleUATCommandEventArgs;
                this.UATQuerys.Add(cmd.Query);
            }
		}
	}
}
