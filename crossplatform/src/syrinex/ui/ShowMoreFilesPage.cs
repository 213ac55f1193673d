using System;
using System.Collections.Generic;
using syrinex.ui.style;
using syrinex.util.common;
using Xamarin.Forms;

namespace syrinex.ui
{
    /// <summary>
    /// The whole list of one section of the status page (its "show more" link): the status page reads each list cut
    /// short, this page reads it in full, one row per file with its date.
    /// </summary>
    public sealed class ShowMoreFilesPage : StackLayout, IInitializable
    {
        readonly TypeOfStatusFile type;
        readonly StackLayout slFiles = new StackLayout { ClassId = "slFiles" };

        public ShowMoreFilesPage(TypeOfStatusFile type)
        {
            this.type = type;
            Padding = new Thickness(20, 10);
            Children.Add(new Label { ClassId = "lbTitle", Text = type.ToString(), FontSize = FontSizes.ScaledSize16, FontAttributes = FontAttributes.Bold });
            Children.Add(new ScrollView { Content = slFiles });
        }

        bool IInitializable.IsInitialized()
        {
            return true;
        }

        void IInitializable.Initialize()
        {
            ThreadUtils.StartBackgroundThread("ShowMoreFiles", LoadFiles);
        }

        void LoadFiles()
        {
            SchemaMigrator database = AppServices.AppServices.FileIndex.GetTransactionRunner();
            var files = new List<QueryFilter>();
            database.RunInTransaction((conn, txn) =>
            {
                switch (type)
                {
                    case TypeOfStatusFile.completeDownload: files = database.Shares.ListRecordsByKind(conn, txn, SearchScope.Local, true); break;
                    case TypeOfStatusFile.completeUpload: files = database.Shares.ListRecordsByKind(conn, txn, SearchScope.Remote, true); break;
                    case TypeOfStatusFile.futureDownload: files = database.Shares.ListRecordsByFlag(conn, txn, true); break;
                    case TypeOfStatusFile.pausedDownload: files = database.Shares.ListRecordsByKindFiltered(conn, txn, SearchScope.Local, true); break;
                    case TypeOfStatusFile.pausedUpload: files = database.Shares.ListRecordsByKindFiltered(conn, txn, SearchScope.Remote, true); break;
                }
            });
            Device.BeginInvokeOnMainThread(() => ShowFiles(files));
        }

        void ShowFiles(List<QueryFilter> files)
        {
            slFiles.Children.Clear();
            foreach (QueryFilter file in files)
            {
                DateTime date = UnixTime.FromUnixSecondsLocal(file.CreatedBefore);
                string dateText = date.Date == DateTime.Today ? date.ToShortTimeString() : date.ToShortDateString();
                slFiles.Children.Add(new Label { ClassId = "lbFileName", Text = file.SearchText + "  " + dateText, FontSize = FontSizes.ScaledSize14 });
            }
        }
    }
}
