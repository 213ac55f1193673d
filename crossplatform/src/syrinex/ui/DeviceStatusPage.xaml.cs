/*
 * Shows the status of one device, chosen by the id passed to the constructor, in a Grid that its
 * host sets up through IInitializable. The constructor only builds an empty two-column, three-row
 * layout and two holder stack layouts. RefreshStatus, which Initialize calls, reads the device's
 * page settings and two counts in one transaction, then clears and rebuilds every child of
 * slDeviceStatus. It also wires a switch whose toggles go to Sw_Toggled. OnSizeAllocated moves the
 * content block between rows and columns as the width changes, and uses lastWidth and lastHeight
 * to skip sizes it has already handled.
 */
using System;

using Xamarin.Forms;
using syrinex.orm.dbinterface;

using EfficientControls;

using syrinex.ui.helper;

using Switch = EfficientControls.Switch;



/// <summary>
/// Devicestatus page CS file.
/// </summary>
namespace syrinex.ui
{
    public partial class DeviceStatusPage : Grid, IInitializable
    {
        /// <summary>
        /// Key used for every lookup in RefreshStatus and compared with the preferences Title; it
        /// is set once by the constructor.
        /// </summary>
        string deviceId;

        /// <summary>
        /// The last size for which OnSizeAllocated rearranged the layout. RefreshStatus resets
        /// lastWidth to -1 so that the next size check cannot match.
        /// </summary>
        double lastWidth;
        double lastHeight;


        /// <summary>
        /// Outer layout, created once and refilled on each refresh. It holds slIcon, the optional
        /// switch grid and deviceContent.
        /// </summary>
        Grid main;


        ColumnDefinitionCollection mainColumnCollection;
        RowDefinitionCollection mainRowCollection;

        ColumnDefinition column1;
        ColumnDefinition column2;

        RowDefinition row1;
        RowDefinition row2;
        RowDefinition row3;

        StackLayout slIcon;

        StackLayout deviceContent;

        //Initialize DeviceStatusPage xaml
        public DeviceStatusPage(
                String devId)
        {
            // InitializeComponent must run first, because RefreshStatus later fills
            // slDeviceStatus, which comes from the XAML.
            InitializeComponent();

            //>>>>>>>>>>>>>> Initialize Device Details Content <<<<<<<<<<<<<<<

            //main layout

            main = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            mainColumnCollection = new ColumnDefinitionCollection();
            mainRowCollection = new RowDefinitionCollection();

            //main - column

            column1 = new ColumnDefinition()
            {
                Width = new GridLength(
                    5,
                    GridUnitType.Star)
            };

            // Both columns are 5 stars, so they split the width equally; on a 400-wide grid each
            // gets 200.
            column2 = new ColumnDefinition()
            {
                Width = new GridLength(
                    5,
                    GridUnitType.Star)
            };

            mainColumnCollection.Add(column1);
            mainColumnCollection.Add(column2);

            //main - row

            row1 = new RowDefinition()
            {
                Height = GridLength.Auto
            };
            
            // All three rows size to their content. Row 2 stays empty unless OnSizeAllocated moves
            // deviceContent there on narrow widths.
            row2 = new RowDefinition()
            {
                Height = GridLength.Auto
            };

            row3 = new RowDefinition()
            {
                Height = GridLength.Auto
            };

            mainRowCollection.Add(row1);
            mainRowCollection.Add(row2);
            mainRowCollection.Add(row3);

            main.ColumnDefinitions = mainColumnCollection;
            main.RowDefinitions = mainRowCollection;


            //Layout - icon and device name

            slIcon = new StackLayout() { 
                Orientation = StackOrientation.Vertical,                
                HorizontalOptions = LayoutOptions.Start
            };

            deviceContent = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Start
            };

            // Only the id is stored here; nothing is loaded until RefreshStatus runs.
            deviceId = devId;



        }

