/*
 * Builds paths under one root directory and lists the numbered entries found there. Every
 * per-version path starts with the root plus a prefix and the version formatted the same way, so a
 * segment directory and the files placed in it agree on its name. ListDirectoryIds scans the root
 * for version directories, ListFileIds scans one of them for entry files, and GetLastFileId takes
 * the highest entry id.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

internal partial class DataPathResolver {
		#pragma warning disable IDE0044 // Add readonly modifier

	/// <summary>
	/// Root directory that every returned path is combined onto.
	/// </summary>
	string		fn;

		#pragma warning restore IDE0044 // Add readonly modifier

	internal DataPathResolver(string fn) {
		this.fn = fn;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetIndexPath() {
		return Path.Combine(fn, AppDataHomeLatestFileName);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetSettingsPath() {
		return Path.Combine(fn, AppDataHomeVersionsBasePath);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetSegmentPath(long fileVersion) {
		// Segment directory name; the other per-version methods repeat this same construction, so
		// a naming change must be made in each of them.
		string vn = AppDataHomeVersionPrefix + fileVersion.ToString(AppDataHomeVersionFormatter);
		return Path.Combine(fn, vn);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetSegmentDataPath(long fileVersion) {
		string vn = AppDataHomeVersionPrefix + fileVersion.ToString(AppDataHomeVersionFormatter);
		return Path.Combine(fn, vn, AppDataHomeAppdirBasename);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetSegmentFilePath(long fileVersion) {
		string vn = AppDataHomeVersionPrefix + fileVersion.ToString(AppDataHomeVersionFormatter);
		return Path.Combine(fn, vn, AppDataHomeSyrinexPathBasename);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetSegmentIndexPath(long fileVersion) {
		string vn = AppDataHomeVersionPrefix + fileVersion.ToString(AppDataHomeVersionFormatter);
		return Path.Combine(fn, vn, AppDataHomeIndexBasename);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetRangeFilePath(long fileVersion, long entryVersion) {
		string vn = AppDataHomeVersionPrefix + fileVersion.ToString(AppDataHomeVersionFormatter);
		// The file name inside the segment directory comes from the entry version, with its own
		// prefix, format and extension.
		string vn2 = SyrinexPathToDataDirEntryNamePrefix + entryVersion.ToString(SyrinexPathToDataDirEntryNameFormatter) + SyrinexDirExtension;
		return Path.Combine(fn, vn, vn2);
	}

	/// <summary>
	/// Ids arrive in ascending order, so Last yields the largest; with no matching entry files Last
	/// throws InvalidOperationException.
	/// </summary>
	internal long GetLastFileId(long fileVersion) {
		return ListFileIds(fileVersion)
			.Last();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal long[] ListDirectoryIds() {

		var versions = new DirectoryInfo(fn);
		// Only names that begin with "version-" are matched; the number after that prefix is the
		// segment id without its sign, e.g. "version-3" is segment -3.
		var entries = versions.GetDirectories("version-*", SearchOption.TopDirectoryOnly);
		var vncoll = new List<long>(entries.Length);
		foreach (var dir in entries) {

			var bn = dir.Name;
			if (bn.Length >= 6) {
				bn = bn.Substring(8);

				// NumberStyles.None accepts digits only, so names such as "version-x" or
				// "version-+1" are skipped.
				if (long.TryParse(
						bn, NumberStyles.None, CultureInfo.InvariantCulture, out                         
						long    vn))
					vncoll.Add(-vn);
			}
		}

		long[] vns = vncoll.ToArray();
		Array.Sort(vns);
		// Ids are stored negated, so descending order here is ascending order of the on-disk
		// numbers: "version-3" and "version-10" give -10, -3 after the sort and -3, -10 after the
		// reverse.
		Array.Reverse(vns);  // descending order
		return vns;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal long[] ListFileIds(long fileVersion) {

		string a = AppDataHomeVersionPrefix + fileVersion.ToString(AppDataHomeVersionFormatter);
		var fn_data = new DirectoryInfo(
				Path.Combine(fn, a));
		FileInfo[] entries = fn_data.GetFiles("entry-*", SearchOption.TopDirectoryOnly);
		var vncoll = new List<long>(entries.Length);
		foreach (var fi in entries) {
			var bn = fi.Name;
			// The minimum length of 9 covers the six-character prefix, at least one digit and a
			// three-character extension; for "entry-12.db" the 12 is isolated after the prefix
			// and extension are stripped. Names that fail to parse are skipped.
			if (bn.Length >= 9) {
				bn = bn.Substring(6);
				bn = bn.Substring(0, bn.Length - 3);  // chop off the extension

				if (long.TryParse(
						bn, NumberStyles.None, CultureInfo.InvariantCulture, out                         
						long    vn))
					vncoll.Add(vn);
			}
		}

		var vns = vncoll.ToArray();
		Array.Sort(vns);
		// Ascending order, which GetLastFileId relies on.
		return vns;
	}
}
