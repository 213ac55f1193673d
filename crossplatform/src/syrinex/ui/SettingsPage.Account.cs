/*
 * Drives the account section of the settings page: it lists the stored login methods, handles
 * logout and the two-step account deletion, edits and saves the contact email, activates or
 * deletes a pending contact, and stores the mobile-data preference. Server calls go through
 * WebHelpers.PostWithRetry with the device id or a JSON body. Activation and contact saving post
 * from background threads started by ThreadUtils and return UI changes through
 * Device.BeginInvokeOnMainThread. Deletion first shows a confirm frame, and its confirm button is
 * enabled only while the typed text matches GlobalConstant.CONFIRM_DELETION exactly.
 */
using System;
using System.Collections.Generic;
using syrinex.logger;
using syrinex.ui.helper;
using syrinex.ui.style;
using syrinex.util.common;
using syrinex.orm.dbinterface;
using Xamarin.Forms;
using syrinex.util;
using syrinex.ui.Common.UIHelper;
using System.Net;
using syrinex.lib;

namespace syrinex.ui
{
    public sealed partial class SettingsPage : Grid, IInitializable
    {
        /// <summary>
        /// Reads the accounts inside a transaction, then fills one grid row per account: the type
        /// caption goes in column 0 and the token in column 1. Three accounts fill rows 0, 1 and 2.
        /// </summary>
        private void LoadMethods()
        {
            // The empty initial list is needed because an assignment inside the delegate does not
            // count as definite assignment for the later loop.
            List<UserGroup> lm = new List<UserGroup>();
            AppServices.AppServices.FileIndex.GetTransactionRunner().RunInTransaction(delegate (DBConn conn, DBTxn txn)
            {
                lm = AppServices.AppServices.FileIndex.GetTransactionRunner().Bookmarks.ListAccounts(conn, txn);
            });

            // Clearing first keeps repeated calls from stacking duplicate rows in the grid.
            slMethods.Children.Clear();
            int i = 0;
            foreach (UserGroup l in lm)
            {
                // ExpiresAt picks the caption: 1, 3, 4 and 5 map to the four strings, and any
                // other value, such as 2, gives an empty caption while the token still appears.
                Label methodType = new Label
                {
                    Text = (l.ExpiresAt == 1 ? S.EMAIL_VERIFICATION_CODE : (l.ExpiresAt == 3 ? S.DIGIPASS : (l.ExpiresAt == 4 ? S.MOBILE_NO : (l.ExpiresAt == 5 ? S.RECOVERY_KEY : "")))),
                    ClassId = "LoginMethodType",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = FontSizes.ScaledSize15,
                    BackgroundColor = Color.FromRgb(UIConstants.APP_BACKGROUND_R, UIConstants.APP_BACKGROUND_G, UIConstants.APP_BACKGROUND_B),
                    Margin = 2,
                    Padding = 5
                };

                slMethods.Children.Add(methodType, 0, i);
                // The theme is applied after each label is added to the grid.
                ThemeManager.Instance.ApplyToElement(methodType);

                Label method = new Label
                {
                    ClassId = "LoginMethod",
                    Text = l.Token,
                    FontSize = FontSizes.ScaledSize15,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.FromRgb(UIConstants.APP_BACKGROUND_R, UIConstants.APP_BACKGROUND_G, UIConstants.APP_BACKGROUND_B),
                    Margin = 2,
                    Padding = 5
                };

                slMethods.Children.Add(method, 1, i);
                ThemeManager.Instance.ApplyToElement(method);

                i++;
            }
        }

        void btnShowDetails_Clicked(object sender, System.EventArgs e)
        {
            LoginMethodPage loginMethodPage = new LoginMethodPage();

            SyncStatePage.Current.AddView(loginMethodPage);
        }

        /// <summary>
        /// Hides the delete button and reveals the confirm frame. The animated scroll is not
        /// awaited, so the handler returns before the scroll ends.
        /// </summary>
        void btnShowDelete_Clicked(object sender, System.EventArgs e)
        {
            btnShowDelete.IsVisible = false;
            frmDeleteConfirm.IsVisible = true;
            svTheScrollView.ScrollToAsync(frmDeleteConfirm, ScrollToPosition.MakeVisible, true);
        }

        void btnCancelConfirm_Clicked(object sender, System.EventArgs e)
        {
            // Clearing the entry raises TextChanged, which disables the confirm button again
            // before the frame is hidden.
            etrDeleteConfirm.Text = "";
            frmDeleteConfirm.IsVisible = false;
            btnShowDelete.IsVisible = true;
        }

