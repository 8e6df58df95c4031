/*
 * Specializes the file history manager for WinForms menus. A nested builder fills a
 * ToolStripMenuItem's drop-down with one entry per recent file, plus an optional separator and
 * clear entry. The constructor uses a default builder when none is given, connects the callbacks
 * to the base events, sets the parent menu item and builds the menu once. Entries show paths
 * shortened with an ellipsis to the parent item's width, and keep the full path in Tag and the
 * tooltip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.Basic;

namespace SmartFrame.Generic
{
    public class MenuStripFileHistoryManager : FileHistoryManager
  {
    public MenuStripFileHistoryManager(
            ToolStripMenuItem parentMenuItem,
            IFileListStorage storageHandler,
      Action<string> onRecentFileClick,
      MenuStripMenuBuilder MenuBuilder = null,
      Action<System.Collections.Specialized.StringCollection> onClearRecentFilesClick = null
      ) : base(storageHandler, (MenuBuilder ?? new MenuStripMenuBuilder()))
    {
      // The parent item must be set before the first rebuild, because the builder does nothing
      // without it.
      this.menuBuilder.RecentFileMenuItem = parentMenuItem;
      if (null != onRecentFileClick)
      {
        this.RecentFileMenuItemClick += onRecentFileClick;
      }

      if (null != onClearRecentFilesClick)
      {
        this.ClearListMenuItemClick += onClearRecentFilesClick;
      }

      this.RefreshRecentFilesMenu();
    }

    /// <summary>
    /// This is null if the handler was replaced by a builder of another type; then
    /// RecentFileMenuItem reads null and ignores writes.
    /// </summary>
    private MenuStripMenuBuilder menuBuilder { get => this.MenuBuilderHandler as MenuStripMenuBuilder; }

    [System.ComponentModel.DefaultValue(null)]
    public ToolStripMenuItem RecentFileMenuItem
    {
      get => this.menuBuilder?.RecentFileMenuItem;
      set
      {
        if (null != this.menuBuilder)
        {
          this.menuBuilder.RecentFileMenuItem = value;
          this.RefreshRecentFilesMenu();
        }
      }
    }

      public class MenuStripMenuBuilder : IMenuBuilder
      {
        #region private members
        private Action<string> fileMenuItemClickAction;
        #endregion

        #region public fields
        public ToolStripMenuItem RecentFileMenuItem { get; set; }
        #endregion

        #region public & protected functions
        protected virtual string CompactPath(string stringToCompact, Font font, int maxWidthInPts)
        {
            // With ModifyString, TextRenderer writes the shortened text into the string it is
            // given, so a copy keeps the caller's path unchanged.
            string result = string.Copy(stringToCompact);

            TextRenderer.MeasureText(
                 result,
              font,
              new System.Drawing.Size(maxWidthInPts, 0),
              TextFormatFlags.ModifyString | TextFormatFlags.PathEllipsis);

            // Keeps the text only up to the first NUL character, dropping the rest of the modified
            // buffer.
            return (string.Concat(result.TakeWhile(c => (0 != c))));
        }

        public virtual void ClearRecentFiles()
        {
            if (null == this.RecentFileMenuItem )
            {
                return;
            }

                this.RecentFileMenuItem.DropDownItems.Clear();
                this.RecentFileMenuItem.Enabled = false;
        }

        public virtual void RebuildMenus(IEnumerable<string> files, Action<string> fileMenuItemClick, string clearListMenuItemText = null, Action clearListMenuItemClick = null)
        {
            if (null == this.RecentFileMenuItem)
            {
                return;
            }

            this.RecentFileMenuItem.DropDownItems.Clear();
            // OnFileMenuItemClick uses this callback, and each rebuild replaces it.
            this.fileMenuItemClickAction = fileMenuItemClick;

            foreach (var f in files)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(this.CompactPath(f, this.RecentFileMenuItem.Font, this.RecentFileMenuItem.Width), null, this.OnFileMenuItemClick)
                {
                    Tag = f,
                    ToolTipText = f,
                };

                this.RecentFileMenuItem.DropDownItems.Add(item);
            }

            // With no files the parent item is hidden and disabled, and no clear entry is added.
            this.RecentFileMenuItem.Visible = this.RecentFileMenuItem.Enabled = this.RecentFileMenuItem.DropDownItems.Count > 0;

            if (this.RecentFileMenuItem.Enabled && !string.IsNullOrEmpty(clearListMenuItemText))
            {
                this.RecentFileMenuItem.DropDownItems.Add("-");
                // The lambda captures the callback passed to this rebuild, so a later rebuild does
                // not change it for entries that already exist.
                this.RecentFileMenuItem.DropDownItems.Add(clearListMenuItemText, null, (o, e) => { clearListMenuItemClick?.Invoke(); });
            }
        }

        private void OnFileMenuItemClick(object sender, EventArgs e)
        {
          if (sender is ToolStripMenuItem menuItem)
          {
              // Passes the full path kept in Tag, not the shortened text that is shown.
              this.fileMenuItemClickAction.Invoke(menuItem.Tag.ToString());
          }
        }
        #endregion
      }
    }
}
