using syrinex.ui.helper;
using Xamarin.Forms;

namespace syrinex.ui
{
    /// <summary>
    /// The first preview tab: the selected file's name, size, modification date and sync state, shown through the file
    /// list's converters.
    /// </summary>
    public class FileTabDetails : StackLayout, IItemSelectionListener
    {
        private Label lbDetailsName = new Label { ClassId = "lbDetailsName", FontAttributes = FontAttributes.Bold };
        private Label lbDetailsSize = new Label { ClassId = "lbDetailsSize" };
        private Label lbDetailsDate = new Label { ClassId = "lbDetailsDate" };
        private Label lbDetailsSyncState = new Label { ClassId = "lbDetailsSyncState" };

        internal FileTabDetails()
        {
            Margin = new Thickness(15, 5, 5, 5);
            lbDetailsName.SetBinding(Label.TextProperty, nameof(FileExplorerObject.Name));
            lbDetailsSize.SetBinding(Label.TextProperty, nameof(FileExplorerObject.Size), converter: new FileExplorerSizeConverter());
            lbDetailsDate.SetBinding(Label.TextProperty, nameof(FileExplorerObject.DateModification), converter: new FileExplorerDateConverter());
            lbDetailsSyncState.SetBinding(Label.TextProperty, nameof(FileExplorerObject.SyncState), converter: new FileExplorerSyncStateConverter());
            lbDetailsSyncState.SetBinding(Label.TextColorProperty, nameof(FileExplorerObject.SyncState), converter: new FileExplorerSyncStateColorConverter());
            Children.Add(lbDetailsName);
            Children.Add(lbDetailsSize);
            Children.Add(lbDetailsDate);
            Children.Add(lbDetailsSyncState);
            ThemeManager.Instance.ApplyToFields(this);
        }

        void IItemSelectionListener.NotifyItemSelected(long repoId, FileExplorerObject currentItem)
        {
            BindingContext = currentItem;
        }
    }
}
