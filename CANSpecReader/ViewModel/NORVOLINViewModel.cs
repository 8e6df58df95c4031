/*
 * Keeps one FileViewModel per loaded file, keyed by the file's path, and tracks the view the user
 * selected; Update rebuilds the views for the files it is given.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;


namespace CANSpecReader.ViewModel
{
    public class NORVOLINViewModel : SmartFrame.Basic.INotifyPropertyChangedImpl
    {
        private Dictionary<string, FileViewModel> _NORVOLINFileViews { get; set; } =
            new Dictionary<string, FileViewModel>();

        public Dictionary<string, FileViewModel> NORVOLINFileViews
        {
            get
            {
                return this._NORVOLINFileViews;
            }
            // Only assigning a different dictionary notifies; Update edits the current instance in
            // place.
            set
            {
                if (this._NORVOLINFileViews != value)
                {
                    this._NORVOLINFileViews = value;
                    this.NotifyPropertyChanged("NORVOLINFileViews");
                }
            }
        }

        private FileViewModel _SelectedNORVOLINFileViews { get; set; }

        public FileViewModel SelectedNORVOLINFileView
        {
            get
            {
                return this._SelectedNORVOLINFileViews;
            }
            // Raises a notification on every assignment, even of the same view.
            set
            {
                this._SelectedNORVOLINFileViews = value;
                this.NotifyPropertyChanged("SelectedNORVOLINFileView");
            }
        }

        public void Update(Dictionary<string, NORVOLINFile> norvolinFiles)
        {
            foreach (var item in norvolinFiles)
            {
                // Removing first lets Add succeed for a key already present, where Add would
                // otherwise throw.
                if (this.NORVOLINFileViews.ContainsKey(item.Key))
                    this.NORVOLINFileViews.Remove(item.Key);
                // Each view is built fresh, so its saved baseline is the file as just loaded.
                // Entries not in norvolinFiles stay untouched.
                this.NORVOLINFileViews.Add(item.Key, new ViewModel.FileViewModel(item));
            }
        }




    }
}
