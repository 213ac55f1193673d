/// <summary>
/// The layout of the data folder: the settings and index databases at the top, and one folder per segment (named
/// from the negative segment id, e.g. "version-3") holding its data file and its numbered range files.
/// </summary>
internal partial class DataPathResolver {
	const string AppDataHomeLatestFileName = "index.sqlite";
	const string AppDataHomeVersionsBasePath = "settings.sqlite";
	const string AppDataHomeVersionPrefix = "version";
	const string AppDataHomeVersionFormatter = "D";
	const string AppDataHomeAppdirBasename = "data.sqlite";
	const string AppDataHomeSyrinexPathBasename = "segment.sqlite";
	const string AppDataHomeIndexBasename = "index.sqlite";
	const string SyrinexPathToDataDirEntryNamePrefix = "entry-";
	const string SyrinexPathToDataDirEntryNameFormatter = "D";
	const string SyrinexDirExtension = ".db";
}
