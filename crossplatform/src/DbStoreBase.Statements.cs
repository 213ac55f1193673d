/// <summary>
/// The version table every store database carries, and the queries that seed the id counters from the highest
/// stored id.
/// </summary>
internal partial class DbStoreBase {
	protected const string SchemaVersionQuery = "SELECT version FROM database_version";
	protected const string CreateVersionTableStatement = "CREATE TABLE IF NOT EXISTS database_version (version INTEGER NOT NULL)";
	protected const string InsertVersionStatement = "INSERT INTO database_version (version) VALUES (@version)";
	protected const string InsertVersionParameterName = "version";
	protected const string UpdateVersionStatement = "UPDATE database_version SET version = @version";
	protected const string UpdateVersionParameterName = "version";
	/// <summary>Followed by a table name; the table's ids are in its id column.</summary>
	protected const string NextIdQueryPrefix = "SELECT MAX(id) FROM ";
	/// <summary>The row versions KeyValueStore hands out.</summary>
	protected const string CounterMaxQuery = "SELECT MAX(RowVersion) FROM Mlinks";
	/// <summary>The stamps FileStore hands out.</summary>
	protected const string SequenceMaxQuery = "SELECT MAX(OH_MOB) FROM OUTPUT_HANDLES";
}
