/*
 * Holds update metadata with a software version block read by data-contract serialization; it
 * counts as a valid type only when the base class reports a COM hub update.
 */
using System.Runtime.Serialization;

namespace SmartFrame.Basic.Download
{
    [DataContract]
    public class COMHubMetaFile : UpdateMetaFile
    {
        [DataMember(Name = "SOFTWARE_VERSION_INFO")]
        public SoftwareVersionInfo VersionInfo
        {
            get;
            set;
        }

        public override bool IsValidType
        {
            get
            {
                return this.IsCOMHubUpdate;
            }
        }
    }
}