        public void RefreshStatus()
        {
            // Every refresh starts from an empty slDeviceStatus, so calling RefreshStatus again
            // does not duplicate labels.
            slDeviceStatus.Children.Clear();

            ThemeManager.Instance.ApplyToFields(this);

            var dataSource = AppServices.AppServices.FileIndex;
            var info = AppServices.AppServices.Preferences;
            // The comparison is ordinal and case-sensitive. When it matches, the version comes
            // from the preferences, and both the switch grid and the expiry label are left out.
            var isNewDevice = info.Title.Equals(deviceId, StringComparison.Ordinal);

            PageSettings device = null;

            var openAlarms = 0;
            var faultCount = 0;

            // All four lookups share the conn and txn of one RunInTransaction callback. Their
            // results are written to locals captured by the lambda, and the code reads those
            // locals after the call returns.
            dataSource.GetTransactionRunner().RunInTransaction((conn, txn) =>
            {
                device = dataSource.GetTransactionRunner().Labels.FindByTitle(conn, txn, deviceId);

                var record = dataSource.GetTransactionRunner().Users.FindByName(conn, txn, deviceId);

                // The version starts at -2 when no user record matches. A matching record replaces
                // it, and for the new device the preferences version replaces both. For example,
                // record Version 7 with isNewDevice false gives 7, and with isNewDevice true gives
                // info.Version.
                int version = -2;

                if (record != null)
                {
                    version = record.Version;
                }

                if (isNewDevice)
                {
                    version = info.Version;
                }

                // Both counts are keyed by the chosen version, not by deviceId.
                openAlarms = dataSource.GetTransactionRunner().Roles.CountForKey(
                                     conn,
                                     txn,
                                     version);

                faultCount = dataSource.GetTransactionRunner().Permissions.CountEntriesByKind(
                                     conn,
                                     txn,
                                     version);
            }
            );

            // Reports the device's Path through the shared SyncStatePage instance before the
            // layout is rebuilt.
            SyncStatePage.Current.ShowMessage(device.Path);

            // main, slIcon and deviceContent are fields reused across refreshes, so their old
            // children are cleared before the new ones are added.
            main.Children.Clear();

            slIcon.Children.Clear();

            deviceContent.Children.Clear();

            //Device name
            var deviceName = new Label()
            {
                Text = device.Path,
                ClassId = "deviceName",
                FontSize = syrinex.ui.style.FontSizes.ScaledSize21,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,                    
            };
            slIcon.Children.Add(deviceName);

            ThemeManager.Instance.ApplyToElement(deviceName);

            //Device icon
            var img = new Image()
            {
                Source = ImageProviderExtension.MakeImageSource(
                        "syrinex.ui.images." + device.Subtitle
                    ),
                WidthRequest = 150,
                HeightRequest = 150,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill
            };

            slIcon.Children.Add(img);

            ThemeManager.Instance.ApplyToElement(img);

            main.Children.Add(slIcon);
            // slIcon keeps the default row 0 and always sits in column 0, whatever the width.
            Grid.SetColumn(slIcon, 0);


            // The online/offline switch is built only for devices other than the one named in the
            // preferences. The local row1 and row2 hide the fields of the same names.
            if (!isNewDevice)
            {
                var grid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0
                };

                var row1 = new RowDefinition()
                {
                    Height = GridLength.Auto
                };

                var row2 = new RowDefinition()
                {
                    Height = GridLength.Auto
                };

                grid.RowDefinitions.Add(row1);
                grid.RowDefinitions.Add(row2);

                var s = new Switch(device.IsPublished)
                {
                    ClassId = "s"
                };

                // The switch carries the device Title in UserState, and Sw_Toggled reads it back
                // from there to identify the device.
                s.UserState = new TextValueHolder() { Text = device.Title };

                // Each refresh creates a new Switch, so the handler is attached to that fresh
                // instance.
                s.SwitchedEvent += new Switch.SwitchedEventHandler(Sw_Toggled);

                grid.Children.Add(s);
                Grid.SetRow(s, 0);

                ThemeManager.Instance.ApplyToElement(s);

                var label = new Label()
                {
                    Text = "Device Online/Offline",
                    TextColor = Color.Silver,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = syrinex.ui.style.FontSizes.ScaledSize13,
                    ClassId = "label",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 10
                };               

                grid.Children.Add(label);
                Grid.SetRow(label, 1);

                ThemeManager.Instance.ApplyToElement(label);

                main.Children.Add(grid);
                Grid.SetColumn(grid, 1);
                // With the switch grid at row 0 of column 1, main holds three children, which
                // OnSizeAllocated uses to put deviceContent in row 1.
                Grid.SetRow(grid, 0);

            }

