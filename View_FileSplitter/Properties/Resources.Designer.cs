using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace SmartFrame.Modules.View.FileSplitter.Properties
{
    [CompilerGenerated]
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(Resources.resourceMan, null))
                {
                    ResourceManager resourceManager = new ResourceManager("SmartFrame.Modules.View.FileSplitter.Properties.Resources", typeof(Resources).Assembly);
                    Resources.resourceMan = resourceManager;
                }
                return Resources.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return Resources.resourceCulture;
            }
            set
            {
                Resources.resourceCulture = value;
            }
        }

        public static string btnCreateFile
        {
            get
            {
                return Resources.ResourceManager.GetString("btnCreateFile", Resources.resourceCulture);
            }
        }

        public static string FileSplitter
        {
            get
            {
                return Resources.ResourceManager.GetString("FileSplitter", Resources.resourceCulture);
            }
        }

        public static string lblavi
        {
            get
            {
                return Resources.ResourceManager.GetString("lblavi", Resources.resourceCulture);
            }
        }

        public static string lbldr2x
        {
            get
            {
                return Resources.ResourceManager.GetString("lbldr2x", Resources.resourceCulture);
            }
        }

        public static string lblFileOption
        {
            get
            {
                return Resources.ResourceManager.GetString("lblFileOption", Resources.resourceCulture);
            }
        }

        public static string lblummr2
        {
            get
            {
                return Resources.ResourceManager.GetString("lblummr2", Resources.resourceCulture);
            }
        }

        public static string logMsgAvi
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgAvi", Resources.resourceCulture);
            }
        }

        public static string logMsgCreateFiles
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgCreateFiles", Resources.resourceCulture);
            }
        }

        public static string logMsgCreatingFile
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgCreatingFile", Resources.resourceCulture);
            }
        }

        public static string logMsgDone
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgDone", Resources.resourceCulture);
            }
        }

        public static string logMsgDr2
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgDr2", Resources.resourceCulture);
            }
        }

        public static string logMsgDrx
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgDrx", Resources.resourceCulture);
            }
        }

        public static string logMsgFileNotFound
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgFileNotFound", Resources.resourceCulture);
            }
        }

        public static string logMsgInitialize
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgInitialize", Resources.resourceCulture);
            }
        }

        public static string logMsgInitilisationComplete
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgInitilisationComplete", Resources.resourceCulture);
            }
        }

        public static string logMsgStartEndPosition
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgStartEndPosition", Resources.resourceCulture);
            }
        }

        public static string logMsgUmrr2
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgUmrr2", Resources.resourceCulture);
            }
        }

        public static string logMsgVid
        {
            get
            {
                return Resources.ResourceManager.GetString("logMsgVid", Resources.resourceCulture);
            }
        }

        public static string ModuleName
        {
            get
            {
                return Resources.ResourceManager.GetString("ModuleName", Resources.resourceCulture);
            }
        }

        public static string msgDone
        {
            get
            {
                return Resources.ResourceManager.GetString("msgDone", Resources.resourceCulture);
            }
        }

        public static string msgDone2
        {
            get
            {
                return Resources.ResourceManager.GetString("msgDone2", Resources.resourceCulture);
            }
        }

        public static string msgMissingFile
        {
            get
            {
                return Resources.ResourceManager.GetString("msgMissingFile", Resources.resourceCulture);
            }
        }

        public static string msgWarning
        {
            get
            {
                return Resources.ResourceManager.GetString("msgWarning", Resources.resourceCulture);
            }
        }

        public static string msgWrongFile
        {
            get
            {
                return Resources.ResourceManager.GetString("msgWrongFile", Resources.resourceCulture);
            }
        }

        public static string str_Attention
        {
            get
            {
                return Resources.ResourceManager.GetString("str_Attention", Resources.resourceCulture);
            }
        }

        public static string str_DestFilename
        {
            get
            {
                return Resources.ResourceManager.GetString("str_DestFilename", Resources.resourceCulture);
            }
        }

        public static string str_Files
        {
            get
            {
                return Resources.ResourceManager.GetString("str_Files", Resources.resourceCulture);
            }
        }

        public static string str_kdlyAssociate
        {
            get
            {
                return Resources.ResourceManager.GetString("str_kdlyAssociate", Resources.resourceCulture);
            }
        }

        internal Resources()
        {
        }
    }
}
