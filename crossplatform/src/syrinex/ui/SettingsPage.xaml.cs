using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using syrinex.logger;
using syrinex.orm;
using syrinex.orm.dbinterface;
using syrinex.platform;
using syrinex.vfs;
using syrinex.util.common;

namespace syrinex.ui
{
	public sealed partial class SettingsPage : Grid, IInitializable
	{
		// The values last shown or saved, against which the handlers tell a change from a repeat.
		string old_settingsScanInterval = "";
		bool old_boNotifVisit;
		bool old_boNotifError;
		string old_deviceTheme = "";
		bool lastConserveMobileData;
		// A changed scan interval not yet handed to the sync manager.
		bool isChangedSettingUserValues;

		public SettingsPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs each time the page comes on top: the theme list from the local settings, then the stored settings, the
		/// repositories and login methods from the file index, and the contact e-mail from the service on its own thread.
		/// Before the modules are built there are no stores: only the theme list shows.
		/// </summary>
		void IInitializable.Initialize()
		{
			ClearInfoLabels();
			(_, old_deviceTheme, _) = LocalSettingsStore.LoadSettings();
			RefreshThemeList();

			DbBackedSettings preferences = AppServices.AppServices.Preferences;
			if (preferences == null || AppServices.AppServices.FolderLocator == null)
				return;

			lbDeviceName.Text = preferences.Owner;
			old_settingsScanInterval = preferences.Rank?.ToString(CultureInfo.InvariantCulture) ?? "";
			entrScanInterval.Text = old_settingsScanInterval;
			old_boNotifVisit = notificationSwitchOne.Switched = preferences.IsLocked;
			old_boNotifError = notificationSwitchTwo.Switched = preferences.IsVisible;
			lastConserveMobileData = conserveMobileDataSwitch.Switched = preferences.ConserveMobileData;

			AppServices.AppServices.FolderLocator.ListOfRepoChanged += RepoIdMapper_ListOfRepoChanged;
			SyncPhotos();
			ShowRepositories();
			LoadMethods();
			ThreadUtils.StartBackgroundThread("LoadContactInfo", LoadContactInfo);
		}

		/// <summary>
		/// One button per repository, named by its display name; a tap opens its settings.
		/// </summary>
		void ShowRepositories()
		{
			ChunkBuffer folderLocator = AppServices.AppServices.FolderLocator;
			slRepositories.Children.Clear();
			foreach (long repoId in folderLocator.GetRepoIds())
			{
				var button = new RepoButton(repoId)
				{
					Text = folderLocator.GetDisplayName(repoId),
					ClassId = "btnRepo",
					HorizontalOptions = LayoutOptions.Start,
					FontSize = syrinex.ui.style.FontSizes.ScaledSize16,
					Padding = 10,
				};
				button.Clicked += OpenRepoSettings_Clicked;
				slRepositories.Children.Add(button);
				ThemeManager.Instance.ApplyToElement(button);
			}
		}

		void RepoIdMapper_ListOfRepoChanged(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(ShowRepositories);
		}

		void ThemeShowAddBtn_Clicked(object sender, EventArgs e)
		{
			LoadThemeInfo();
		}

		/// <summary>
		/// Hands the logs to the user: on phones a zip of them goes to the share sheet, on desktops their folder opens.
		/// </summary>
		async void GetLogs_Clicked(object sender, EventArgs e)
		{
			string logPrefix = Logger.GetLogPrefix();
			try
			{
				if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
				{
					string path = AppServices.AppServices.Logging.CreateArchive(DateTime.Now);
					await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest(Path.GetFileName(path), new Xamarin.Essentials.ShareFile(path)));
				}
				else
				{
					PlatformSupport.OpenFolder(Path.Combine(PlatformSupport.LocalAppDataFolder, TextKey.app_logs));
				}
			}
			catch (Exception ex)
			{
				Logger.error(logPrefix, TextKey.error_UnexpectedException, ex);
			}
		}