            var slkeepalive = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0
            };

            var fr1 = new Frame()
            {
                HasShadow = false,
                CornerRadius = 0
            };

            var img1 = new Image()
            {
                Source = ImageProviderExtension.MakeImageSource(
                            "syrinex.ui.images.Device-Status-Online.png"
                       ),
                WidthRequest = 30,
                VerticalOptions =
                LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };


            fr1.Content = img1;


            var lb = new Label()
            {
                Text = "Uptime: " + openAlarms.ToString(),
                ClassId = "lb",
                FontSize = syrinex.ui.style.FontSizes.ScaledSize17,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            ThemeManager.Instance.ApplyToElement(lb);


            slkeepalive.Children.Add(fr1);
            slkeepalive.Children.Add(lb);

            var slcommlost = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0
            };

            var fr2 = new Frame()
            {
                HasShadow = false,
                CornerRadius = 0,
            };

            var img2 = new Image()
            {
                Source = ImageProviderExtension.MakeImageSource(
                          "syrinex.ui.images.Device-Status-Offline.png"
                     ),
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            fr2.Content = img2;
                           


            var lb2 = new Label()
            {
                Text = "Uptime: " + faultCount.ToString(),
                ClassId = "lb2",
                FontSize = syrinex.ui.style.FontSizes.ScaledSize17,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            ThemeManager.Instance.ApplyToElement(lb2);

            slcommlost.Children.Add(fr2);
            slcommlost.Children.Add(lb2);

            deviceContent.Children.Add(slkeepalive);
            deviceContent.Children.Add(slcommlost);

            // Placed at column 1, row 1 to start with; OnSizeAllocated moves it as the width
            // changes, and at once for the size already allocated, which it no longer skips.
            main.Children.Add(deviceContent);
            Grid.SetColumn(deviceContent, 1);
            Grid.SetRow(deviceContent, 1);
            this.lastWidth = -1;
            // Before the first layout, Width and Height are -1, so this call returns at the
            // negative-size check and the placement waits for a real allocation.
            OnSizeAllocated(Width, Height);

            slDeviceStatus.Children.Add(main);
            
            var devlastSeen = new Label()
            {
                Text = "Device last seen online: " +
                            (string.IsNullOrEmpty(device.Language) ?
                                "N/A" : device.Language),
                ClassId = "devlastSeen",
                FontSize = syrinex.ui.style.FontSizes.ScaledSize17,
                Margin = 10
            };

            ThemeManager.Instance.ApplyToElement(devlastSeen);

            slDeviceStatus.Children.Add(devlastSeen);


            // The warning label is added only for other devices, and only when ClampRange returns
            // -1 for DefaultItemCount, MaxItemCount, SortOrder and PageNumber.
            if (!isNewDevice && PackageParser.ClampRange(
                                    PackageParser.DefaultItemCount,
                                    PackageParser.MaxItemCount,
                                    device.SortOrder,
                                    device.PageNumber) == -1)
            {
                // True when PageNumber exceeds MaxItemCount. It chooses which value appears after
                // "renewal on".
                var is6monthago = PackageParser.MaxItemCount < device.PageNumber;
                var SupportEndDateTime = new Label();
                SupportEndDateTime.LineBreakMode = LineBreakMode.WordWrap;
                SupportEndDateTime.WidthRequest = 400;
                SupportEndDateTime.FontSize = syrinex.ui.style.FontSizes.ScaledSize17;
                SupportEndDateTime.Margin = 10;
                SupportEndDateTime.ClassId = nameof(SupportEndDateTime);
                SupportEndDateTime.Text = "Warranty Expire: " + info.Owner +
                    " of Device " + device.Path + " was due for renewal on " + (is6monthago ? info.Owner : device.Path) +
                ". Please contact your system administrator.";
                ThemeManager.Instance.ApplyToElement(SupportEndDateTime);
                slDeviceStatus.Children.Add(SupportEndDateTime);

            }

        }

        
        //Switch device online/offline status
        void Sw_Toggled(Object sender, EventArgs e)
        {

            // The cast holds because this handler is only attached to the Switch created in
            // RefreshStatus.
            Switch switchBtn = (Switch)sender;

            bool state = switchBtn.Switched;

            // Reads back the device Title stored in UserState when the switch was built.
            string ConfigId = ((TextValueHolder)switchBtn.UserState).Text;

            // Sends the new switched state and the device Title to the device list. The page is
            // not refreshed here.
            AppServices.AppServices.DeviceList
                    .SetDeviceEnabled(state, ConfigId);
        }




        public bool IsReady()
        {
            // Always true, so the host sees the page as initialized even before RefreshStatus has
            // run.
            return true;
        }

        bool IInitializable.IsInitialized()
        {
            return IsReady();
        }

        /// <summary>
        /// This is the entry that fills the page; the constructor only prepares empty containers.
        /// </summary>
        void IInitializable.Initialize()
        {
            RefreshStatus();
        }
         

        //Resize page orientation
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Negative sizes, such as the -1 reported before layout, are ignored without updating
            // lastWidth.
            if (width < 0 || height < 0)
            {
                return;
            }

            // Skips the rearrangement when both dimensions match the last handled size.
            if (this.lastWidth != width || this.lastHeight != height)
            {
                // Before the first refresh, main is empty. The size is then not recorded, so a
                // later call after RefreshStatus still performs the placement.
                if (main.Children.Count > 0)
                {
                    this.lastWidth = width;
                    this.lastHeight = height;

                    // Below 380 wide, deviceContent drops to row 2 under the icon and spans both
                    // columns; wider, it takes one column again.
                    if (width < 380)
                    {

                        Grid.SetRow(deviceContent, 2);
                        Grid.SetColumn(deviceContent, 0);
                        Grid.SetColumnSpan(deviceContent, 2);

                    }
                    else
                    {

                        Grid.SetColumn(deviceContent, 1);
                        Grid.SetColumnSpan(deviceContent, 1);

                        // More than two children means the switch grid is present, so
                        // deviceContent goes to row 1 beneath it. For the new device, main holds
                        // only slIcon and deviceContent, and row 0 is used beside the icon.
                        if (main.Children.Count > 2)
                        {
                            Grid.SetRow(deviceContent, 1);
                        }
                        else
                        {
                            Grid.SetRow(deviceContent, 0);
                        }

                    }
                }
            }
        }
    }
}