        /// <summary>
        /// Local data is wiped only on a 200 reply: sync times are cleared and saved, saved state
        /// is cleared, the database file is deleted, and a toast is shown. The modal is popped
        /// after either branch.
        /// </summary>
        async void Logout_Clicked(object sender, System.EventArgs e)
        {
            string deviceId = AppServices.AppServices.Preferences.DeviceId;

            var response = WebHelpers.PostWithRetry("UserLogout", deviceId);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                AppServices.AppServices.Preferences.lastSyncs.Clear();
                // Awaiting the save makes the cleared sync list persist before the database file
                // is removed.
                await AppServices.AppServices.Preferences.saveLastSyncDBAsync();
                LocalSettingsStore.ClearSavedState();
                AppServices.AppServices.FileIndex.deleteDBFile();

                Device.BeginInvokeOnMainThread(() =>
                {
                    ToastService.Instance.CreateLogOutToast(S.ID_FALSE_LOGOUT);
                });
            }

            await SyncStatePage.Current.Navigation.PopModalAsync();
        }

        /// <summary>
        /// On a 200 reply this sets the connection online, saves the verbose log level and shows
        /// the deleted page on the main thread. Any exception is logged under the code S35, and the
        /// page stays as it is.
        /// </summary>
        void btnDeleteConfirm_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                string deviceId = AppServices.AppServices.Preferences.DeviceId;

