/*
 * Shows an icon chosen by the selected item's file extension, taking the item either through
 * ShowItem directly or through the selection listener call, which forwards to it. The icon is
 * rebuilt on every call, with no state kept between items.
 */
using System;
using System.Runtime.CompilerServices;
using syrinex.ui.helper;
using syrinex.vfs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syrinex.ui {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileTabPreviewDefault : Grid, IItemSelectionListener {
        internal FileTabPreviewDefault() {
            InitializeComponent();
        }


        public void ShowItem(long repoId, FileExplorerObject currentItem) {
            // The extension is the text after the last dot, lowercased; "photo.JPG" gives "jpg",
            // while "README" or "name." give no extension and leave the icon empty.
            var ext = currentItem.Name.LastIndexOf('.');
            var src = ext != -1 && ext + 1 < currentItem.Name.Length
                ? currentItem.Name.Substring(ext + 1).ToLowerInvariant()
                : null;
            // imgSrc stays null when there is no extension, so the assignment below clears any
            // icon left from the previous item.
            ImageSource imgSrc = null;
            if (src != null) {
                // The path is FolderImgPath with the extension appended, e.g. "jpg". The second
                // argument is true only when the item's SyncState is Missing.
                var iconSource = new syrinex.ui.helper.StreamImageSource(
                    $"{UITools.FolderImgPath}{src}",
                    currentItem.SyncState == SyncStateEnum.Missing,
                    true);
                imgSrc = iconSource.ToImageSource();
            }

            imgExtension.Source = imgSrc;
        }

        void IItemSelectionListener.NotifyItemSelected(long repoId, FileExplorerObject currentItem) {
            // Selection events take the same path as direct calls.
            ShowItem(repoId, currentItem);
        }
    }
}
