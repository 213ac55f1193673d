/*
 * Edits one sync repository entry in a Xamarin.Forms grid: its display name, enabled switch,
 * conserve-mobile-data switch and folder path. The constructor either loads the stored values into
 * the controls and keeps them as an "old" snapshot, or fills in unique defaults, and then lists
 * related device entries from the file index. Editing the name can regenerate a unique folder
 * path. The Create/Save button checks the name and folder, then inserts a new entry or rewrites
 * the existing one. CanDiscardChanges compares the controls against the snapshot, and
 * _commitAndClose refreshes that snapshot before navigating back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using syrinex.vfs;

using syrinex.orm.dbinterface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using syrinex.platform;
using EfficientControls;

namespace syrinex.ui
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public sealed partial class RepoSettings : Grid, IInitializable
	{
		/// <summary>
		/// When true, the form was loaded from the stored entry for _iRepo and saving rewrites that
		/// entry; when false, defaults were shown and saving inserts a new entry.
		/// </summary>
		bool _bNewRepo;
		/// <summary>
		/// Repo id; _createNewRepo replaces it with the id returned by InsertEntry.
		/// </summary>
		long _iRepo;

		ChunkBuffer _oDB;

		/// <summary>
		/// When true, every display-name edit regenerates the folder path; it starts false for a
		/// loaded entry and becomes false once the user picks a folder.
		/// </summary>
		bool _iSetFolderPath;

		/// <summary>
		/// Snapshot of the last saved values, compared against the controls by CanDiscardChanges;
		/// still null on the default-values path until _commitAndClose runs.
		/// </summary>
		string _sOldDisplayName;
		bool _bOldEnabled;
		bool _bOldConserveMobileData;
		string _sOldFolder;
		
		public RepoSettings (bool bNewRepo, long iRepo)
		{
			InitializeComponent ();

			_bNewRepo = bNewRepo;
			_iRepo = iRepo;
			_oDB = AppServices.AppServices.FolderLocator;

			if (bNewRepo)
			{
				_resetOldVariables (iRepo);

				_iSetFolderPath = false;

				// Photo-library kinds have no user folder, so the advanced section is hidden and
				// the enabled switch is routed through a permission handler.
				VfsKind vkCreate = _oDB.GetVfsKind (iRepo);
				if ((vkCreate == VfsKind.ANDROID_PHOTO) || (vkCreate == VfsKind.IOS_PHOTO))
				{
					slAdvanced.IsVisible = false;
					PermissionSwitchHandler oHandler = new PermissionSwitchHandler (iRepo, kgEnabled);
					kgEnabled.SwitchingEvent += oHandler.OnSwitching;
				}
			}
			else
			{
				_setToDefaultValues ();

				_iSetFolderPath = true;
			}

			PlatformKind pk = PlatformSupport.CurrentPlatformKind;
			// Mobile platforms cannot pick a custom folder, so the change-folder button and its
			// legend are hidden.
			if ((pk == PlatformKind.ANDROID) || (pk == PlatformKind.IOS))
			{
				lbLegendAdvanced.IsVisible = false;
				btnChangeFolder.IsVisible = false;
			}
			if (pk == PlatformKind.IOS)
			{
				double dblSize = Device.GetNamedSize (NamedSize.Small, lbFolderPath);
				lbFolderPath.FontSize = dblSize;
				lbFolderPath.Opacity = 0.75;
			}

			if (!PlatformSupport.SupportsConserveMobileData)
			{
				ltConserveData.IsVisible = false;
			}

			// Runs on both paths and uses the id passed in, so a new form lists whatever entries
			// belong to that id.
			_fillRepoInfo ();
		}

		void _resetOldVariables (long iRepo)
		{
			_sOldDisplayName = _oDB.GetDisplayName (iRepo);
			entDisplayName.Text = _sOldDisplayName;

			_bOldEnabled = _oDB.IsEnabled (iRepo);
			kgEnabled.Switched = _bOldEnabled;

			_bOldConserveMobileData = _oDB.GetConserveMobileData (iRepo);
			kgConserveMobileData.Switched = _bOldConserveMobileData;

			string sRepoPath = _oDB.GetRepoPath (iRepo);
			// An empty stored path falls back to a unique folder derived from the display name.
			if (sRepoPath.Length == 0)
			{
				sRepoPath = _uniqueFolderPath (_sOldDisplayName);
			}

			// Relative stored paths are shown joined to the parent folder, so the label always
			// holds a full path, which _toRepoPath later reverses.
			if (PlatformSupport.UsesRelativeRepoPaths)
			{
				_sOldFolder = Path.Combine (PlatformSupport.RepoParentFolder, sRepoPath);
			} else {
				_sOldFolder = sRepoPath;
			}
			lbFolderPath.Text = _sOldFolder;

			btnCreate.IsVisible = false;
			btnSave.IsVisible = true;
		}

		void _setToDefaultValues ()
		{
			string sDefaultName = AppServices.AppServices.Preferences.NewRepoName;
			string sDisplayName = _uniqueDisplayName (sDefaultName + "1");
			entDisplayName.Text = sDisplayName;
			kgEnabled.Switched = true;
			kgConserveMobileData.Switched = false;

			string sRepoPath = _uniqueFolderPath (sDisplayName);
			if (PlatformSupport.UsesRelativeRepoPaths)
			{
				lbFolderPath.Text = Path.Combine (PlatformSupport.RepoParentFolder, sRepoPath);
			} else {
				lbFolderPath.Text = sRepoPath;
			}
			
			btnCreate.IsVisible = true;
			btnSave.IsVisible = false;
		}

		public void Noop ()
		{
		}

		public bool CanDiscardChanges ()
		{
			// Any visible error lets the page close without prompting.
			if (lbError.Text.Length > 0)
			{
				return true;
			}

			// On the default-values path the old fields are null, and Equals(null) returns false,
			// so the form counts as changed there.
			bool bNoChanges = true;
			if (!entDisplayName.Text.Equals (_sOldDisplayName, StringComparison.Ordinal))
			{
				bNoChanges = false;
			}
			if (kgEnabled.Switched != _bOldEnabled)
			{
				bNoChanges = false;
			}
			if (kgConserveMobileData.Switched != _bOldConserveMobileData)
			{
				bNoChanges = false;
			}
			if (!lbFolderPath.Text.Equals (_sOldFolder, StringComparison.Ordinal))
			{
				bNoChanges = false;
			}

			if (bNoChanges)
			{
				return true;
			}

			// The first refusal only reveals the warning; later ones shake it horizontally with
			// decreasing offsets (16, 8, 4) over 240 ms in total, then reset it to rest.
			if (flWarningSaveChanges.IsVisible)
			{
				Device.BeginInvokeOnMainThread (async () =>
				{
					await flWarningSaveChanges.TranslateTo (16, 0, 60);
					await flWarningSaveChanges.TranslateTo	(-16, 0, 60);
					await flWarningSaveChanges.TranslateTo	(8, 0, 40);
					await flWarningSaveChanges.TranslateTo	(-8, 0, 40);
					await flWarningSaveChanges.TranslateTo	(4, 0, 20);
					await flWarningSaveChanges.TranslateTo	(-4, 0, 20);
					flWarningSaveChanges.TranslationX = 0;
				});

			} else {
				flWarningSaveChanges.IsVisible = true;
			}
			return false;
		}

		/// <summary>
		/// Delegates to CanDiscardChanges, so this query can also show or shake the warning.
		/// </summary>
		bool IInitializable.IsInitialized ()
		{
			return CanDiscardChanges ();
		}

		void IInitializable.Initialize ()
		{
			Noop ();
		}

		string _uniqueDisplayName (string sDisplayName)
		{
			// ensure there are no duplicate display names
			string[] asDisplayNames = (from iRepo in _oDB.GetRepoIds ()
									   select _oDB.GetDisplayName (iRepo)).ToArray ();

			string sDisplayNameUnique = sDisplayName;
			// Suffixes start at 2: if "Repo1" exists, the result is "Repo1 2", then "Repo1 3", and
			// so on.
			int i2 = 2;
			while (asDisplayNames.Contains (sDisplayNameUnique))
			{
				sDisplayNameUnique = sDisplayName + " " + i2.ToString ();
				i2++;
			}

			return sDisplayNameUnique;
		}

		string _uniqueFolderPath (string sDisplayName)
		{
			string[] asExistingRepoPaths = (from iRepo in _oDB.GetRepoIds ()
											select _oDB.GetRepoPath (iRepo)).ToArray ();

			string sRepoPath;
			if (PlatformSupport.UsesRelativeRepoPaths)
			{
				sRepoPath = "";
			} else {
				// Absolute mode includes the parent folder and a separator in the candidate, so
				// the name part for the on-disk check starts after this prefix.
				sRepoPath = PlatformSupport.RepoParentFolder + Path.DirectorySeparatorChar;
			}

			// GetDirectories throws if the parent folder does not exist.
			DirectoryInfo di = new DirectoryInfo (PlatformSupport.RepoParentFolder);
			string[] asSubFolders = (from subdir in di.GetDirectories () select subdir.Name).ToArray ();
			string sNewFolderPath = sRepoPath + sDisplayName;
			int i2 = 2;
			// A candidate is rejected if it matches a stored repo path exactly or an existing
			// subfolder name on disk; for example, if "Photos" exists, the result becomes "Photos
			// (2)".
			while (asExistingRepoPaths.Contains (sNewFolderPath) || asSubFolders.Contains (sNewFolderPath.Substring (sRepoPath.Length)))
			{
				sNewFolderPath = sRepoPath + sDisplayName + " (" + i2.ToString () + ")";
				i2++;
			}

			return sNewFolderPath;
		}

		void _createNewFolder ()
		{
			VfsKind k = _oDB.GetVfsKind (_iRepo);
			// Nothing is created for photo-library kinds, disabled repos or folders that already
			// exist.
			if ((k == VfsKind.ANDROID_PHOTO) || (k == VfsKind.IOS_PHOTO))
			{
				return;
			}

			if (!kgEnabled.Switched)
			{
				return;
			}

			string sFolderPath = lbFolderPath.Text;
			if (PlatformSupport.DirectoryExists (sFolderPath))
			{
				return;
			}

			// Any exception from creating the directory is ignored, so saving continues without
			// the folder.
			try
			{
				Directory.CreateDirectory (sFolderPath);
			} catch
			{
			}
		}

		void DisplayName_TextChanged (object sender, TextChangedEventArgs e)
		{
			lbError.Text = "";
			
			// Clearing the error comes first, so typing always removes a blank-name message even
			// when the path is fixed.
			if (!_iSetFolderPath) return;

			string sDisplayName = entDisplayName.Text;
			// Typing the original name back restores the original folder instead of a newly
			// generated one.
			if (sDisplayName.Equals (_sOldDisplayName, StringComparison.Ordinal))
			{
				lbFolderPath.Text = _sOldFolder;
				return;
			}

			string sRepoPath = _uniqueFolderPath (sDisplayName);
			if (PlatformSupport.UsesRelativeRepoPaths)
			{
				lbFolderPath.Text = Path.Combine (PlatformSupport.RepoParentFolder, sRepoPath);
			} else {
				lbFolderPath.Text = sRepoPath;
			}
		}

		void CreateSaveButton_Clicked (object sender, EventArgs e)
		{
			if (entDisplayName.Text.Length == 0)
			{
				lbError.Text = style.resources.blank_name_error;
				entDisplayName.Focus ();
				return;
			}
			
			// True means the form was loaded from an existing entry, which is then rewritten;
			// false inserts a new entry.
			if (_bNewRepo)
			{
				_overwriteRepo ();
			} else {
				_createNewRepo ();
			}
		}

		string _toRepoPath (string sFolderPath)
		{
			if (PlatformSupport.UsesRelativeRepoPaths)
			{
				string sRelative = sFolderPath;
				string sParent = PlatformSupport.RepoParentFolder;
				// Relative mode requires the path to sit under the parent folder; for example,
				// parent "/r" and "/r/Photos/" give "Photos".
				if (!sRelative.StartsWith (sParent, StringComparison.Ordinal))
				{
					throw new Exception ("Folder '" + sRelative + "' doesn't start with '" + sParent + "'");
				}
				sRelative = sRelative.Substring (sParent.Length);
				sRelative = sRelative.Trim (Path.DirectorySeparatorChar);
				return sRelative;
			} else {
				// Absolute mode only trims trailing separators, so "/x/Photos/" becomes
				// "/x/Photos".
				return sFolderPath.TrimEnd (Path.DirectorySeparatorChar);
			}
		}

		void _createNewRepo ()
		{
			VfsStorage bru4w = AppServices.AppServices.FileIndex;
			SyncWorker sa = AppServices.AppServices.SyncManager;

			string sRepoPath = _toRepoPath (lbFolderPath.Text);
			// For a new entry, any stored path equal to this one counts as a conflict.
			if (!_isFolderAvailable (sRepoPath, false))
			{
				lbError.Text = style.resources.new_folder_folder_conflict_error;
				return;
			}

			string sUserRoot = WebHelpers.GenerateId (AppServices.AppServices.Preferences.RootIdLength);
			long iTimestamp = UnixTime.Now ();
			bool bEnabled = kgEnabled.Switched;
			bool bConserveMobileData = kgConserveMobileData.Switched;

			VfsKind eVfs = VfsKind.DEFAULT;
			if (PlatformSupport.CurrentPlatformKind == PlatformKind.UWP)
			{
				eVfs = VfsKind.UWP_FILE;
			}
			// The locator is refreshed after the insert and folder creation, and the sync worker
			// is stopped before the page closes.
			_iRepo = bru4w.InsertEntry (sUserRoot, sRepoPath, entDisplayName.Text, iTimestamp, eVfs, bEnabled, bConserveMobileData);
			_createNewFolder ();
			_oDB.Refresh ();
			sa.Stop ();

			_commitAndClose ();
		}

		void _overwriteRepo ()
		{
			VfsStorage bru4w = AppServices.AppServices.FileIndex;
			SchemaMigrator oDB = bru4w.GetTransactionRunner ();
			SyncWorker sa = AppServices.AppServices.SyncManager;
			long iTimestamp = UnixTime.Now ();
			bool bEnabled = kgEnabled.Switched;
			bool bConserveMobileData = kgConserveMobileData.Switched;
			string sDisplayName = entDisplayName.Text;
			string sRepoPath = _toRepoPath (lbFolderPath.Text);

			syrinex.vfs.VfsKind e1 = _oDB.GetVfsKind (this._iRepo);
			// The folder check runs only for the file-system kinds; photo-library entries skip it.
			if (e1 == VfsKind.DEFAULT || e1 == VfsKind.UWP_FILE)
			{
				if (!this._isFolderAvailable (sRepoPath, true))
				{
					this.lbError.Text = style.resources.new_folder_folder_conflict_error;
					return;
				}
			}

			// All four writes share one transaction, so name, enabled flag, path revision and data
			// flag are stored together.
			oDB.RunInTransaction ((DBConn conn, DBTxn txn) =>
			{
				oDB.Histories.UpdatePassword (conn, txn, _iRepo, sDisplayName);
				oDB.Histories.InsertSetting (conn, txn, _iRepo, bEnabled);
				oDB.Histories.InsertRevision (conn, txn, _iRepo, sRepoPath, iTimestamp);
				oDB.Histories.InsertFlag (conn, txn, _iRepo, bConserveMobileData);
			});

			_createNewFolder ();
			_oDB.Refresh ();

			// The sync worker is stopped only when the entry changes from disabled to enabled.
			if (!_bOldEnabled & bEnabled)
			{
				sa.Stop ();
			}

			_commitAndClose ();
		}

		bool _isFolderAvailable (string sFolderPath, bool bSaveExisting)
		{
			string[] asExisting = (from iRepo1 in _oDB.GetRepoIds ()
							       select _oDB.GetRepoPath (iRepo1)).ToArray ();

			// Holds this entry's current stored path, or null when the id is 0; it lets an entry
			// keep its own path when saved.
			string sCompareExisting = _iRepo == 0 ? null : _oDB.GetRepoPath (_iRepo);
			// All comparisons here ignore case; an exact match passes only when saving this entry
			// and the match is its own path.
			if (asExisting.Contains (sFolderPath, StringComparer.InvariantCultureIgnoreCase))
			{
				if (!bSaveExisting)
				{
					return false;
				}

				if (!sFolderPath.Equals (sCompareExisting, StringComparison.InvariantCultureIgnoreCase))
				{
					// sFolderPath is a different repo!
					return false;
				}
			}

			// check for conflicts, accept only if the new folder isn't bumping against other repos.
			bool bSuccess = true;
			// Rejects nesting in either direction; for example, with an existing "/m/Music", a new
			// "/m/Music/Live" fails. When saving, a new path under this entry's own current path
			// skips the check for every matching entry, not only its own.
			foreach (string sExistingViaVfs in asExisting)
			{
				string sSubFolder = sExistingViaVfs + Path.DirectorySeparatorChar;
				if (sFolderPath.StartsWith (sSubFolder, StringComparison.InvariantCultureIgnoreCase))
				{
					// new folder is inside an existing folder
					if (bSaveExisting && sFolderPath.StartsWith (sCompareExisting + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}
					bSuccess = false;
					break;
				}

				if (sExistingViaVfs.StartsWith (sFolderPath + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
				{
					// existing folder is inside the new folder
					if (bSaveExisting && sFolderPath.StartsWith (sCompareExisting + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}
					bSuccess = false;
					break;
				}
			}

			return bSuccess;
		}
		
		async void ChangeFolderButton_Clicked (object sender, EventArgs e)
		{
			// The picker returns a pair; if either item is null, the choice was cancelled and
			// nothing changes.
			var h1 = await PlatformSupport.AddRepositoryAsync (lbFolderPath.Text);
			if (h1.Item2 == null || h1.Item1 == null) return;

			lbFolderPath.Text = h1.Item2;
			// A picked folder stops later name edits from overwriting it.
			_iSetFolderPath = false;
		}

		void _fillRepoInfo ()
		{
			SchemaMigrator oDB = AppServices.AppServices.FileIndex.GetTransactionRunner ();

			var roInfo = new List<IndexedVfsEntry> ();
			var soInfo = new List<NamedRecord> ();
			var siInfo = new List<PageSettings> ();
			// The three lists are read in one transaction and joined in memory below.
			oDB.RunInTransaction ((DBConn conn, DBTxn txn) =>
			{
				roInfo = oDB.Drafts.ListByParent (conn, txn, _iRepo);
				soInfo = oDB.Users.LoadAll (conn, txn);
				siInfo = oDB.Labels.GetAll (conn, txn);
			});

			slRepoDevices.Children.Clear ();
			// With no entries for this repo, the whole device section is hidden.
			if (roInfo.Count == 0)
			{
				lbRepoDeviceTitle.IsVisible = false;
				slRepoDevices.IsVisible = false;
				return;
			}

			foreach (IndexedVfsEntry r in roInfo)
			{
				// Each entry is joined to a record whose Version equals its Index, then to a
				// setting whose Title equals that record's Name; if either lookup fails, the title
				// stays empty.
				NamedRecord s = (from so in soInfo where so.Version == r.Index select so).FirstOrDefault ();
				string sUserAccount = "";
				if (s != null)
				{
					PageSettings t = (from si in siInfo where si.Title.Equals (s.Name) select si).FirstOrDefault ();
					if (t != null)
					{
						sUserAccount = t.Path;
					}
				}

				Label l1 = new Label (); l1.ClassId = "title"; l1.Text = sUserAccount;
				l1.FontAttributes = FontAttributes.Bold;
				l1.FontSize = syrinex.ui.style.FontSizes.ScaledSize16;
				l1.Margin = new Thickness (0, 5, 0, 5);
				ThemeManager.Instance.ApplyToElement (l1);
				slRepoDevices.Children.Add (l1);

				StackLayout sl1 = new StackLayout ();
				sl1.Orientation = StackOrientation.Horizontal;
				Label l2 = new Label (); l2.ClassId = "subtitle"; l2.Text = style.resources.please_provide_username;
				l2.FontAttributes = FontAttributes.Bold;
				l2.FontSize = syrinex.ui.style.FontSizes.ScaledSize14;
				ThemeManager.Instance.ApplyToElement (l2);
				sl1.Children.Add (l2);
				Label l3 = new Label (); l3.ClassId = "info"; l3.Text = r.Hash;
				l3.FontSize = syrinex.ui.style.FontSizes.ScaledSize14;
				ThemeManager.Instance.ApplyToElement (l3);
				sl1.Children.Add (l3);
				slRepoDevices.Children.Add (sl1);

				Label l4 = new Label (); l4.ClassId = "folder"; l4.Text = r.Path;
				l4.FontSize = syrinex.ui.style.FontSizes.ScaledSize12;
				ThemeManager.Instance.ApplyToElement (l4);
				slRepoDevices.Children.Add (l4);

				// IsDirectory selects the enabled or disabled text, and IsReadOnly adds
				// "(limited)".
				Label l5 = new Label (); l5.ClassId = "enabled"; l5.Text = r.IsDirectory ? style.resources.enabled : style.resources.disabled;
				l5.FontSize = syrinex.ui.style.FontSizes.ScaledSize12;
				ThemeManager.Instance.ApplyToElement (l5);
				slRepoDevices.Children.Add (l5);

				Label l12 = new Label (); l12.ClassId = "paging"; l12.Text = r.IsReadOnly ? "(limited)" : "";
				l12.FontSize = syrinex.ui.style.FontSizes.ScaledSize12;
				ThemeManager.Instance.ApplyToElement (l12);
				slRepoDevices.Children.Add (l12);
			}
			lbRepoDeviceTitle.IsVisible = true;
			slRepoDevices.IsVisible = true;
		}

		private void DiscardButton_Clicked (object sender, EventArgs e)
		{
			// Discarding keeps the edited values as the new snapshot without saving them, which
			// lets the page close.
			_commitAndClose ();
		}

		void _commitAndClose ()
		{
			// Updating the snapshot before Back makes any later CanDiscardChanges call find no
			// changes and return true.
			_sOldDisplayName = entDisplayName.Text;
			_bOldEnabled = kgEnabled.Switched;
			_bOldConserveMobileData = kgConserveMobileData.Switched;
			_sOldFolder = lbFolderPath.Text;

			SyncStatePage.Current.Back ();
		}
	}
}
