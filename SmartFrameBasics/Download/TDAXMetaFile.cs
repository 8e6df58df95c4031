/*
 * Meta file variant valid only for non-camera updates that the base class accepts, adding the
 * deserialized SOFTWARE_VERSION_INFO block.
 */
using System.Runtime.Serialization;

namespace SmartFrame.Basic.Download
{
    [DataContract()]
    public class TDAXMetaFile : UpdateMetaFile
    {
        public override bool IsValidType
        {
             get { return (base.IsValidType && !IsCameraUpdate);}
        }

        [DataMember(Name = "SOFTWARE_VERSION_INFO")]
        public SoftwareVersionInfo VersionInfo
        {
            get;
            set;
        }
    }
}
