/*
 * Reads one long value from the store in each of three methods, each through its own
 * RunInTransaction call whose callback stores the query result in a local that is then returned.
 */
using syrinex.orm;
using syrinex.database.dbinternaldb;
using syrinex.orm.dbinterface;

internal class TransactionRunner
{
  public TransactionRunner(DatabaseStore store)
  {
    _store = store;
  }
  private DatabaseStore _store;

  public long RunFirstQuery()
  {
    var result = 0L;

    // result stays 0 unless the callback assigns it, and it is read only after RunInTransaction
    // returns.
    _store.RunInTransaction((conn, txn) =>
    {
      result = _store.
        Records.GetMaxNodeId(conn, txn);
    });

    return result;
  }

  public long RunSecondQuery()
  {
    var result = 0L;

    _store.RunInTransaction((conn, txn) =>
    {
      result = _store.
        Pages.GetMaxId(conn, txn);
    });

    return result;
  }

  /// <summary>
  /// Unlike the two methods above, this returns a record count from Sequences rather than a maximum
  /// id.
  /// </summary>
  public long RunThirdQuery()
  {
    var result = 0L;

    _store.RunInTransaction((conn, txn) =>
    {
      result = _store.
        Sequences.CountRecords(conn, txn);
    });

    return result;
  }
}
