/*
 * Abstract base for instruments reached over a TCP connection. It holds one TCPIPHelper per
 * instance, splits an identity reply into manufacturer, model and options, and turns reply strings
 * into numbers, falling back to zero. Derived classes pass the identity reply to ProcessIdentity,
 * then read the Identity, Manufacturer and Model properties.
 */
using System;
using System.Collections.Generic;
using static SmartFrame.Modules.HW.Helper.Ethernet.EthernetCommon;
using SmartFrame.Util;

namespace SmartFrame.Modules.HW.Helper.Ethernet
{
    public abstract class TCPInstrument
    {
        protected TCPIPHelper cConnection = new TCPIPHelper();

        protected List<string> identityList = new List<string>();
        protected List<string> optionsList = new List<string>();

        #region private atributes

        protected string strIdentity = "Not Assigned";
        protected string strManufacturer = "Not Assigned";
        protected string strModel = "Not Assigned";

        #endregion

        #region construction

        protected TCPInstrument()
        {
        }

        #endregion

        #region properties

        public string Identity
        {
            get { return strIdentity; }
        }

        public string Manufacturer
        {
            get { return strManufacturer; }
        }

        public string Model
        {
            get { return strModel; }
        }

        #endregion

        #region identity methods

        /// <summary>
        /// With delimiter ',' the reply "Maker,M1,O1,O2" gives manufacturer "Maker", model "M1" and
        /// options "O1" and "O2". A reply with no delimiter sets only the manufacturer, and the
        /// model keeps "Not Assigned".
        /// </summary>
        protected void ProcessIdentity(string strIdentityToProcess, char[] delimiters)
        {
            strIdentity = strIdentityToProcess;
            identityList.Clear();
            // The Identity property returns the string stored on the line above, so that string is
            // what gets split.
            identityList.AddRange(Identity.Split(delimiters));
            if (identityList.Count > 0)
            {
                strManufacturer = identityList[0];
            }

            if (identityList.Count > 1)
            {
                strModel = identityList[1];
            }

            if (identityList.Count > 2)
            {
                for (int i = 2; i <= (identityList.Count - 1); i++)
                {
                    optionsList.Add(identityList[i]);
                }
            }
        }

        #endregion

        #region communication convert methods

        /// <summary>
        /// The CRLF is removed and the text trimmed before conversion. Any exception yields 0.0, so
        /// a failed parse looks the same as a real zero reading.
        /// </summary>
        protected double ReadDouble(string strBuffer)
        {
            try
            {
                return HMIConverter.getDouble(strBuffer.Replace("\r\n", "").Trim());
            }
            catch
            {
            }
            return 0.0;
        }


        /// <summary>
        /// int.Parse uses the current culture. Any failure, including null input, yields 0.
        /// ReadInt32 below behaves the same way.
        /// </summary>
        protected int ReadInteger(string strBuffer)
        {
            int result = 0;
            try
            {
                result = int.Parse(strBuffer.Replace("\r\n", "").Trim());
            }
            catch
            {
            }
            return result;
        }

        protected int ReadInt32(string strBuffer)
        {
            int result = 0;
            try
            {
                result = int.Parse(strBuffer.Replace("\r\n", "").Trim());
            }
            catch
            {
            }
            return result;
        }

        #endregion
    }
}
