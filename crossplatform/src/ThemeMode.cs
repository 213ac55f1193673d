/// <summary>
/// The kind of a record's link (LinkedRecord.Target), stored as an int: Dark for a file template, Light for a live
/// table template (RecordSyncer).
/// </summary>
internal enum ThemeMode
{
    Dark,
    Light,
}