		void SyncPhotos()
		{
			VfsKind kind;
			// Photo folder backup exists only on Android and iOS; other platforms return with no
			// change.
			if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID)
				kind = VfsKind.ANDROID_PHOTO;
			else if (PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
				kind = VfsKind.IOS_PHOTO;
			else
				return;

			ChunkBuffer folderLocator = AppServices.AppServices.FolderLocator;
			VfsStorage model = AppServices.AppServices.FileIndex;

			SchemaMigrator persist = model.GetTransactionRunner();

			List<string> backupPaths = PlatformSupport.GetPhotoRepositories();

			// Registered photo repositories that match a current platform folder are removed from
			// the list, so only folders not yet registered remain to be inserted below.
			long[] repoIds = folderLocator.getRepositoryIds(kind);
			foreach (long repoId in repoIds) {
				string platformPath = folderLocator.getAbsPath(repoId);
				// Paths are matched ordinally, so folders that differ only in case count as
				// different.
				if (backupPaths.Contains(platformPath, StringComparer.Ordinal))
					backupPaths.Remove(platformPath);
				else {
					persist.RunInTransaction(new HistoryCleanupScope { timestampTicks = repoId, context = new PhotoSyncScope { entity = persist } }.SaveSettingsRecord);
				}
			}

			// Without any new folder no entry is inserted and no scan is started.
			if (backupPaths.Count == 0) {
				return;
			}

			int version = AppServices.AppServices.Preferences.Version;
			string owner = AppServices.AppServices.Preferences.Owner;

			// The first new repository is named after the owner alone and later ones get a suffix,
			// for example "_2" and "_3".
			int count = 1;
			foreach (string platformPath in backupPaths) {
				string repoKey = WebHelpers.GenerateId(version);

				string name = PlatformSupport.PC + owner;
				if (count > 1)
					name += "_" + count.ToString();

				// The current time is stored as the last scan time of each new entry.
				long lastScannedTick = UnixTime.Now();

				model.InsertEntry(repoKey, platformPath, name, lastScannedTick, kind, false, true);

				count++;
			}

			// A single scan is started after all new entries are inserted.
			folderLocator.Refresh();
		}

		void OpenRepoSettings_Clicked(object sender, EventArgs e)
		{
			long repoId = ((RepoButton)sender).RepoId;
			RepoSettings repoSettings = new RepoSettings(bNewRepo: true, repoId);

			SyncStatePage.Current.AddView(repoSettings);
		}

		void OpenRepoAdd_Clicked(object sender, EventArgs e)
		{
			var repoSettings = new RepoSettings(bNewRepo: false, 0);
			SyncStatePage.Current.AddView(repoSettings);
		}

		/// <summary>
		/// Detaches the repository list handler and flushes any pending settings change once; it
		/// always reports success.
		/// </summary>
		public bool ReleaseHandlers()
		{
			AppServices.AppServices.FolderLocator.ListOfRepoChanged -= RepoIdMapper_ListOfRepoChanged;
			if (isChangedSettingUserValues)
			{
				AppServices.AppServices.SyncManager.refreshResultSettings();
				isChangedSettingUserValues = false;
			}
			return true;
		}

		bool IInitializable.IsInitialized()
		{
			return ReleaseHandlers();
		}

		void Setting_TextChanged(object sender, TextChangedEventArgs e)
		{
			string interval = entrScanInterval.Text;

			// Typing back the last saved value clears the notice and changes nothing.
			if (interval.Equals(old_settingsScanInterval, StringComparison.InvariantCulture))
			{
				lbScanInfo.Text = "";
				return;
			}

			DbBackedSettings userSettingsValue = AppServices.AppServices.Preferences;

			// An empty field clears the interval; text that is not a plain non-negative integer is
			// left unsaved but still recorded as the last value.
			if (string.IsNullOrWhiteSpace(interval))
				userSettingsValue.Rank = null;
			else
			{
				if (Int32.TryParse(interval, NumberStyles.None, CultureInfo.InvariantCulture, out var val))
				{
					userSettingsValue.Rank = val;
				}
			}

			old_settingsScanInterval = interval;

			lbScanInfo.Text = "変更しました";

			isChangedSettingUserValues = true;

		}

