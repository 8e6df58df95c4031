/*
 * Creates a recent-files menu item and hands it to a MenuStripFileHistoryManager, together with a
 * file list storage and a callback for the chosen file; the item is then read back through
 * MenuItem. The item's Tag carries a MenuItemHandling whose access attribute lists user levels
 * that are not allowed. Dispose clears the manager's StorageHandler and drops the manager, after
 * which MenuItem returns null.
 */
using System;
using System.Windows.Forms;
using SmartFrame.App.Module;
using static SmartFrame.Generic.FileHistoryManager;

namespace SmartFrame.App.Settings
{
    public class RecentFilesContextMenu : IDisposable
    {
        /// <summary>
        /// Read from the resources once, when the class is first used, and applied whenever no
        /// title format is passed.
        /// </summary>
        private static string DefRecentFilesTitleFormat = Properties.Resources.mnuItem_RecentFiles;

        public Generic.MenuStripFileHistoryManager HistoryManager { get; private set; }

        public ToolStripMenuItem MenuItem
        {
            get { return HistoryManager?.RecentFileMenuItem; }
        }
        /// <param name="action">The Action with the selected File as parameter.</param>
        /// <param name="type">type attached after "recent" in the Title</param>
        /// <param name="titelFormat">Format for the Title: "Recent {0}Files".</param>
        public RecentFilesContextMenu(IFileListStorage storage, Action<string/* SelectedFile */> action, string type = null, string titelFormat = null)
        {
            if (titelFormat == null) titelFormat = DefRecentFilesTitleFormat;
            // Example: type "Video" becomes "Video ", which gives the title "Recent Video Files"
            // with the format "Recent {0}Files" and the name "RFCMVideo ". A null type gives
            // "Recent Files" and the name "RFCM".
            type = type == null ? "" : type + " ";

            var AllowedUserLevelAttr =
                new App.Settings.Module.App.SFPropertyAccessControlAttribute()
                {
                    NotAllowedUserLevels = new Module.App.SFUserLevel[] 
                        { Module.App.SFUserLevel.CALSARIX_Controller, Module.App.SFUserLevel.CALSARIX_SDL,
                        Module.App.SFUserLevel.CALSARIX_ServiceTech, Module.App.SFUserLevel.CalTechnican,
                        Module.App.SFUserLevel.CalEngineer }
                };
            var filehandling = new MenuItemHandling(MenuSwitch.File, MenuSwitch.Toolbar, 0, AllowedUserLevelAttr);
            var item = new ToolStripMenuItem()
            {
                Name = $"RFCM{type}",
                Text = string.Format(titelFormat, type),
                Tag = new MenuItemHandling(MenuSwitch.File, MenuSwitch.Toolbar, 0, AllowedUserLevelAttr)                
            };

            HistoryManager = new Generic.MenuStripFileHistoryManager(item, storage, action);
        }
        #region IDisposable Support

        #region IDisposable Support
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every call after the first a no-op.
            if (!disposedValue)
            {
                // Reached here only with true, from Dispose. The manager's StorageHandler is set
                // to null before the manager itself is released.
                if (disposing)
                {
                    if (HistoryManager != null) HistoryManager.StorageHandler = null;
                    HistoryManager = null;
                }

                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #endregion
    }
}
