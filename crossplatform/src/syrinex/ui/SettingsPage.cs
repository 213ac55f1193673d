/*
 * Part of the settings view. Small handlers reset or fill the contact labels, and nested classes
 * hold state captured for callbacks. Some of these classes run database work under a connection
 * and transaction they are given, and others update the page's contact controls after a load or an
 * HTTP response.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using syrinex.orm.dbinterface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syrinex.ui
{
    public sealed partial class SettingsPage : Grid, IInitializable
    {
        private void OnShowRepositoriesClicked()
        {
            ShowRepositories();
        }

        /// <summary>
        /// Clears the info label, stops and hides the spinner and re-enables both pending-email
        /// buttons. ActivateContext.OnContactUpdateResponse leaves the same state, except that it
        /// may set the label instead of clearing it.
        /// </summary>
        private void ResetPendingContactView()
        {
            lbContactInfo.Text = "";
            aiContact.IsVisible = false;
            aiContact.IsRunning = false;
            btnPendingDelete.IsEnabled = true;
            btnPendingActivate.IsEnabled = true;
        }

        private void ShowContactInfoMessage()
        {
            lbContactInfo.Text = "CONTACT_INFO_MESSAGE";
        }

        /// <summary>
        /// The static delegate fields are null until assigned elsewhere. The single Instance
        /// provides methods that can be bound to them.
        /// </summary>
        [Serializable]
        private sealed class EntryNameCache
        {
            public static Func<ZipArchiveEntry, string> GetZipEntryNameDelegate;
            public static Action ShowLoggedOutPageDelegate;
            public static Action ShowDeletedPageDelegate;
            public static readonly EntryNameCache Instance = new EntryNameCache();

            /// <summary>
            /// FullName is the entry's path inside the archive, including folders, so an entry
            /// under a folder yields "a/b.txt" rather than "b.txt".
            /// </summary>
            internal string GetZipEntryName(ZipArchiveEntry entry)
            {
                return entry.FullName;
            }

            internal void ShowLoggedOutPage()
            {
                // The false flag selects the logged-out variant, while ShowDeletedPage passes
                // true. Both methods replace the current view on SyncStatePage.Current with the
                // same false second argument.
                View view = new DeletedOrLoggedOutPage(false);
                SyncStatePage.Current.ShowView(view, false);
            }

            internal void ShowDeletedPage()
            {
                View view = new DeletedOrLoggedOutPage(true);
                SyncStatePage.Current.ShowView(view, false);
            }
        }

        /// <summary>
        /// Carries the entity that HistoryCleanupScope reaches through its context field.
        /// </summary>
        private sealed class PhotoSyncScope
        {
            public SchemaMigrator entity;
        }

        private sealed class HistoryCleanupScope
        {
            public long timestampTicks;
            public PhotoSyncScope context;

            /// <summary>
            /// Disables the repository whose id timestampTicks holds, within the caller's
            /// transaction (SyncPhotos: its photo folder is gone from the platform).
            /// </summary>
            internal void SaveSettingsRecord(DBConn conn, DBTxn txn)
            {
                context.entity.Histories.InsertSetting(conn, txn, timestampTicks, false);
            }
        }

        private sealed class ContactLoadScope
        {
            public SettingsPage page;
            public VfsStorage accountStore;
            public AccountProfile contactInfo;

            /// <summary>
            /// Replaces the stored accounts wholesale. Every existing row is deleted, then one row
            /// is inserted per login method, all inside the caller's transaction. The account list
            /// is read before any delete, so the loop walks a list fetched up front. An empty
            /// LoginMethods leaves no accounts stored.
            /// </summary>
            internal void PersistLoginMethods(DBConn conn, DBTxn txn)
            {
                foreach (UserGroup existing in accountStore.GetTransactionRunner().Bookmarks.ListAccounts(conn, txn))
                {
                    accountStore.GetTransactionRunner().Bookmarks.DeleteAccount(conn, txn, existing.Id);
                }
                foreach (LoginMethodInfo method in contactInfo.LoginMethods)
                {
                    UserGroup item = new UserGroup();
                    // Email maps to Token, Method to ExpiresAt and Active to IsActive, so reading
                    // these rows back needs the same mapping.
                    item.Token = method.Email;
                    item.ExpiresAt = method.Method;
                    item.IsActive = method.Active;
                    accountStore.GetTransactionRunner().Bookmarks.InsertAccount(conn, txn, item);
                }
            }

            /// <summary>
            /// Reloads the login methods first, then shows the contact and pending emails from the
            /// fetched profile.
            /// </summary>
            internal void ApplyContactDetails()
            {
                page.LoadMethods();
                page.UpdateContactView(contactInfo.ContactEmail, contactInfo.PendingEmail);
            }
        }

        private sealed class MethodsLoadContext
        {
            public List<UserGroup> loginMethods;
            public VfsStorage accountStore;

            internal void LoadLoginMethods(DBConn conn, DBTxn txn)
            {
                // The result is kept in the field so the caller can read it after the transaction
                // runner returns.
                loginMethods = accountStore.GetTransactionRunner().Bookmarks.ListAccounts(conn, txn);
            }
        }

        private sealed class ActivateContext
        {
            public HttpResult updateResult;
            public SettingsPage page;

            internal void OnContactUpdateResponse()
            {
                // Only a 200 OK response shows the sent message. Any other status leaves the label
                // as it was, but the buttons and spinner below are still reset.
                if (updateResult.StatusCode == HttpStatusCode.OK)
                {
                    page.lbContactInfo.Text = "CONTACT_UPDATE_SENT";
                }
                page.btnPendingDelete.IsEnabled = true;
                page.btnPendingActivate.IsEnabled = true;
                page.aiContact.IsVisible = false;
                page.aiContact.IsRunning = false;
            }
        }

        private sealed class SaveContactContext
        {
            public AccountProfile contactInfo;
            public SettingsPage page;

            internal void RefreshContactView()
            {
                // With a null profile the labels and colours keep their previous values, but the
                // editor still returns to view mode below.
                if (contactInfo != null)
                {
                    // A non-empty pending email shows both pending panels along with the pending
                    // message. An empty or null one hides the panels and clears both labels.
                    if (!string.IsNullOrEmpty(contactInfo.PendingEmail))
                    {
                        page.slPendingLeft.IsVisible = true;
                        page.slPendingRight.IsVisible = true;
                        page.lbPendingEmail.Text = contactInfo.PendingEmail;
                        page.lbContactInfo.Text = "CONTACT_PENDING_MESSAGE";
                    }
                    else
                    {
                        page.slPendingLeft.IsVisible = false;
                        page.slPendingRight.IsVisible = false;
                        page.lbPendingEmail.Text = "";
                        page.lbContactInfo.Text = "";
                    }
                    // A missing contact email is shown as a red placeholder, and the edit button
                    // is relabelled for adding.
                    if (string.IsNullOrEmpty(contactInfo.ContactEmail))
                    {
                        page.lbContactEmail.Text = "CONTACT_EMAIL_MISSING";
                        page.lbContactEmail.TextColor = Color.Red;
                        page.btnContactEdit.Text = "CONTACT_ADD_BUTTON";
                    }
                    else
                    {
                        page.lbContactEmail.Text = contactInfo.ContactEmail;
                        page.lbContactEmail.TextColor = Color.Black;
                        page.btnContactEdit.Text = "CONTACT_EDIT_BUTTON";
                    }
                }
                // Runs in every case and returns to view mode. The entry is hidden and emptied,
                // the edit button shown, save and cancel hidden, and the spinner stopped.
                page.lbContactEmail.IsVisible = true;
                page.etrContactEmail.IsVisible = false;
                page.etrContactEmail.Text = "";
                page.btnContactEdit.IsVisible = true;
                page.btnContactSave.IsVisible = false;
                page.btnContactCancel.IsVisible = false;
                page.aiContact.IsRunning = false;
                page.aiContact.IsVisible = false;
            }
        }
    }
}