		/// <summary>
		/// Leaving the field applies the settings at once, so ReleaseHandlers later has nothing
		/// left to flush.
		/// </summary>
		void ScanInterval_Unfocused(object sender, EventArgs e)
		{
			AppServices.AppServices.SyncManager.refreshResultSettings();
			isChangedSettingUserValues = false;
		}

		void Setting_Toggled(object sender, EventArgs e)
		{
			bool boNotifVisitNew = notificationSwitchOne.Switched;
			bool boNotifErrorNew = notificationSwitchTwo.Switched;

			if (boNotifVisitNew == old_boNotifVisit && boNotifErrorNew == old_boNotifError)
			{
				lbNotifInfo.Text = "";
				return;
			}

			if (boNotifVisitNew != old_boNotifVisit)
			{
				AppServices.AppServices.Preferences.IsLocked = boNotifVisitNew;
				old_boNotifVisit = notificationSwitchOne.Switched;

				lbNotifInfo.Text = "通知";
			}

			if (boNotifErrorNew != old_boNotifError)
			{
				AppServices.AppServices.Preferences.IsVisible = boNotifErrorNew;
				old_boNotifError = notificationSwitchTwo.Switched;

				lbNotifInfo.Text = "エラー通知";
			}
		}

		void Setting_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (pckSetthingsTheme.SelectedItem == null)
			{
				lbDeviceThemeInfo.Text = "";
				return;
			}

			string newDeviceThemeName = (string)pckSetthingsTheme.SelectedItem;

			// Reselecting the current theme does nothing; a new theme rebuilds the whole page so
			// every element picks up the new colours.
			if (old_deviceTheme.Equals(newDeviceThemeName, StringComparison.InvariantCulture))
			{
				lbDeviceThemeInfo.Text = "";
				return;
			}

			LocalSettingsStore.setColor(newDeviceThemeName);

			old_deviceTheme = newDeviceThemeName;

			// Built-in names are loaded from resources, other names from the themes folder.
			bool boIsInResPath = ThemeLoader.builtInThemeNames.Contains(newDeviceThemeName, StringComparer.Ordinal);
			ThemeLoader alModel = new ThemeLoader(newDeviceThemeName, boIsInResPath);

			ThemeManager.Instance.SetSettings(alModel);

