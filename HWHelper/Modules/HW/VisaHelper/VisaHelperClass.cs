/*
 * Wraps one NI-VISA message-based session to a GPIB instrument. The constructor opens it from a
 * board and address. The public OpenSession opens only resources that the local manager lists.
 * CloseSession disposes the session and clears the open flag.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.NI4882;
using NationalInstruments.VisaNS;

namespace SmartFrame.Modules.HW.VisaHelper
{
    public class VisaHelperClass
    {
        private bool RM_open = false;
        private MessageBasedSession mbSession;
        public VisaHelperClass(int i32GPIBBoard, int GpIBAdress)
        {
            OpenSession(i32GPIBBoard, GpIBAdress);
        }

        public bool OpenSession(int i32GPIBBoard, int GpIBAdress)
        {
            bool bSucceed = false;
            // For board 0 and address 5, this builds "GPIB0::5::INSTR".
            string strResource = @"GPIB" + i32GPIBBoard.ToString() + "::" + GpIBAdress.ToString() + "::INSTR";
            // If the resource is not listed, any current session is closed instead of opened.
            if (ResourcesList.Contains(strResource))
            {
                bSucceed = OpenSession(strResource);
            }
            else
            {
                CloseSession();
            }
            return bSucceed;
        }
        private bool OpenSession(string strResource)
        {
            bool bSucceed = false;
            // Closing first disposes any session that is already held before a new one replaces
            // it.
            CloseSession();

            mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(strResource);
            if (mbSession != null)
            {
                // The open flag is set true only when the open call reports success.
                bSucceed = RM_open = (mbSession.LastStatus == VisaStatusCode.Success);
            }

            return bSucceed;
        }

        public void CloseSession()
        {
            if (mbSession != null)
            {
                mbSession.Dispose();
            }
            RM_open = false;
        }
        public MessageBasedSession MbSession => mbSession;

        /// <summary>
        /// The local resource manager is queried afresh with the pattern "?*" on each access.
        /// </summary>
        public static List<string> ResourcesList 
            => new List<string>(ResourceManager.GetLocalManager().FindResources("?*"));
    }
}
