/*
 * Previews an image file by reading all of its bytes from the repository folder and giving them to
 * the image control as a stream source. A missing repository, a missing file or any load error
 * shows the not-loaded label instead.
 */
using System;
using System.IO;
using syrinex.logger;
using syrinex.ui.helper;
using syrinex.vfs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syrinex.ui {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileTabPreviewImage : Grid, IItemSelectionListener {
        internal FileTabPreviewImage() {
            InitializeComponent();
            ThemeManager.Instance.ApplyToElement(lblImageNoLoaded);
        }


        public void ShowItem(long repoId, FileExplorerObject currentItem) {
            byte[] imgBytes;
            try {
                imgBytes = loadFileAsBytes(repoId, currentItem.NameAndPath);
            }
            catch (Exception e) {
                Logger.error(Logger.GetLogPrefix(), $"error on load preview for file with type image", e);
                lblImageNoLoaded.IsVisible = true;
                return;
            }

            // A null result means no repository folder or no file was found; the earlier image
            // source stays assigned, hidden only by the label.
            if (imgBytes == null) {
                lblImageNoLoaded.IsVisible = true;
                return;
            }

            lblImageNoLoaded.IsVisible = false;
            imgPreview.Source = null;
            try {
                // The factory makes a new MemoryStream over the same byte array on each call, so
                // every read of the source starts at the beginning.
                imgPreview.Source = ImageSource.FromStream(() => new MemoryStream(imgBytes));
            }
            catch (Exception) {
                lblImageNoLoaded.IsVisible = true;
            }
        }

        void IItemSelectionListener.NotifyItemSelected(long repoId, FileExplorerObject currentItem) {
            ShowItem(repoId, currentItem);
        }

        /// <summary>
        /// Returns null for an unknown repoId or a file that does not exist; read errors are thrown
        /// on to ShowItem's catch.
        /// </summary>
        private byte[] loadFileAsBytes(long repoId, string[] nameAndPath) {
            var repo = AppServices.AppServices.FolderLocator.GetRepositoryFolder(repoId);
            if (repo == null) {
                return null;
            }

            var file = repo.GetRelativeFile(nameAndPath);
            if (!file.Exists) {
                return null;
            }

            using var inputStream = file.GetReadStream();
            // The whole file is held in memory before decoding.
            var ms = new MemoryStream();
            inputStream.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
