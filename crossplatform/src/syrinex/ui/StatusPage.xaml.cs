/*
 * Shows transfer status and status-message cards, and keeps them current. StartMonitoring, which
 * Initialize also calls, builds the message cards from the page cache and starts a background
 * loop. Once a second the loop checks a sample counter. When the counter has grown and no refresh
 * is running, LoadStatus reads all transfer and message records in one transaction and posts them
 * to the UI thread. There ApplyStatusToUi fills seven sections by reusing, adding and trimming
 * rows. A static busy flag covers the time from the load until the UI work ends, and RequestStop
 * ends the loop.
 */
using syrinex.logger;
using syrinex.orm.dbinterface;
using syrinex.platform;
using syrinex.ui.helper;
using syrinex.ui.style;
using syrinex.util.common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syrinex.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class StatusPage : StackLayout, IInitializable
    {
        //------------------ private field

        static bool m_busy = false;
        /// <summary>
        /// Last allocated size. OnSizeAllocated compares against it, so column widths are only
        /// reset when the size really changes.
        /// </summary>
        double width, height;
        /// <summary>
        /// Source of the status messages and of their dismissed state, shared with
        /// CloseMessage_Tapped.
        /// </summary>
        PageCacheManager pageCache;
        /// <summary>
        /// One collection per column count is shared by every row grid with that many columns. A
        /// single width change in OnSizeAllocated therefore resizes all those rows at once.
        /// </summary>
        ColumnDefinitionCollection twoPartsCollection = new ColumnDefinitionCollection();
        ColumnDefinitionCollection threePartsCollection = new ColumnDefinitionCollection();
        ColumnDefinitionCollection fourPartsCollection = new ColumnDefinitionCollection();
        /// <summary>
        /// The definitions are kept as fields because OnSizeAllocated sets their widths directly
        /// after the collections have been handed to the grids.
        /// </summary>
        ColumnDefinition twoPartDefinition0 = new ColumnDefinition();
        ColumnDefinition twoPartDefinition1 = new ColumnDefinition();
        ColumnDefinition threePartDefinition0 = new ColumnDefinition();
        ColumnDefinition threePartDefinition1 = new ColumnDefinition();
        ColumnDefinition threePartDefinition2 = new ColumnDefinition();
        ColumnDefinition fourPartDefinition0 = new ColumnDefinition();
        ColumnDefinition fourPartDefinition1 = new ColumnDefinition();
        ColumnDefinition fourPartDefinition2 = new ColumnDefinition();
        ColumnDefinition fourPartDefinition3 = new ColumnDefinition();
        public StatusPage()
        {
            pageCache = AppServices.AppServices.PageCache;
            // Each collection gets its own definition objects, so the two-, three- and four-column
            // layouts can take different weights.
            twoPartsCollection.Add(twoPartDefinition0);
            twoPartsCollection.Add(twoPartDefinition1);
            threePartsCollection.Add(threePartDefinition0);
            threePartsCollection.Add(threePartDefinition1);
            threePartsCollection.Add(threePartDefinition2);
            fourPartsCollection.Add(fourPartDefinition0);
            fourPartsCollection.Add(fourPartDefinition1);
            fourPartsCollection.Add(fourPartDefinition2);
            fourPartsCollection.Add(fourPartDefinition3);
            // Creates the named XAML elements (sections, "none" labels, show-more frames) that
            // UpdateForm and ApplyStatusToUi write to.
            InitializeComponent();
        }

        /// <summary>
        /// Starts live updates. It can run again after RequestStop, because it clears the stop flag
        /// before it starts a new polling thread.
        /// </summary>
        public void StartMonitoring()
        {
            SyncStatePage.Current.ShowMessage("StatusPage");
            // A stop asked when the page was last left is taken back, so polling starts again.
            isStopRequested = false;
            // The thread starts before UpdateForm. The message cards are built at once on the
            // calling thread, while the transfer sections wait for the first poll that finds a
            // grown counter.
            ThreadUtils.StartBackgroundThread( "OnStatusPageAppearing", OnStatsThread);
            UpdateForm();
        }

        /// <summary>
        /// Only raises the flag. The loop sees it on its next check, at most about one second
        /// later, and a load already posted still updates the UI.
        /// </summary>
        public bool RequestStop()
        {
            isStopRequested = true;
            return true;
        }

        void IInitializable.Initialize()
        {
            StartMonitoring();
        }

        bool IInitializable.IsInitialized()
        {
            return RequestStop();
        }

        /// <summary>
        /// Highest counter value already loaded. It starts at 0, so the first poll that sees a
        /// positive counter triggers a load.
        /// </summary>
        internal long oldval_downloadcount;
        internal bool isStopRequested;

        /// <summary>
        /// Runs on the background thread until isStopRequested is set, and reloads only on change,
        /// not on every tick.
        /// </summary>
        void OnStatsThread()
        {
            while (!isStopRequested)
            {
                long downloadcount = DiagnosticsState.lastSampleTicks;
                // Example: with the stored value 5 and a counter of 7, a load runs unless m_busy
                // is still set by an unfinished UI update. If it is set, the same growth is seen
                // again on a later poll.
                if (oldval_downloadcount < downloadcount && !m_busy)
                {
                    LoadStatus();
                    // Recorded after LoadStatus returns. By then the UI work has only been posted,
                    // and m_busy keeps further loads out until it is done.
                    oldval_downloadcount = downloadcount;
                }
                // Polls once a second. This also bounds how long RequestStop takes to end the
                // loop.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Rebuilds the message cards from the cache. It builds one framed card per message state,
        /// with an optional icon, a title, the lines of text with links, and a close button.
        /// </summary>
        void UpdateForm()
        {
            // Cards are rebuilt from scratch on each call, so cards from an earlier call are never
            // left behind.
            slMessagesContent.Children.Clear();
            // Keeps only the newest page of each state. Example: pages (A, seq 3), (A, seq 5) and
            // (B, seq 2) give cards for A seq 5 and B seq 2.
            foreach (var last_message_same_type in pageCache.GetPages().GroupBy(x => x.State).Select(g => g.OrderByDescending(x => x.Sequence).First()))
            {
                // A state dismissed by the close button gets no card, even if newer pages of that
                // state exist.
                if (!pageCache.IsDismissed(last_message_same_type.State))
                {
                    var frmMessageCurr = new MessageFrame();
                    frmMessageCurr.HasShadow = false;
                    frmMessageCurr.CornerRadius = 0;
                    frmMessageCurr.ClassId = "frmMess_0";
                    frmMessageCurr.BorderColor = Color.Black;
                    frmMessageCurr.Margin = 5;
                    // CloseMessage_Tapped reads the state back from here to mark it dismissed.
                    frmMessageCurr.MessageType = last_message_same_type.State;
                    frmMessageCurr.HorizontalOptions = LayoutOptions.FillAndExpand;

                    Grid grdMessageCurr = new Grid();
                    grdMessageCurr.HorizontalOptions = LayoutOptions.FillAndExpand;
                    // The three columns are icon, text and close button, with the text taking the
                    // flexible space.
                    grdMessageCurr.ColumnDefinitions = new ColumnDefinitionCollection
                         {
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)},
                            new ColumnDefinition {Width = new GridLength(8, GridUnitType.Star)},
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)}
                         };
                    // Only platforms other than Android and iOS get the icon column filled. The
                    // mobile branch replaces the columns instead.
                    if (PlatformSupport.CurrentPlatformKind != PlatformKind.ANDROID &&
                        PlatformSupport.CurrentPlatformKind != PlatformKind.IOS)
                    {
                        //icon
                        Frame frmImageMessage = new Frame();
                        frmImageMessage.HasShadow = false;
                        frmImageMessage.Margin = 0;
                        frmImageMessage.CornerRadius = 0;
                        frmImageMessage.VerticalOptions = LayoutOptions.Start;
                        var imgImageMessage = new Image()
                        {
                            Source = "StatusMessageIcon.png".MakeImageSource(),
                            WidthRequest = 45
                        };
                        imgImageMessage.VerticalOptions = LayoutOptions.Start;
                        frmImageMessage.Content = imgImageMessage;
                        grdMessageCurr.Children.Add(frmImageMessage);
                        Grid.SetColumn(frmImageMessage, 0);
                    }
                    else
                    {
                        // Without an icon the first column has no child, and the text column gets
                        // 9 stars instead of 8.
                        grdMessageCurr.ColumnDefinitions = new ColumnDefinitionCollection
                         {
                            new ColumnDefinition {Width = new GridLength(0, GridUnitType.Auto)},
                            new ColumnDefinition {Width = new GridLength(9, GridUnitType.Star)},
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)}
                         };
                    }

                    StackLayout stkMessageCurr = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Margin = 0, Padding = 0 };

                    // The header shows the message title above the text lines.
                    var lbHeader = new Label { Text = last_message_same_type.Title, TextColor = Color.Black, FontSize = FontSizes.ScaledSize16, FontAttributes = FontAttributes.Bold, ClassId = "lb_MessageHeader_0" };
                    ThemeManager.Instance.ApplyToElement(lbHeader);
                    stkMessageCurr.Children.Add(lbHeader);

                    // Each line of Path becomes one flex row. Splitting on "\r" and "\n"
                    // separately makes "\r\n" produce an empty piece, which RemoveEmptyEntries
                    // drops. Example: "a\r\nb" gives "a" and "b".
                    foreach (String currentLine in last_message_same_type.Path.Split(new String[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Wrapping flex layout: every word is its own non-wrapping label, so long
                        // lines break between words.
                        var flXMLViewCurrLine = new FlexLayout { Wrap = FlexWrap.Wrap,Direction=FlexDirection.Row,  ClassId = "flXMLViewCurrLine", Margin = 0, Padding = 0 };
                        // Gives the line as (text, isUrl) pieces in order. Link pieces and plain
                        // pieces are drawn differently below.
                        var listCurrentLine = HighlightSplitter.SplitHighlights(currentLine);
                        // Carries over from a link to the plain piece that follows it on the same
                        // line, and is reset at each new line.
                        bool isAdditional = false;
                        char[] additionalChar = new char[] { '(', ')' };
                        for (var i = 0; i < listCurrentLine.Count; i++)
                        {
                            (string txt, bool isUrl) = listCurrentLine[i];

                            // A link piece becomes a hyperlink label whose URL and visible text
                            // are the same piece.
                            if (isUrl)
                            {
                                isAdditional = false;
                                var xmlHyperLinkLabel = new HyperlinkLabel();
                                xmlHyperLinkLabel.Url = txt;
                                xmlHyperLinkLabel.MainString = txt;
                                xmlHyperLinkLabel.FontSize = FontSizes.ScaledSize14;
                                xmlHyperLinkLabel.MainTextColor = Color.FromRgb(UIConstants.WEBVIEW_LINK_TEXT_COLOR_R, UIConstants.WEBVIEW_LINK_TEXT_COLOR_G, UIConstants.WEBVIEW_LINK_TEXT_COLOR_B);
                                xmlHyperLinkLabel.AdditionalTextColor = Color.FromRgb(UIConstants.MESSAGE_ADDITIONAL_TEXTCOLOR_R, UIConstants.MESSAGE_ADDITIONAL_TEXTCOLOR_G, UIConstants.MESSAGE_ADDITIONAL_TEXTCOLOR_B);

                                // A plain piece right after the link that starts with '(' or ')'
                                // is attached to the link as its additional string, drawn in the
                                // additional text colour.
                                if (i + 1 < listCurrentLine.Count) {
                                    var next = listCurrentLine[i + 1];
                                    // The test looks only at the first character of the following
                                    // piece. Example: the link "x" followed by "(docs)" gets
                                    // "(docs)" as its additional string.
                                    if (!next.Item2 && additionalChar.Contains(next.Item1[0])) {
                                        xmlHyperLinkLabel.AdditionalString = next.Item1;
                                        isAdditional = true;
                                    }
                                }

                                flXMLViewCurrLine.Children.Add(xmlHyperLinkLabel);
                            }
                            else 
                            {
                                // Plain text is split on single spaces. Two spaces in a row give
                                // an empty word, which still gets its own label.
                                var textSplit = txt.Split(' ');
                                // Counts only the words that were drawn, starting at 1, and is
                                // compared with the total word count to find the last word.
                                int index = 1;
                                foreach (var word in textSplit) {
                                    // The first word after a link whose next piece was attached is
                                    // not drawn again, and the flag is cleared so the rest of the
                                    // words are drawn.
                                    if (isAdditional) 
                                    {
                                        isAdditional = false;
                                    }
                                    else {
                                        var thisWord = word + '\u00A0';
                                        if(index == textSplit.Length){
                                            thisWord = word;
                                        }
                                        // NoWrap keeps each word whole. Line breaks come only from
                                        // the flex layout.
                                        var lbCurrenLine = new Label { Text = thisWord, FontSize = FontSizes.ScaledSize14, TextColor = Color.Black, LineBreakMode = LineBreakMode.NoWrap, ClassId = "lbCurrenLine" };
                                        ThemeManager.Instance.ApplyToElement(lbCurrenLine);
                                        flXMLViewCurrLine.Children.Add(lbCurrenLine);
                                        index++;
                                    }
                                }
                            }
                        }
                        

                        stkMessageCurr.Children.Add(flXMLViewCurrLine);
                    }
                    // The text stack goes in column 1, between the icon and the close button.
                    grdMessageCurr.Children.Add(stkMessageCurr);
                    Grid.SetColumn(stkMessageCurr, 1);

                    // The close button frame is the parent of the image. CloseMessage_Tapped
                    // depends on this nesting.
                    Frame frmDelMessageCurr = new Frame();
                    frmDelMessageCurr.HasShadow = false;
                    frmDelMessageCurr.Margin = 0;
                    frmDelMessageCurr.Padding = 0;
                    frmDelMessageCurr.CornerRadius = 0;
                    frmDelMessageCurr.VerticalOptions = LayoutOptions.Start;
                    frmDelMessageCurr.BackgroundColor = Color.Transparent;

                    var imgDelMessage = new Image()
                    {
                        Source = "HideDelete.png".MakeImageSource(),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.End,
                        WidthRequest = 15,
                        Margin = 5
                    };
                    // Tapping the image hides this card and dismisses its state.
                    var htDelSpecMessage = new TapGestureRecognizer();
                    htDelSpecMessage.Tapped += CloseMessage_Tapped;
                    imgDelMessage.GestureRecognizers.Add( htDelSpecMessage);
                    // Adds the routing effect to the image, next to the tap handler.
                    var gestureDelHandlerMessage = new PlainRoutingEffect();
                    imgDelMessage.Effects.Add(gestureDelHandlerMessage);

                    frmDelMessageCurr.Content = imgDelMessage;
                    grdMessageCurr.Children.Add(frmDelMessageCurr);
                    Grid.SetColumn(frmDelMessageCurr, 2);

                    frmMessageCurr.Content = grdMessageCurr;
                    // The theme is applied to the whole card after its content is in place.
                    ThemeManager.Instance.ApplyToElement(frmMessageCurr);
                    
                    slMessagesContent.Children.Add(frmMessageCurr);
                }
                
            }
        }

        /// <summary>
        /// Removes leading newlines, spaces and dots. Example: "..\n hello" gives "hello". Input
        /// made only of these characters gives "".
        /// </summary>
        string OutputSpecialTxt(string inStr)
        {
            var indx = 0;
            foreach (var chr in inStr)
            {
                if (chr == '\n' || chr == ' ' || chr == '.') indx++;
                else break;
            }

            return inStr.Substring(indx);
        }

        /// <summary>
        /// Sends a non-empty URL to the system handler through Device.OpenUri.
        /// </summary>
        private void Wb_Navigate_StartAsync(object sender, WebNavigatingEventArgs e)
        {
            var url = e.Url ?? "";
            if (!String.IsNullOrEmpty(url)) {
                Device.OpenUri(new Uri(url));
            }
            // Navigation is always cancelled, so the web view itself never leaves its page.
            e.Cancel = true;
        }

        /// <summary>
        /// Dismisses one message card.
        /// </summary>
        void CloseMessage_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Walks up from the tapped image: Image, then Frame, then Grid, then MessageFrame.
                // This matches the nesting built in UpdateForm. If the layout changes, the cast
                // fails and the catch below makes the tap do nothing.
                var container = (MessageFrame)((Grid)((Frame)((Image)sender).Parent).Parent).Parent;
                container.IsVisible = false;

                ChangeKind type = container.MessageType;
                // Marking the state dismissed keeps UpdateForm from building this card again.
                pageCache.MarkDismissed(type);
                long curSeconds = UnixTime.Now();
                // Sets the next due time to now plus 604800 seconds, which is 7 × 24 × 3600, or
                // seven days.
                AppServices.AppServices.Preferences.StatusMessageDue = curSeconds + 604800;

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Runs on the polling thread. It sets m_busy, reads the data, merges it and posts the UI
        /// work. m_busy is cleared only when ApplyStatusToUi finishes.
        /// </summary>
        void LoadStatus()
        {
            m_busy = true;
            Logger.Info3(Logger.GetLogPrefix(), "LoadStatus");
            // All reads below go through this runner in one transaction, so the lists come from
            // the same database state.
            SchemaMigrator database = AppServices.AppServices.FileIndex.GetTransactionRunner();
            var allTransfers = new List<QueryFilter>();
            var completedDownloads = new List<QueryFilter>();
            var completedUploads = new List<QueryFilter>();
            var futureDownloads = new List<QueryFilter>();
            var pausedDownloads = new List<QueryFilter>();
            var pausedUploads = new List<QueryFilter>();
            var statusMessages = new List<NamedRecord>();
            var pathRecords = new List<PageSettings>();

            database.RunInTransaction((DBConn conn, DBTxn txn) =>
            {
                // The lists start empty and are replaced inside the transaction. If the
                // transaction runs no callback, the UI gets empty sections.
                allTransfers = database.Shares.ListAllRecords(conn, txn);
                completedDownloads = database.Shares.ListRecordsByKind(conn, txn, SearchScope.Local, false);
                completedUploads = database.Shares.ListRecordsByKind(conn, txn, SearchScope.Remote, false);
                futureDownloads = database.Shares.ListRecordsByFlag(conn, txn, false);
                pausedDownloads = database.Shares.ListRecordsByKindFiltered(conn, txn, SearchScope.Local, false);
                pausedUploads = database.Shares.ListRecordsByKindFiltered(conn, txn, SearchScope.Remote, false);
                statusMessages = database.Users.LoadAll(conn, txn);
                pathRecords = database.Labels.GetAll(conn, txn);
            });

            // The filtered lists are appended after the full list in a fixed order.
            // ApplyStatusToUi decides the section of each record by its fields, not by the list it
            // came from.
            if (completedDownloads.Count > 0)
                allTransfers.AddRange(completedDownloads);
            if (completedUploads.Count > 0)
                allTransfers.AddRange(completedUploads);
            if (futureDownloads.Count > 0)
                allTransfers.AddRange(futureDownloads);
            if (pausedDownloads.Count > 0)
                allTransfers.AddRange(pausedDownloads);
            if (pausedUploads.Count > 0)
                allTransfers.AddRange(pausedUploads);

            // Maps a message Version to the Path of the label whose Title equals the message Name.
            // Uploads look up their folder here by PageIndex.
            var pathsByVersion = new Dictionary<int, string>();
            foreach (var statusMessage in statusMessages)
            {
                // Titles are compared with invariant culture. A message with no matching label is
                // left out of the map.
                var pathRecord = pathRecords.Where(x => x.Title.Equals(statusMessage.Name, StringComparison.InvariantCulture)).FirstOrDefault();
                if (pathRecord != null)
                {
                    // Each Version may appear only once, because Dictionary.Add throws on a
                    // repeated key.
                    pathsByVersion.Add(statusMessage.Version, pathRecord.Path);
                }
            }

            // UI elements may only be changed on the main thread, so the merged data is handed
            // over there.
            Device.BeginInvokeOnMainThread(() => ApplyStatusToUi(allTransfers, pathsByVersion));
        }

        /// <summary>
        /// Runs on the main thread. It writes each transfer into its section, reusing existing rows
        /// by position. It then trims rows left over from the last refresh, switches the "none"
        /// labels and show-more frames, and logs the elapsed time.
        /// </summary>
        void ApplyStatusToUi(List<QueryFilter> allTransfers, Dictionary<int, string> pathsByVersion)
        {
            string logPrefix = Logger.GetLogPrefix();
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Counters start at 1 because child 0 of each section is kept as it is. Data rows
            // start at index 1, and a count of 1 means the section is empty.
            int complDownloadRow = 1;
            int progDownloadRow = 1;
            int psdDownloadRow = 1;
            int futDownloadRow = 1;
            int complUploadRow = 1;
            int progUploadRow = 1;
            int psdUploadRow = 1;

            foreach (var transfer in allTransfers)
            {
                // Limit 0 means download, any other value means upload. Inside each group,
                // SortDescending means completed and IncludeDeleted means paused. For downloads,
                // MaxSize above 0 means in progress and the rest are future. For uploads, all
                // other records are in progress.
                if (transfer.Limit == 0)
                {
                    string dateText = FormatDate(transfer.CreatedBefore);
                    if (transfer.SortDescending)
                    {
                        // A new row is added only when no row exists at this index. Otherwise the
                        // existing row gets new texts through SetRowTexts.
                        if (slComplDownload.Children.Count < complDownloadRow + 1)
                        {
                            Grid row = new Grid();
                            row.HorizontalOptions = LayoutOptions.Start;
                            // Uses the shared two-column collection, so OnSizeAllocated sets these
                            // widths.
                            row.ColumnDefinitions = twoPartsCollection;
                            AddToRow(row, 0, CreateTextLabel("lbFileName", transfer.SearchText));
                            AddToRow(row, 1, CreateDateLabel("lbComplDownDate", dateText));
                            slComplDownload.Children.Add(row);
                        }
                        else
                        {
                            SetRowTexts(slComplDownload, complDownloadRow, transfer.SearchText, dateText);
                        }
                        complDownloadRow++;
                        lbDownComplNone.IsVisible = false;
                        // The counter is one past the last row, so the show-more frame appears
                        // once there are 10 rows. Example: after the 10th row the counter is 11.
                        frmShowMoreDwn.IsVisible = complDownloadRow > 10;
                    }
                    else if (transfer.IncludeDeleted)
                    {
                        if (slPausedDownload.Children.Count < psdDownloadRow + 1)
                        {
                            Grid row = new Grid();
                            row.HorizontalOptions = LayoutOptions.Start;
                            row.ColumnDefinitions = twoPartsCollection;
                            AddToRow(row, 0, CreateTextLabel("lbPsdDownName", transfer.SearchText));
                            AddToRow(row, 1, CreateDateLabel("lbPsdDownDate", dateText));
                            slPausedDownload.Children.Add(row);
                        }
                        else
                        {
                            SetRowTexts(slPausedDownload, psdDownloadRow, transfer.SearchText, dateText);
                        }
                        psdDownloadRow++;
                        lbDownPsdNone.IsVisible = false;
                        frmShowMorePsdDw.IsVisible = psdDownloadRow > 10;
                    }
                    else if (transfer.MaxSize > 0)
                    {
                        // Progress is MaxSize divided by MinSize, as a percentage. Example: 250 /
                        // 1000 × 100 rounds to "25%". Because the division is done in double, a
                        // MinSize of 0 gives an infinite or NaN value in the text.
                        double percent = (double)transfer.MaxSize / (double)transfer.MinSize * 100;
                        string percentText = Math.Round(percent, 0).ToString() + "%";
                        if (slDownloadProg.Children.Count < progDownloadRow + 1)
                        {
                            Grid row = new Grid();
                            row.ColumnDefinitions = threePartsCollection;
                            AddToRow(row, 0, CreateTextLabel("lbProgDownName", transfer.SearchText));
                            AddToRow(row, 1, CreateTextLabel("lbProgDownPercent", percentText));
                            AddToRow(row, 2, CreateDateLabel("lbProgDownDate", dateText));
                            slDownloadProg.Children.Add(row);
                        }
                        else
                        {
                            SetRowTexts(slDownloadProg, progDownloadRow, transfer.SearchText, percentText, dateText);
                        }
                        progDownloadRow++;
                        lbDownProgNone.IsVisible = false;
                    }
                    else
                    {
                        // Future downloads are single labels, not grids, so an existing child is
                        // cast to Label and gets only the name.
                        if (slFutureDownload.Children.Count < futDownloadRow + 1)
                        {
                            slFutureDownload.Children.Add(CreateTextLabel("lbFutDownName", transfer.SearchText));
                        }
                        else
                        {
                            ((Label)slFutureDownload.Children[futDownloadRow]).Text = transfer.SearchText;
                        }
                        futDownloadRow++;
                        lbDownFutNone.IsVisible = false;
                        frmShowMoreFtr.IsVisible = futDownloadRow > 10;
                    }
                }
                else
                {
                    // No path known for PageIndex leaves the folder empty.
                    pathsByVersion.TryGetValue(transfer.PageIndex, out string folder);
                    string dateText = FormatDate(transfer.CreatedBefore);
                    // A missing folder gives just "Folder: ".
                    string folderText = "Folder: " + folder;
                    if (transfer.SortDescending)
                    {
                        if (slComplUpload.Children.Count < complUploadRow + 1)
                        {
                            Grid row = new Grid();
                            row.ColumnDefinitions = threePartsCollection;
                            AddToRow(row, 0, CreateTextLabel("lbFileName", transfer.SearchText));
                            AddToRow(row, 1, CreateTextLabel("lbComplUplFolder", folderText));
                            AddToRow(row, 2, CreateDateLabel("lbComplUplDate", dateText));
                            slComplUpload.Children.Add(row);
                        }
                        else
                        {
                            SetRowTexts(slComplUpload, complUploadRow, transfer.SearchText, folderText, dateText);
                        }
                        complUploadRow++;
                        lbUplComplNone.IsVisible = false;
                        frmShowMoreUpl.IsVisible = complUploadRow > 10;
                    }
                    else if (transfer.IncludeDeleted)
                    {
                        if (slPausedUpload.Children.Count < psdUploadRow + 1)
                        {
                            Grid row = new Grid();
                            row.ColumnDefinitions = threePartsCollection;
                            AddToRow(row, 0, CreateTextLabel("lbPsdUplName", transfer.SearchText));
                            AddToRow(row, 1, CreateTextLabel("lbPsdUplFolder", folderText));
                            AddToRow(row, 2, CreateDateLabel("lbPsdUplDate", dateText));
                            slPausedUpload.Children.Add(row);
                        }
                        else
                        {
                            SetRowTexts(slPausedUpload, psdUploadRow, transfer.SearchText, folderText, dateText);
                        }
                        psdUploadRow++;
                        lbUplPsdNone.IsVisible = false;
                        frmShowMorePsdUpl.IsVisible = psdUploadRow > 10;
                    }
                    else
                    {
                        // Same progress formula as for downloads.
                        double percent = (double)transfer.MaxSize / (double)transfer.MinSize * 100;
                        string percentText = Math.Round(percent, 0).ToString() + "%";
                        if (slUploadProg.Children.Count < progUploadRow + 1)
                        {
                            Grid row = new Grid();
                            // In-progress uploads have four columns (name, percent, folder, date)
                            // and use the four-column collection.
                            row.ColumnDefinitions = fourPartsCollection;
                            AddToRow(row, 0, CreateTextLabel("lbProgUplName", transfer.SearchText));
                            AddToRow(row, 1, CreateTextLabel("lbProgUplPercent", percentText));
                            AddToRow(row, 2, CreateTextLabel("lbProgUplFolder", folderText));
                            AddToRow(row, 3, CreateDateLabel("lbProgUplDate", dateText));
                            slUploadProg.Children.Add(row);
                        }
                        else
                        {
                            SetRowTexts(slUploadProg, progUploadRow, transfer.SearchText, percentText, folderText, dateText);
                        }
                        progUploadRow++;
                        lbUplProgNone.IsVisible = false;
                    }
                }
            }

            // Removes rows past the last one written, so transfers that are gone since the last
            // refresh disappear. Child 0 stays, because every counter is at least 1.
            while (slComplDownload.Children.Count > complDownloadRow)
                slComplDownload.Children.RemoveAt(complDownloadRow);
            while (slDownloadProg.Children.Count > progDownloadRow)
                slDownloadProg.Children.RemoveAt(progDownloadRow);
            while (slFutureDownload.Children.Count > futDownloadRow)
                slFutureDownload.Children.RemoveAt(futDownloadRow);
            while (slPausedDownload.Children.Count > psdDownloadRow)
                slPausedDownload.Children.RemoveAt(psdDownloadRow);
            while (slComplUpload.Children.Count > complUploadRow)
                slComplUpload.Children.RemoveAt(complUploadRow);
            while (slUploadProg.Children.Count > progUploadRow)
                slUploadProg.Children.RemoveAt(progUploadRow);
            while (slPausedUpload.Children.Count > psdUploadRow)
                slPausedUpload.Children.RemoveAt(psdUploadRow);

            // Only child 0 is left, so the section shows its "none" label and hides show-more. The
            // in-progress sections have no show-more frame.
            if (slComplDownload.Children.Count == 1)
            {
                lbDownComplNone.IsVisible = true;
                frmShowMoreDwn.IsVisible = false;
            }
            if (slDownloadProg.Children.Count == 1)
            {
                lbDownProgNone.IsVisible = true;
            }
            if (slFutureDownload.Children.Count == 1)
            {
                lbDownFutNone.IsVisible = true;
                frmShowMoreFtr.IsVisible = false;
            }
            if (slPausedDownload.Children.Count == 1)
            {
                lbDownPsdNone.IsVisible = true;
                frmShowMorePsdDw.IsVisible = false;
            }
            if (slComplUpload.Children.Count == 1)
            {
                lbUplComplNone.IsVisible = true;
                frmShowMoreUpl.IsVisible = false;
            }
            if (slUploadProg.Children.Count == 1)
            {
                lbUplProgNone.IsVisible = true;
            }
            if (slPausedUpload.Children.Count == 1)
            {
                lbUplPsdNone.IsVisible = true;
                frmShowMorePsdUpl.IsVisible = false;
            }

            // Clears the busy flag so the polling loop may load again.
            m_busy = false;
            stopwatch.Stop();
            Logger.Info3(logPrefix, "ApplyStatusToUi ms: " + stopwatch.Elapsed.TotalMilliseconds.ToString());
        }

        /// <summary>
        /// Converts Unix seconds to local time and returns the time only for today, otherwise the
        /// short date. Both formats follow the current culture.
        /// </summary>
        static string FormatDate(long seconds)
        {
            DateTime date = UnixTime.FromUnixSecondsLocal(seconds);
            string dateText = date.ToShortDateString();
            if (date.Date == DateTime.Today)
            {
                dateText = date.ToShortTimeString();
            }
            return dateText;
        }

        /// <summary>
        /// Name, percent and folder labels get a 15-unit side margin and size-14 text. The theme is
        /// applied after creation.
        /// </summary>
        static Label CreateTextLabel(string classId, string text)
        {
            var label = new Label { ClassId = classId, Margin = new Thickness(15, 5, 15, 5), Text = text, FontSize = FontSizes.ScaledSize14, Padding = 0, VerticalOptions = LayoutOptions.EndAndExpand };
            ThemeManager.Instance.ApplyToElement(label);
            return label;
        }

        /// <summary>
        /// Date labels are grey and smaller, and fill the rest of their column.
        /// </summary>
        static Label CreateDateLabel(string classId, string text)
        {
            var label = new Label { ClassId = classId, Margin = new Thickness(5, 5, 15, 5), Text = text, TextColor = Color.FromRgb(133, 133, 133), FontSize = FontSizes.ScaledSize12, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 0, VerticalOptions = LayoutOptions.EndAndExpand };
            ThemeManager.Instance.ApplyToElement(label);
            return label;
        }

        /// <summary>
        /// The child is added before its column is set. Children end up in column order, which
        /// SetRowTexts relies on.
        /// </summary>
        static void AddToRow(Grid row, int column, View view)
        {
            row.Children.Add(view);
            Grid.SetColumn(view, column);
        }

        /// <summary>
        /// Writes texts[i] into the i-th child of the row at the given index. This works only if
        /// the children are labels added in column order and there are at least as many of them as
        /// texts.
        /// </summary>
        static void SetRowTexts(StackLayout section, int index, params string[] texts)
        {
            var row = (Grid)section.Children[index];
            for (int i = 0; i < texts.Length; i++)
            {
                ((Label)row.Children[i]).Text = texts[i];
            }
        }

        private void ShowMoreDownloads_Tapped(object sender, EventArgs e)
        {
            // Opens the full list of the chosen kind as a view added to the sync state page. The
            // other show-more handlers differ only in the kind.
            var addedStatusPage = new ShowMoreFilesPage(TypeOfStatusFile.completeDownload);
            SyncStatePage.Current.AddView(addedStatusPage);
        }

        private void ShowMoreUploads_Tapped(object sender, EventArgs e)
        {
            var addedStatusPage = new ShowMoreFilesPage(TypeOfStatusFile.completeUpload);
            SyncStatePage.Current.AddView(addedStatusPage);
        }

        private void ShowMoreFuture_Tapped(object sender, EventArgs e)
        {
            var addedStatusPage = new ShowMoreFilesPage(TypeOfStatusFile.futureDownload);
            SyncStatePage.Current.AddView(addedStatusPage);
        }

        private void ShowMorePausedDownloads_Tapped(object sender, EventArgs e)
        {
            var addedStatusPage = new ShowMoreFilesPage(TypeOfStatusFile.pausedDownload);
            SyncStatePage.Current.AddView(addedStatusPage);
        }

        private void ShowMorePausedUploads_Tapped(object sender, EventArgs e)
        {
            var addedStatusPage = new ShowMoreFilesPage(TypeOfStatusFile.pausedUpload);
            SyncStatePage.Current.AddView(addedStatusPage);
        }

        /// <summary>
        /// Sets the column weights of all row grids from the width: equal widths below 750, fixed
        /// ratios from 750 up.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Negative sizes are passed before layout has been done. They are ignored so the
            // stored size stays valid.
            if(width<0 || height<0){
                return;
            }
            
            // Widths are reset only when the size actually changes.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;
                if (width < 750)
                {
                    // Narrow layout: every column gets the same share.
                    twoPartDefinition0.Width = GridLength.Star;
                    twoPartDefinition1.Width = GridLength.Star;

                    threePartDefinition0.Width = GridLength.Star;
                    threePartDefinition1.Width = GridLength.Star;
                    threePartDefinition2.Width = GridLength.Star;

                    fourPartDefinition0.Width = GridLength.Star;
                    fourPartDefinition1.Width = GridLength.Star;
                    fourPartDefinition2.Width = GridLength.Star;
                    fourPartDefinition3.Width = GridLength.Star;
                }
                else
                {
                    // Wide layout weights are 3:7 for two columns, 3:2:5 for three and 3:2:3:2 for
                    // four. Example: a 1000-wide two-column row splits about 300 to 700 before
                    // margins.
                    twoPartDefinition0.Width = new GridLength(3, GridUnitType.Star);
                    twoPartDefinition1.Width = new GridLength(7, GridUnitType.Star);

                    threePartDefinition0.Width = new GridLength(3, GridUnitType.Star);
                    threePartDefinition1.Width = new GridLength(2, GridUnitType.Star);
                    threePartDefinition2.Width = new GridLength(5, GridUnitType.Star);

                    fourPartDefinition0.Width = new GridLength(3, GridUnitType.Star);
                    fourPartDefinition1.Width = new GridLength(2, GridUnitType.Star);
                    fourPartDefinition2.Width = new GridLength(3, GridUnitType.Star);
                    fourPartDefinition3.Width = new GridLength(2, GridUnitType.Star);
                }
            }
        }
    }
}
