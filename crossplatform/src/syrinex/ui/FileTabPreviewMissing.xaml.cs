/*
 * Fixed preview for a missing file: the constructor applies the theme to the label, and selecting
 * an item changes nothing.
 */
using syrinex.ui.helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syrinex.ui {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileTabPreviewMissing : Grid, IItemSelectionListener {
        public FileTabPreviewMissing() {
            InitializeComponent();
            // The label is styled by the theme through its ClassId.
            ThemeManager.Instance.ApplyToElement(lblFileMissing);
        }

        /// <summary>
        /// Left empty because the shown content does not depend on the selected item.
        /// </summary>
        public void ShowItem(long repoId, FileExplorerObject currentItem) {
        }

        void IItemSelectionListener.NotifyItemSelected(long repoId, FileExplorerObject currentItem) {
            ShowItem(repoId, currentItem);
        }
    }
}
