/*
 * Lets the user name this device and pick one of four device pictures, then authenticates that
 * profile with the cloud sync service. Setup runs through IInitializable: Initialize fills the
 * form from stored preferences and attaches a key handler, and IsInitialized detaches it. Saving
 * trims the name, shows a rotating loader and runs the authentication on a background thread. Its
 * result comes back to the UI thread, which shows an error or navigates away. The isNewDevice flag
 * decides whether cancel and ESC are offered and where navigation goes after a successful save.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using syrinex.httpservice;
using syrinex.logger;
using syrinex.platform;
using syrinex.service;
using syrinex.settings;
using syrinex.ui.helper;
using syrinex.ui.style;
using syrinex.util.common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syrinex.ui {
    public partial class DeviceInfoPage : ScrollView, IInitializable {
        
        /// <summary>
        /// Set once in the constructor. When true, cancel stays hidden, ESC is ignored, a
        /// successful save opens the file page and stores a log-level setting; when false, a save
        /// returns to the previous page.
        /// </summary>
        private bool isNewDevice;
        
        /// <summary>
        /// Raised on the main thread only after authentication returns 200, before any navigation.
        /// </summary>
        public event EventHandler<EventArgs> ProfileChanged;

        public DeviceInfoPage (bool isNewDevice) {
            InitializeComponent();
            this.isNewDevice = isNewDevice;
            if(!isNewDevice) {
                // Only an existing device gets a cancel button, because a new device has nowhere
                // to go back to.
                btnProfileCancel.IsVisible = true;
            }
        }

        void IInitializable.Initialize() {
            InitializeProfile();
        }

        bool IInitializable.IsInitialized() {
            // Detaches the key handler each time it is called and always reports true.
            return UnregisterKeyPressed();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeProfile() {
            _ = global::AppServices.AppServices.FileIndex;
            DbBackedSettings deviceProfile = global::AppServices.AppServices.Preferences;
            string tempDevProfileName = deviceProfile?.Owner;
            // A new device that already has a name goes straight to the file list page
            if(isNewDevice && !String.IsNullOrEmpty(tempDevProfileName)) {
                SyncStatePage.Current.ShowMessage(UIConstants.FILES);
                View filePage = new FilePage();
                SyncStatePage.Current.ShowView(filePage, true);
            }

            // Clears any message left over from an earlier save attempt.
            lbDeviceProfileInfo.Text = "";
            String profileImgName = deviceProfile?.Path;
            // A missing stored picture falls back to laptop, so one frame is highlighted. A stored
            // value matching none of the four choices leaves all frames unhighlighted.
            if (string.IsNullOrEmpty(profileImgName)) {
                profileImgName = IconProvider.IMG_CHOICE_LAPTOP;
            }
            ImgChoice.Text = profileImgName;
            HandleImgChoiceClicked(profileImgName);
            if (!string.IsNullOrEmpty(tempDevProfileName)) {
                entrNameDevice.Text = tempDevProfileName;
            }
            // UnregisterKeyPressed, called through IsInitialized, detaches this handler again.
            PlatformSupport.KeyPressed += KeyPressed_Handler;
            DeviceInfoContent.BackgroundColor = Color.FromRgb(UIConstants.APP_BACKGROUND_R, UIConstants.APP_BACKGROUND_G, UIConstants.APP_BACKGROUND_B);
            if(isNewDevice) {
                SyncStatePage.Current.Show();
            }
        }

        public bool UnregisterKeyPressed() {
            PlatformSupport.KeyPressed -= KeyPressed_Handler;
            return true;
        }

        private void KeyPressed_Handler(object sender, SyrinexKeyEventArgs e) {
            // ESC goes back only for an existing device. Setting Handled marks the key as consumed
            // for the platform code.
            if(e.KeyCode == SyrinexKeyCode.ESC && isNewDevice == false) {
                SyncStatePage.Current.Back();
                e.Handled = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProfileSaveBtn_Clicked(object sender, EventArgs e) {
            string nameDevice = entrNameDevice.Text ?? string.Empty;
            // A null entry text counts as empty; a name of only spaces becomes empty here and is
            // rejected as missing.
            nameDevice = nameDevice.Trim();
            entrNameDevice.Text = nameDevice;
            if (string.IsNullOrEmpty(entrNameDevice.Text)) {
                lbDeviceProfileInfo.Text = Strings.MANDATORY_FIELD_EMPTY;
            }
            else {
                // The caller's name is passed only so the log line can say who started the loader.
                ShowLoader(MethodBase.GetCurrentMethod().Name);

                // Authentication runs off the UI thread. The trimmed name and the selected picture
                // name in ImgChoice.Text become the two string arguments of
                // UpdateDeviceProfileHandleResponse.
                ThreadUtils.StartBackgroundThread<string, string>(AppConstants.THREAD_AUTHENTICATE, UpdateDeviceProfileHandleResponse, entrNameDevice.Text, ImgChoice.Text);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowLoader(string methodName) {
            Logger.Info3(Logger.GetLogPrefix(), "In ShowLoader function,  the caller of this function is  " + methodName + " ]");

            // Rotates 10800 degrees over 60000 ms, which is 30 turns in a minute.
            // UpdateDeviceProfileHandleResponse stops it with CancelAnimations when the response
            // arrives.
            imgLoaderImage.RelRotateTo(10800, 60000);
            slLoaderLayout.IsVisible = true;
            slDeviceInfo.IsVisible = false;            
            slLoaderLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            slLoaderLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateDeviceProfileHandleResponse(string name, string profileImg){            
            string message = null;
            
            var fileIndex = global::AppServices.AppServices.FileIndex;
            DbBackedSettings preferences = global::AppServices.AppServices.Preferences;
            CloudSyncClient cloudSyncClient = new CloudSyncClient(fileIndex, preferences);
            ApiResponse result = cloudSyncClient.Authenticate(name, profileImg);
            // A null result leaves this at 0, so it takes the failure path with the try-again
            // message.
            Int32 responseCode = 0;
            if(result == null) {
                message = Strings.TRY_AGAIN_LATER;                
            } else {
                message = result.Message;
                responseCode = result.StatusCode;
            }
                        
            // Any status other than 200 counts as failure and shows the service's message while
            // keeping the form open for another try.
            if (responseCode != 200) {
                // This method runs on the background thread, so every view change is posted to the
                // main thread.
                Device.BeginInvokeOnMainThread(() => {
                    imgLoaderImage.CancelAnimations();
                    slLoaderLayout.IsVisible = false;
                    slDeviceInfo.IsVisible = true;
                    lbDeviceProfileInfo.Text = message;
                });
            } else {
                // Preferences are saved and pending files uploaded here on the background thread,
                // before any UI change is posted.
                global::AppServices.AppServices.Preferences.Save();
                cloudSyncClient.UploadPendingFiles();                
                
                if(isNewDevice) {
                    // Only a newly set up device stores this Error log level setting.
                    LocalSettingsStore.SaveSettings(LogLevel2.Error);
                }
                
                Device.BeginInvokeOnMainThread(() => {
                    // Listeners hear about the change before the page navigates away.
                    ProfileChanged?.Invoke(this, EventArgs.Empty);
                    imgLoaderImage.CancelAnimations();
                    if(isNewDevice == false) {
                        SyncStatePage.Current.Back();
                    } else {
                        SyncStatePage.Current.ShowMessage(UIConstants.FILES);
                        View filePage = new FilePage();
                        SyncStatePage.Current.ShowView(filePage, true);
                    }                    
                });
            }
        }

        /// <summary>
        /// Leaves without saving. The entered name and picture are discarded.
        /// </summary>
        private void ProfileCancelBtn_Clicked(object sender, EventArgs e) {            
            SyncStatePage.Current.Back();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImgComputerBtn_Clicked(object sender, EventArgs e) {
            // Each picture button highlights its frame, then stores its name in ImgChoice, which
            // the save handler sends with the device name.
            string profile = IconProvider.IMG_CHOICE_COMPUTER;
            HandleImgChoiceClicked(profile);
            ImgChoice.Text = profile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImgLaptopBtn_Clicked(object sender, EventArgs e) {
            string profile = IconProvider.IMG_CHOICE_LAPTOP;
            HandleImgChoiceClicked(profile);
            ImgChoice.Text = profile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImgTabletBtn_Clicked(object sender, EventArgs e) {
            string profile = IconProvider.IMG_CHOICE_TABLET;
            HandleImgChoiceClicked(profile);
            ImgChoice.Text = profile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImgSmartphoneBtn_Clicked(object sender, EventArgs e) {
            string profile = IconProvider.IMG_CHOICE_SMARTPHONE;
            HandleImgChoiceClicked(profile);
            ImgChoice.Text = profile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleImgChoiceClicked(string profileName) {
            // Exactly one of the four frames gets the selected color and the other three become
            // transparent. Any other name clears all four.
            if(profileName == IconProvider.IMG_CHOICE_COMPUTER) {
                frImgComputerBtn.BorderColor = Color.FromRgb(UIConstants.SELECTED_IMAGE_COLOR_R, UIConstants.SELECTED_IMAGE_COLOR_G, UIConstants.SELECTED_IMAGE_COLOR_B);       
                frImgLaptopBtn.BorderColor = Color.Transparent;
                frImgTabletBtn.BorderColor = Color.Transparent;
                frImgSmartphoneBtn.BorderColor = Color.Transparent;
            }
            else if(profileName == IconProvider.IMG_CHOICE_LAPTOP) {
                frImgLaptopBtn.BorderColor = Color.FromRgb(UIConstants.SELECTED_IMAGE_COLOR_R, UIConstants.SELECTED_IMAGE_COLOR_G, UIConstants.SELECTED_IMAGE_COLOR_B);       
                frImgComputerBtn.BorderColor = Color.Transparent;
                frImgTabletBtn.BorderColor = Color.Transparent;
                frImgSmartphoneBtn.BorderColor = Color.Transparent;
            }
            else if(profileName == IconProvider.IMG_CHOICE_TABLET) {
                frImgTabletBtn.BorderColor = Color.FromRgb(UIConstants.SELECTED_IMAGE_COLOR_R, UIConstants.SELECTED_IMAGE_COLOR_G, UIConstants.SELECTED_IMAGE_COLOR_B);  
                frImgLaptopBtn.BorderColor = Color.Transparent;
                frImgComputerBtn.BorderColor = Color.Transparent;
                frImgSmartphoneBtn.BorderColor = Color.Transparent;
            }
            else if(profileName == IconProvider.IMG_CHOICE_SMARTPHONE) {
                frImgSmartphoneBtn.BorderColor = Color.FromRgb(UIConstants.SELECTED_IMAGE_COLOR_R, UIConstants.SELECTED_IMAGE_COLOR_G, UIConstants.SELECTED_IMAGE_COLOR_B);       
                frImgLaptopBtn.BorderColor = Color.Transparent;
                frImgTabletBtn.BorderColor = Color.Transparent;
                frImgComputerBtn.BorderColor = Color.Transparent;
            }
            else {
                frImgComputerBtn.BorderColor = Color.Transparent;
                frImgLaptopBtn.BorderColor = Color.Transparent;
                frImgTabletBtn.BorderColor = Color.Transparent;
                frImgSmartphoneBtn.BorderColor = Color.Transparent;
            }
        }
    }
}
