using System.Collections.Generic;
using System.Globalization;
using System.Net;
using syrinex.logger;
using syrinex.platform;

namespace syrinex.httpservice
{
    /// <summary>
    /// The signed-in device's calls to the account service. The device is known to the service by the guid of its
    /// sign-in (LocalSettingsStore's note, which SessionSetup also makes the preferences' DeviceId).
    /// </summary>
    internal class CloudSyncClient
    {
        private readonly VfsStorage fileIndex;
        private readonly DbBackedSettings preferences;

        internal CloudSyncClient(VfsStorage fileIndex, DbBackedSettings preferences)
        {
            this.fileIndex = fileIndex;
            this.preferences = preferences;
        }

        private static string DeviceGuid => LocalSettingsStore.LoadSettings().Item3;

        /// <summary>
        /// Names the device and gives its icon (an IconProvider number) under the account; once the service has taken them
        /// they are the preferences' Owner and Path. A refusal comes back with the service's status and note; no answer at
        /// all gives null.
        /// </summary>
        internal ApiResponse Authenticate(string name, string icon)
        {
            string logPrefix = Logger.GetLogPrefix();
            try
            {
                string request = WebHelpers.SerializeJson(new ImageInfo
                {
                    Guid = DeviceGuid,
                    Name = name,
                    ImageNum = long.Parse(icon, NumberStyles.None, CultureInfo.InvariantCulture),
                    Platform = (int)PlatformSupport.CurrentPlatformKind
                });
                HttpResult answer = WebHelpers.PostWithRetry("device/profile", request);
                preferences.Owner = name;
                preferences.Path = icon;
                return new ApiResponse { StatusCode = (int)answer.StatusCode, Message = answer.ReadAsString() };
            }
            catch (WebException ex)
            {
                Logger.Info2(logPrefix, "Device profile not saved", ex);
                using (var response = (HttpWebResponse)ex.Response)
                {
                    if (response == null)
                        return null;
                    return new ApiResponse { StatusCode = (int)response.StatusCode, Message = response.GetResponseHeader(ServiceConstants.ConfigFileName) };
                }
            }
        }

        /// <summary>
        /// Tells the service which folders this device keeps (the file index's repositories, by key and name), the pending
        /// folder among them, so their files can be offered to the account's other devices.
        /// </summary>
        internal void UploadPendingFiles()
        {
            SchemaMigrator runner = fileIndex.GetTransactionRunner();
            List<VfsEntry> folders = null;
            runner.RunInTransaction((conn, txn) => folders = runner.Histories.ListAll(conn, txn));
            foreach (VfsEntry folder in folders)
            {
                WebHelpers.PostWithRetry("device/folder", WebHelpers.SerializeJson(new RepoFileInfo
                {
                    guid = DeviceGuid,
                    repoGuid = folder.Owner,
                    nameAndPath = new[] { folder.Hash }
                }));
            }
        }
    }
}
