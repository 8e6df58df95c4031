/*
 * Manages a recent-files list by handing storage to an IFileListStorage and menu display to an
 * IMenuBuilder; it also implements the storage interface itself. Adding or removing a file first
 * updates storage and, if that succeeds, rebuilds the menu from a copy of the stored list. The
 * rebuild passes callbacks that raise RecentFileMenuItemClick or clear the list. Either handler
 * may be null, in which case the matching operations do nothing or report false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Collections.Specialized;
using SmartFrame.Basic;
using System.Linq;

namespace SmartFrame.Generic
{
  public class FileHistoryManager : Component, FileHistoryManager.IFileListStorage
  {
    public interface IFileListStorage
    {
      void Initialize();
      IEnumerable<string> Files { get; set; }
      bool AddRecentFile(string FilePathRelativeOrAbsolute);
      bool RemoveRecentFile(string FilePathRelativeOrAbsolute);
    }

    public interface IMenuBuilder
    {
      void ClearRecentFiles();
      void RebuildMenus(IEnumerable<string> files, Action<string> fileMenuItemClick, string clearListMenuItemText, Action clearListMenuItemClick);
    }

    private string clearListMenuItemText;
    private IFileListStorage storage;
    public event Action<StringCollection> ClearListMenuItemClick;
    public event Action<string> RecentFileMenuItemClick;

    public FileHistoryManager(
      IFileListStorage fileListStorage,
      IMenuBuilder menuBuilder)
    {
      this.StorageHandler = fileListStorage;
      this.MenuBuilderHandler = menuBuilder;
    }

    public string ClearListMenuItemText
    {
      get => this.clearListMenuItemText;
      set
      {
          this.clearListMenuItemText = value;
          // Rebuilds the menu at once, so the clear entry shows the new text.
          this.RefreshRecentFilesMenu();
      }
    }

    public IMenuBuilder MenuBuilderHandler { get; set; }

    public IFileListStorage StorageHandler
    {
      get => this.storage;
      set
      {
        this.storage = value;
        // Each assignment, including the one made by the constructor, initializes the new storage
        // straight away.
        this.storage?.Initialize();
      }
    }

    public void Initialize()
    {
        this.StorageHandler?.Initialize();
    }

    [Browsable(false)]
    public IEnumerable<string> Files
    {
        get
        {
            if (null == this.StorageHandler)
            {
                return new List<string>();
            }
            // Hands out a new list, so the menu builder and callers never iterate the storage's
            // own sequence.
            return new List<string>(this.StorageHandler.Files);
        }

        set
        {
            if (null != this.StorageHandler)
            {
                this.StorageHandler.Files = value;
            }
        }
    }

    public bool AddRecentFile(string FilePathRelativeOrAbsolute)
    {
      bool ret = false;
      try
      {
        // Only a path that is not blank, that resolves to an existing file and that storage
        // accepts makes the result true. Any exception gives false.
        ret = !string.IsNullOrWhiteSpace(FilePathRelativeOrAbsolute);
        ret &= File.Exists(FileUtil.GetAbsolutePath(FilePathRelativeOrAbsolute));

        // Because &= does not short-circuit, storage is asked to add the path even when the
        // earlier checks failed; the result is still false then.
        ret &= this.StorageHandler?.AddRecentFile(FilePathRelativeOrAbsolute) ?? false;

        if (ret)
        {
              this.RefreshRecentFilesMenu();
        }
      }
      catch (Exception)
      {
        return false;
      }
      return ret;
    }

    public bool RemoveRecentFile(string FilePathRelativeOrAbsolute)
    {
      bool ret = false;
      try
      {
        ret = this.StorageHandler?.RemoveRecentFile(FilePathRelativeOrAbsolute) ?? false;

        if (ret)
        {
              this.RefreshRecentFilesMenu();
        }

      }
      catch (Exception)
      {
        return false;
      }
      return ret;
    }

    protected void RefreshRecentFilesMenu()
    {
        // Uses the Files copy, which is empty when there is no storage.
        this.MenuBuilderHandler?.RebuildMenus(this.Files, this.OnRecentFileMenuItemClick, this.ClearListMenuItemText, this.OnClearListMenuItemClick);
    }

    private void OnRecentFileMenuItemClick(string file)
    {
      this.RecentFileMenuItemClick?.Invoke(file);
    }

    private void OnClearListMenuItemClick()
    {
      // The list is copied before storage is cleared, so ClearListMenuItemClick handlers receive
      // the files that were removed. Exceptions while clearing are swallowed and the event still
      // fires.
      StringCollection slist = new StringCollection();
      slist.AddRange(this.Files.ToArray());
      try
      {
        if (null != this.StorageHandler)
        {
          this.StorageHandler.Files = null;
        }
        this.MenuBuilderHandler?.ClearRecentFiles();
      }
      catch (Exception)
      {
      }
      this.ClearListMenuItemClick?.Invoke(slist);
    }
  }
}