			SettingsPage newSettingsPage = new SettingsPage();
			SyncStatePage.Current.ShowView(newSettingsPage, true);
		}

		void ThemeShowRemoveBtn_Clicked(object sender, EventArgs e)
		{
			lbDeviceThemeInfo.Text = "";
			pckSelectRemoveTheme.Items.Clear();

			GetThemeFolders(
				out _,
				out var dirs);

			foreach (var dir in dirs)
			{
				// Themes still in use by the registry are not offered for removal.
				if (!ThemeManager.Instance.HasFileName(dir))
				{
					pckSelectRemoveTheme.Items.Add(dir);
				}
			}
			// With nothing to remove the button stays visible but ignores input.
			if (pckSelectRemoveTheme.Items.Count > 0)
			{
				pckSelectRemoveTheme.SelectedItem = pckSelectRemoveTheme.Items.FirstOrDefault();
				btnThemeRemove.InputTransparent = false;
			}
			else
			{
				btnThemeRemove.InputTransparent = true;
			}

			ThemeManager.Instance.ApplyToElement(btnThemeRemove);
			slRemoveTheme.IsVisible = true;
		}

		void ThemeRemoveBtn_Clicked(object sender, EventArgs e)
		{
			lbDeviceThemeInfo.Text = "";
			if (pckSelectRemoveTheme.SelectedItem == null)
				return;

			string selectedDir = pckSelectRemoveTheme.SelectedItem.ToString();

			string extractDir = Path.Combine(PlatformSupport.LocalAppDataFolder, PlatformSupport.THEMES_DIR_NAME);
			string targetDir = Path.Combine(extractDir, selectedDir);

			if (Directory.Exists(targetDir))
			{
				// The theme folder is deleted recursively with all its images and icon.
				Directory.Delete(targetDir, true);
			}
			slRemoveTheme.IsVisible = false;
			RefreshThemeList();
		}

		void DeviceProfileOpen_Clicked(object sender, EventArgs e)
		{
			DeviceInfoPage desiredDeviceInfoPage = new DeviceInfoPage(false);
			SyncStatePage.Current.AddView(desiredDeviceInfoPage);
		}

		string LocalizeKey(string info)
		{
			switch (info)
			{
				case DeviceProfileInfo.backupOpNextVersion	: return Str.DEVICE_PROFILE_INFO2;
				case DeviceProfileInfo.backupOp				: return Str.DEVICE_PROFILE_INFO2;
				case DeviceProfileInfo.neoAppMostNewVersion	: return Str.DEVICE_PROFILE_INFO2;
				case DeviceProfileInfo.appMostNewVersion	: return Str.DEVICE_PROFILE_INFO2;
				case DeviceProfileInfo.safeServerDownload	: return Str.DEVICE_PROFILE_INFO2;
				case DeviceProfileInfo.serverUrlDBG			: return Str.DEVICE_PROFILE_INFO2;
				default										: return Str.DEVICE_PROFILE_INFO_ERROR;
			}
		}

		/// <summary>
		/// orders lists every installed non-built-in theme; dirs leaves out the theme currently
		/// selected, since that one cannot be removed.
		/// </summary>
		void GetThemeFolders(out List<string> orders, out List<string> dirs)
		{
			orders = new List<string>();
			dirs = new List<string>();

			string extractDir = Path.Combine(PlatformSupport.LocalAppDataFolder, PlatformSupport.THEMES_DIR_NAME);
			// With no themes folder both lists stay empty.
			if (!Directory.Exists(extractDir))
			{
				return;
			}

			var dirInfo = new DirectoryInfo(extractDir);
			DirectoryInfo[] dirInfos = dirInfo.GetDirectories();

			(_, string result, _) = LocalSettingsStore.LoadSettings();

			foreach (var diinfo in dirInfos)
			{
				string name = diinfo.Name;
				if (!ThemeLoader.builtInThemeNames.Contains(name, StringComparer.Ordinal))
				{
					orders.Add(name);
					if (!result.Equals(name, StringComparison.Ordinal))
						dirs.Add(name);
				}
			}
		}

		void RefreshThemeList()
		{
			(_, string result, _) = LocalSettingsStore.LoadSettings();

			string tmp = result;
			pckSetthingsTheme.Items.Clear();

			foreach (string platformDefaultThemeName in ThemeLoader.builtInThemeNames)
			{
				pckSetthingsTheme.Items.Add(platformDefaultThemeName);
			}

			GetThemeFolders(
				out var orders,
				out var dirs);

			foreach (string order in orders)
			{
				pckSetthingsTheme.Items.Add(order);
			}

			// The stored theme is selected again after the picker is refilled.
			pckSetthingsTheme.SelectedItem = tmp;

			// On phones adding and removing themes is hidden regardless of installed themes.
			if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
			{
				btnShowThemeAdd.IsVisible = false;
				btnShowThemeRemove.IsVisible = false;
				return;
			}

			btnShowThemeRemove.IsVisible = dirs.Count > 0;
		}

		private void _importThemeByZip(string zipPathArg)
		{
			try
			{
				string deviceThemeDir = Path.Combine(PlatformSupport.LocalAppDataFolder, PlatformSupport.THEMES_DIR_NAME);
				string zipPath = Path.GetFullPath(zipPathArg);

				using (ZipArchive zip = ZipFile.OpenRead(zipPath))
				{
					var entries = zip.Entries.Select(e => e.FullName).ToArray();

					ClassifyZipEntries(
						entries,
						out var themeNames,
						out var favIconSrcName,
						out var imgFiles,
						out var errorEntries);

					// Exactly one top-level theme folder is required; zero or several aborts
					// before anything is written to disk.
					if (themeNames.Count == 0)
					{
						lbDeviceThemeInfo.Text = Assets.loc("No Theme Data Found");
						return;
					}
					if (themeNames.Count > 1)
					{
						lbDeviceThemeInfo.Text = Assets.loc("Two or more themeNames found ") + string.Join("\r", themeNames);
						return;
					}

					string themeName = themeNames.First();

					// A zip may not carry the name of a built-in theme, since those names are
					// looked up from resources rather than from the themes folder.
					if (ThemeLoader.builtInThemeNames.Contains(themeName, StringComparer.Ordinal))
					{
						lbDeviceThemeInfo.Text = Assets.loc("DefaultThemeNamesTxt") + themeName + Assets.loc("DefaultThemeNamesTxtOverlapped");
						return;
					}

					// The icon alternatives with other extensions are tolerated as errors but
					// never extracted; only "theme.png" was picked as the icon by
					// ClassifyZipEntries.
					const string PREFIX = "/theme.";
					errorEntries.Remove(themeName + PREFIX + "png");
					errorEntries.Remove(themeName + PREFIX + "jpg");
					errorEntries.Remove(themeName + PREFIX + "jpeg");
					errorEntries.Remove(themeName + PREFIX + "bmp");

					// Any leftover entry rejects the whole archive, so a theme is installed either
					// completely or not at all from this check onward.
					if (errorEntries.Count != 0)
					{
						lbDeviceThemeInfo.Text = Assets.loc("Cannot Import Entries") + string.Join(", ", errorEntries);
						return;
					}


					if (favIconSrcName == null)
					{
						lbDeviceThemeInfo.Text = Assets.loc("FileContentDescriptionNotFound");
						return;
					}

					// An existing folder with the same name is never overwritten; the user must
					// remove that theme first.
					string themeDir = Path.Combine(deviceThemeDir, themeName);

					// 上書きimportはやめます
					if (Directory.Exists(themeDir))
					{
						lbDeviceThemeInfo.Text =
							Assets.loc("Designated Theme1")
							+ themeName
							+ Assets.loc("Designated Theme2");
						return;
					}

					// The theme folder is created only after every check has passed, so a rejected
					// zip leaves no empty folder behind.
					Directory.CreateDirectory(themeDir);
					foreach (ZipArchiveEntry ent in zip.Entries)
					{
						string entFn = ent.FullName;
						// The icon is always stored under the fixed file name, whatever case or
						// extension spelling it had in the zip.
						if (entFn.Equals(favIconSrcName, StringComparison.OrdinalIgnoreCase))
						{
							string destFn = Path.GetFullPath(Path.Combine(themeDir, FileSystemUtils.SWITCHING_FAVICON_NAME));
							ent.ExtractToFile(destFn);
						}
						else if (imgFiles.Contains(entFn, StringComparer.Ordinal))
						{
							if (!Directory.Exists(Path.Combine(themeDir, FileSystemUtils.IMAGES_DIR_NAME)))
							{
								Directory.CreateDirectory(Path.Combine(themeDir, FileSystemUtils.IMAGES_DIR_NAME));
							}

							string destFn = Path.GetFullPath(Path.Combine(deviceThemeDir, entFn));
							ent.ExtractToFile(destFn);
						}
					}

					LocalSettingsStore.setColor(themeName);
				}
			}
			catch (Exception ex)
			{
				Logger.error(Logger.GetLogPrefix(), "不明なエラー", ex);
				lbDeviceThemeInfo.Text =
					Assets.loc("UnknownErrorFileThemeExtractError");
				return;
			}
		}
		void ClassifyZipEntries(
			string[] orders,
			out List<string> themeNames,
			out string newFavIconSrcName,
			out List<string> newlyImgFiles,
			out List<string> errorEntries)
		{
			themeNames = new List<string>();
			newFavIconSrcName = null;
			newlyImgFiles = new List<string>();
			errorEntries = new List<string>();

			char[] charReg = { '/', '\\' };

			foreach (string entry in orders)
			{
				// Entries that are empty, rooted or contain ".." are rejected before splitting, so
				// no later step can build a path outside the themes folder from them; for example
				// "../x.png" and "/a/b" both go to errorEntries.
				if (entry.Length == 0 || entry[0] == '/' || entry[0] == '\\' || entry.Contains(".."))
				{
					errorEntries.Add(entry);
					continue;
				}

				// RemoveEmptyEntries folds doubled separators, so "dark//images/a.png" splits into
				// three parts, the same as "dark/images/a.png".
				string[] splited = entry.Split(charReg, StringSplitOptions.RemoveEmptyEntries);
				// Any entry with at least two parts names its first segment as a theme; a zip
				// holding "a/theme.png" and "b/theme.png" yields two names and is refused by the
				// caller.
				if (splited.Length >= 2)
				{
					if (!themeNames.Contains(splited[0], StringComparer.Ordinal))
					{
						themeNames.Add(splited[0]);
					}
				}

				// Only a file directly under the theme folder can be the icon; the name is
				// compared lower-cased, so "Dark/THEME.PNG" also counts, and a later match
				// replaces an earlier one.
				if (splited.Length == 2)
				{
					if (splited[1].ToLowerInvariant().Equals("theme.png", StringComparison.Ordinal))
					{
						newFavIconSrcName = entry;
						continue;
					}
				}
				// Anything at depth three or more under an "images" second segment is an image;
				// every other entry, including bare folder entries such as "dark/", ends up in
				// errorEntries.
				if (splited.Length >= 3)
				{
					if (splited[1].ToLowerInvariant().Equals("images", StringComparison.Ordinal))
					{
						newlyImgFiles.Add(entry);
						continue;
					}

				}

				errorEntries.Add(entry);
			}
		}

		void ClearInfoLabels()
		{
			lbScanInfo.Text = "";
			lbDevProfileInfo.Text = "";
			lbDeviceThemeInfo.Text = "";
		}

		void LoadContactInfo()
		{
			try
			{
				string wkVal = AppServices.AppServices.Preferences.Title;
				string responseJson = WebHelpers.PostWithRetry("contact", wkVal).readAsString();
				AccountProfile wkApiKey = WebHelpers.DeserializeJson<AccountProfile>(responseJson);

				VfsStorage accountStore = AppServices.AppServices.FileIndex;
				SchemaMigrator persist = accountStore.GetTransactionRunner();

				persist.RunInTransaction(new ContactLoadScope { page = this, accountStore = accountStore, contactInfo = wkApiKey }.PersistLoginMethods);

				DbBackedSettings wkUserSet = AppServices.AppServices.Preferences;
				wkUserSet.ContactEmail = wkApiKey.ContactEmail;
				wkUserSet.Summary = wkApiKey.PendingEmail;

				string etrAdmMailAdrVal = wkApiKey.ContactEmail;
				string etrPendingMailAdrVal = wkApiKey.PendingEmail;
				// Fields are updated on the main thread because this method may run off the UI
				// thread.
				Device.BeginInvokeOnMainThread(() => UpdateContactView(etrAdmMailAdrVal, etrPendingMailAdrVal));
			}
			catch (Exception e)
			{
				if (e is WebException we)
				{
					using (WebResponse resp = we.Response)
					{
					}
				}
			}
		}

		void UpdateContactView(string etrAdmMailAdrVal, string etrPendingMailAdrVal)
		{
			// The pending-address rows show only when the server returned a pending address.
			if (!string.IsNullOrEmpty(etrPendingMailAdrVal))
			{
				slPendingLeft.IsVisible = true;
				slPendingRight.IsVisible = true;
				lbPendingEmail.Text = etrPendingMailAdrVal;
			}
			else
			{
				slPendingLeft.IsVisible = false;
				slPendingRight.IsVisible = false;
				lbPendingEmail.Text = "";
			}

			// Without a contact address the label turns red and prompts for one.
			if (string.IsNullOrEmpty(etrAdmMailAdrVal))
			{
				lbContactEmail.Text = Assets.loc("Enter and apply your email address");
				lbContactEmail.TextColor = Color.Red;
				btnContactEdit.Text = Assets.edit();
			}
			else
			{
				lbContactEmail.Text = etrAdmMailAdrVal;
				lbContactEmail.TextColor = Color.Black;
				btnContactEdit.Text = Str.apply + Str.edit;
			}
			lbContactEmail.IsVisible = true;
			etrContactEmail.IsVisible = false;
		}
	}
}