                var webResp = WebHelpers.PostWithRetry("UserLogout", deviceId);
                if (webResp.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    AppServices.AppServices.ConnectionManager.SetState(ConnectionMode.Online);
                    LocalSettingsStore.SaveSettings(LogLevel2.Verbose);

                    Device.BeginInvokeOnMainThread(EntryNameCache.Instance.ShowDeletedPage);
                }
            } catch (Exception ex)
            {
                Logger.error(Logger.GetLogPrefix(), "S35", ex);
            }
        }

        void etrDeleteConfirm_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Entry confirmAction = (Entry)sender;

            // The comparison is ordinal, so text that differs only in case or culture keeps the
            // button disabled.
            if (confirmAction.Text.Equals(GlobalConstant.CONFIRM_DELETION, StringComparison.Ordinal))
            {
                btnDeleteConfirm.IsEnabled = true;
            } else
            {
                btnDeleteConfirm.IsEnabled = false;
            }
        }

        /// <summary>
        /// Switches the contact into edit mode with the current email prefilled. Save and cancel
        /// are re-enabled because a previous save disables them.
        /// </summary>
        void btnEditContact_Clicked(object sender, System.EventArgs e)
        {
            lbContactEmail.IsVisible = false;
            etrContactEmail.IsVisible = true;
            etrContactEmail.Text = lbContactEmail.Text;

            btnContactEdit.IsVisible = false;
            btnContactSave.IsVisible = true;
            btnContactCancel.IsVisible = true;

            btnContactSave.IsEnabled = true;
            btnContactCancel.IsEnabled = true;

            lbContactInfo.Text = "";
        }

        void btnPendingActivate_Clicked(object sender, System.EventArgs e)
        {
            // Both pending buttons stay disabled while the background activation runs, so a second
            // request cannot start from them.
            btnPendingDelete.IsEnabled = false;
            btnPendingActivate.IsEnabled = false;

            var deviceId = AppServices.AppServices.Preferences.DeviceId;

            // Start Activity
            aiContact.IsVisible = true;
            aiContact.IsRunning = true;

            // Start thread
            ThreadUtils.StartBackgroundThread<string>("PendingActivateThread", HandleActivateResponse, deviceId);
        }

        /// <summary>
        /// Runs on a background thread. On success an ActivateContext carries the result and this
        /// page to the main thread. Only WebException is caught here.
        /// </summary>
        void HandleActivateResponse(string deviceId)
        {
            try
            {
                var updateResult = WebHelpers.PostWithRetry("LoginMethodConfirm", deviceId);
                Device.BeginInvokeOnMainThread(new ActivateContext { updateResult = updateResult, page = this }.OnContactUpdateResponse);
            }
            catch (WebException we)
            {
                // Disposing the error response releases it once its header has been read.
                using (WebResponse response = we.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;
                    int active_fifo;
                    // A header value that is missing, signed or not plain digits fails the parse,
                    // and the pending buttons are then enabled again and the spinner stopped.
                    if (((httpResponse != null) && Int32.TryParse(httpResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out active_fifo)))
                    {
                        // A parsed value of 10 queues the reset of the pending view and then calls
                        // LoadContactInfo directly on this background thread. Any other parsed
                        // value shows the contact info message instead.
                        if (active_fifo == 10)
                        {
                            Device.BeginInvokeOnMainThread(ResetPendingContactView);
                            LoadContactInfo();
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(ShowContactInfoMessage);
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            aiContact.IsRunning = false;
                            aiContact.IsVisible = false;
                            btnPendingDelete.IsEnabled = true;
                            btnPendingActivate.IsEnabled = true;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Posts the delete synchronously from the event handler. On a 200 reply the pending
        /// columns are hidden and the email is cleared. The buttons are re-enabled and the message
        /// is cleared whatever the reply.
        /// </summary>
        void btnPendingDelete_Clicked(object sender, System.EventArgs e)
        {
            btnPendingDelete.IsEnabled = false;
            btnPendingActivate.IsEnabled = false;

            var deviceId = AppServices.AppServices.Preferences.DeviceId;
            var webResp = WebHelpers.PostWithRetry("LoginMethodDelete", deviceId);

            if (webResp.StatusCode == HttpStatusCode.OK)
            {
                slPendingLeft.IsVisible = false;
                slPendingRight.IsVisible = false;
                lbPendingEmail.Text = "";            
            }

            lbContactInfo.Text = "";
            btnPendingDelete.IsEnabled = true;
            btnPendingActivate.IsEnabled = true;

        }

        void btnContactSave_Clicked(object sender, System.EventArgs e)
        {
            var contact = etrContactEmail.Text;

            // An empty entry or one that IsValidEmail rejects shows the same message and sends
            // nothing.
            if (string.IsNullOrEmpty(contact))
            {
                lbContactInfo.Text = S.INVALID_E_MAIL;
                return;
            }
            else if (false == TextSanitizer.IsValidEmail(contact))
            {
                lbContactInfo.Text = S.INVALID_E_MAIL;
                return;
            }

            // The spinner and the disabled buttons stay until RefreshContactView handles the
            // reply.
            aiContact.IsVisible = true;
            aiContact.IsRunning = true;
            btnContactSave.IsEnabled = false;
            btnContactCancel.IsEnabled = false;

            var deviceId = AppServices.AppServices.Preferences.DeviceId;
            var req = new DeviceEmailRequest
            {
                email = contact,
                deviceId = deviceId
            };

            // The request is serialized on the UI thread, and only the JSON string crosses to the
            // background thread.
            var authJSON = WebHelpers.SerializeJson(req);

            ThreadUtils.StartBackgroundThread<string>("AddEmailThread", HandleSaveContactResponse, authJSON);
        }

        /// <summary>
        /// Posts the JSON and deserializes the reply body as AccountProfile. It then passes the
        /// profile and this page to SaveContactContext.RefreshContactView on the main thread.
        /// </summary>
        void HandleSaveContactResponse(string resp)
        {
            var webResp = WebHelpers.PostWithRetry("UserAuthenticateAdd", resp).GetOutputString();
            var response = WebHelpers.DeserializeJson<AccountProfile>(webResp);
            Device.BeginInvokeOnMainThread(new SaveContactContext { contactInfo = response, page = this }.RefreshContactView);
        }

        /// <summary>
        /// Returns to display mode and discards the typed text, while lbContactEmail keeps its
        /// previous value.
        /// </summary>
        void btnContactCancel_Clicked(object sender, System.EventArgs e)
        {
            lbContactEmail.IsVisible = true;
            etrContactEmail.IsVisible = false;
            etrContactEmail.Text = "";

            btnContactEdit.IsVisible = true;
            btnContactSave.IsVisible = false;
            btnContactCancel.IsVisible = false;
        }

        void ConserveMobileData_Toggled(object sender, System.EventArgs e) 
        {
            // Only a real change is written. With the stored value false, switching to true sets
            // the preference and lastConserveMobileData to true, and a repeated event with true
            // returns here.
            if (conserveMobileDataSwitch.Switched == lastConserveMobileData) {
                return;
            }

            AppServices.AppServices.Preferences.ConserveMobileData = conserveMobileDataSwitch.Switched;
            lastConserveMobileData = conserveMobileDataSwitch.Switched;
        }
    }
}
