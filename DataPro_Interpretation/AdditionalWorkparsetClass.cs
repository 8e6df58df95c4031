/*
 * Holds FPGA identification values, a message index and a gap flag, and MsgNameClass names the
 * message entries for each value. Reset puts an instance back into its freshly created state, so
 * one object can be reused. Clone gives a full copy because every instance field is a value type.
 * The static iMaxMsgNo is shared by all instances and is not touched by Reset or Clone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class AdditionalWorkparsetClass : ICloneable
    {
        /// <summary>
        /// Max number of msgs can be 20 if you have more Msgs please adjust this value
        /// </summary>
        public static int iMaxMsgNo = 20;

        [Description("FPGA_Id")]
        public UInt16     u16FpgaId;
        [Description("FPGA_Revision")]
        public UInt16     u16FpgaRevision;
        [Description("FPGA_Version")]
        public UInt32     u32FpgaVersion;
        [Description("FPGA_RFE_Type")]
        public UInt32     u32FpgaRfeType;    
        [Description("FPGA_Build_Info")]
        public UInt16     u16FpgaBuildInfo;

        /// <summary>
        /// Has no Description attribute, unlike the FPGA fields above.
        /// </summary>
        public UInt16 u16MsgIndex;

        /// <summary>
        /// Starts true and Reset sets it back to true, so true is the state of both a fresh
        /// instance and a reset instance.
        /// </summary>
        public bool bNoGap = true;
               
        /// <summary>
        /// class with all variable names for the msg components
        /// </summary>
        public static class MsgNameClass
        {
            /// <summary>
            /// u16_fpga_id
            /// </summary>
            public static readonly List<string> FpgaId = new List<string> { "u16_fpga_id" };
            /// <summary>
            /// u16_fpga_revision
            /// </summary>
            public static readonly List<string> FpgaRevision = new List<string> { "u16_fpga_revision" };
            /// <summary>
            /// u32_fpga_version
            /// </summary>
            public static readonly List<string> FpgaVersion = new List<string> { "u32_fpga_version" };
            /// <summary>
            /// u32_fpga_rfe_type , or u16_fpga_build_features
            /// </summary>
            public static readonly List<string> FpgaRfeType = new List<string> { "u32_fpga_rfe_type", "u16_fpga_build_features" };
            /// <summary>
            /// u16_fpga_build_info
            /// </summary>
            public static readonly List<string> FpgaBuildInfo = new List<string> { "u16_fpga_build_info" };
            /// <summary>
            /// Modsig_u16_message_index
            /// </summary>
            public static readonly List<string> MessageIndex = new List<string> { "Modsig_u16_message_index" };
        }

        #region Function

        /// <summary>
        /// Restores the same values a new instance has: bNoGap is true and every numeric field is
        /// zero.
        /// </summary>
        public void Reset()
        {
            bNoGap          = true;
            u16MsgIndex     = 0;

            u16FpgaId       = 0;
            u16FpgaRevision = 0;
            u32FpgaVersion  = 0;
            u32FpgaRfeType  = 0;
            u16FpgaBuildInfo= 0;
        }

        public object Clone()
        {
            AdditionalWorkparsetClass _MyClone = new AdditionalWorkparsetClass();
            // Every instance field is a value type, so the memberwise copy shares nothing with the
            // original.
            _MyClone = this.MemberwiseClone() as AdditionalWorkparsetClass;
            return _MyClone;
        }
        #endregion
    }
}
