/*
 * Holds one row of the file explorer: path id, name, path parts, modification value, size, folder
 * flag, sync state, icon and sync progress text. Only the SyncProgress setter raises
 * PropertyChanged. Every other setter just stores its value, so a bound view shows changes to
 * those properties only when the list itself is refreshed, for example by the Reset that
 * ReplaceItems raises.
 */
using System.ComponentModel;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

// ReSharper disable once IdentifierTypo
namespace syrinex.ui.helper
{
    public class FileExplorerObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Every field starts at its type's default until a property is set.
        /// </summary>
        public FileExplorerObject()
        {

        }

        private string _syncProgress;
        private long _pathId;
        private string _name;
        private string[] _nameAndPath;
        private long _dateModification;
        private long _size;
        private bool _isFolder;
        private SyncStateEnum _syncState;
        private ImageSource _icon;

        /// <summary>
        /// ObservableFileExplorerCollection.UpdateSyncProgress uses this id to find the row to
        /// update.
        /// </summary>
        public long PathId
        {
            get { return this._pathId; }
            set
            {
                this._pathId = value;
            }

        }

        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// Arrays are reference types, so the caller's array is kept here without being copied.
        /// </summary>
        public string[] NameAndPath
        {
            get { return this._nameAndPath; }
            set
            {
                this._nameAndPath = value;
            }
        }

        public long DateModification
        {
            get { return this._dateModification; }
            set
            {
                _dateModification = value;
            }
        }

        public long Size
        {
            get { return this._size; }
            set
            {
                this._size = value;
            }
        }

        public bool IsFolder
        {
            get { return _isFolder; }
            set
            {
                _isFolder = value;
            }
        }

        public SyncStateEnum SyncState
        {
            get { return this._syncState; }
            set
            {
                _syncState = value;
            }
        }

        public ImageSource Icon
        {
            get { return this._icon; }
            set
            {
                this._icon = value;
            }
        }

        public string SyncProgress
        {
            get => _syncProgress;
            // The setter is the only one that notifies, which lets progress updates appear without
            // refreshing the list.
            [MethodImpl(MethodImplOptions.NoInlining)] set
            {
                this._syncProgress = value;
                // The notification is sent after the field is stored, so handlers read the new
                // value. It fires even when the value is unchanged.
                this.OnPropertyChanged(global::Module.ae<string>(-644556118));
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call does nothing when no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
