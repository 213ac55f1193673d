/*
 * Reads and writes filter records through command objects built by the injected DBInterface,
 * always binding each command to the connection and transaction the caller passes in, so several
 * calls can share one transaction. Writes bind named parameters; booleans are stored as 1 or 0 and
 * the SearchScope enum as its integer value. Every reader method maps the same twelve result
 * columns, by position, onto a new QueryFilter. The category list is stored as one joined string
 * and read back by splitting on ','. UpsertRecord tries an update first and inserts only when the
 * update touched no rows.
 */
using System.Linq;

internal class RecordStore
{
    /// <summary>
    /// Static and readonly, so the command text is fetched once for the type and shared by every
    /// RecordStore instance.
    /// </summary>
    private static readonly string _runCommandSql = Module.z<string>(-844389944);
    /// <summary>
    /// Builds every DBCmd this class runs; the constructor sets it once and nothing reassigns it.
    /// </summary>
    private syrinex.orm.dbinterface.DBInterface _dbInterface;
    internal RecordStore(syrinex.orm.dbinterface.DBInterface dbInterface){_dbInterface = dbInterface;}
    /// <summary>
    /// Runs one fixed statement with no parameters inside the caller's transaction and ignores the
    /// affected-row count.
    /// </summary>
    internal void RunCommand(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn)
    {
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(_runCommandSql)) {cmd.SetConnection(conn);cmd.SetTransaction(txn);cmd.ExecuteNonQuery();}
    }
    /// <summary>
    /// NoInlining stops the JIT from inlining this method, and the same attribute sits on every
    /// method below it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void UpsertRecord(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,long id,SearchScope scope,long key,string text,long minSize,long maxSize,long createdAfter,long createdBefore,bool includeDeleted,int pageIndex,System.Collections.Generic.List<int> categoryIds)
    {
        // Stays false unless the update reports at least one affected row, and that decides
        // whether the insert runs.
        bool updated=false;
        using (syrinex.orm.dbinterface.DBCmd updateCmd = _dbInterface.MakeDBCmd(Module.t<string>(1820694958)))
        {
            // The update binds the text, both sizes, createdBefore, includeDeleted (1 or 0), id,
            // scope and, on the next line, key and pageIndex; createdAfter and categoryIds are not
            // bound here, so only a fresh insert writes them.
            updateCmd.SetConnection(conn);updateCmd.SetTransaction(txn);updateCmd.AddStringParam(Module.w<string>(1457116612),text);updateCmd.AddLongParam(Module.z<string>(942107730),minSize);updateCmd.AddLongParam(Module.z<string>(-229682866),maxSize);updateCmd.AddLongParam(Module.u<string>(1170356080),createdBefore);updateCmd.AddLongParam(Module.ac<string>(-679973388),includeDeleted ? 1:0);updateCmd.AddLongParam(Module.r<string>(-1554443064),id);updateCmd.AddLongParam(Module.v<string>(1890792371),(int)scope);
            // ExecuteNonQuery returns the affected-row count; any non-zero value, including more
            // than one row, counts as updated.
            updateCmd.AddLongParam(Module.ae<string>(1101570992),key);updateCmd.AddLongParam(Module.q<string>(457563698),pageIndex);updated=updateCmd.ExecuteNonQuery()!=0;
        }
        // The insert runs only when zero rows matched, so a null categoryIds only throws on this
        // path, when Count is read.
        if(!updated){using (syrinex.orm.dbinterface.DBCmd insertCmd = _dbInterface.MakeDBCmd(Module.ab<string>(-1222212674))){
            // id and scope use the same parameter names that DeleteRecord binds for its id and
            // scope.
            insertCmd.SetConnection(conn);insertCmd.SetTransaction(txn);insertCmd.AddLongParam(Module.t<string>(-44428872),id);insertCmd.AddLongParam(Module.v<string>(1890792371),(int)scope);insertCmd.AddLongParam(Module.ab<string>(-334577521),pageIndex);insertCmd.AddLongParam(Module.q<string>(2104325310),key);insertCmd.AddStringParam(Module.u<string>(1568985625),text);insertCmd.AddLongParam(Module.t<string>(2032759352),minSize);insertCmd.AddLongParam(Module.w<string>(-1533757604),maxSize);
            // An empty category list is stored as the empty string, which the readers turn back
            // into an empty list; for example [3, 7] is joined with the separator returned by
            // Module.ae. The last parameter is always bound as the constant 0.
            insertCmd.AddLongParam(Module.ab<string>(95047886),createdAfter);insertCmd.AddLongParam(Module.v<string>(-426110946),createdBefore);insertCmd.AddLongParam(Module.v<string>(383838975),includeDeleted ? 1:0);insertCmd.AddStringParam(Module.aa<string>(1391948524),categoryIds.Count==0?"":string.Join<int>(Module.ae<string>(-752081307),(System.Collections.Generic.IEnumerable<int>)categoryIds));insertCmd.AddLongParam(Module.aa<string>(1336306341),0);
            insertCmd.ExecuteNonQuery();
        }}
    }
    /// <summary>
    /// Looks up one record by id, scope and pageIndex and returns the first matching row only, or
    /// null when the query returns no rows.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal QueryFilter FindRecord(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,long id,SearchScope scope,int pageIndex)
    {
        // The reader is disposed before the command, because the using blocks are nested, even
        // when the method returns early from inside them.
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.w<string>(-1902480214))){
            cmd.SetConnection(conn);cmd.SetTransaction(txn);cmd.AddLongParam(Module.r<string>(-1554443064),id);cmd.AddLongParam(Module.aa<string>(-336005307),(int)scope);cmd.AddLongParam(Module.ac<string>(36056635),pageIndex);
            // Only one Read call is made, so any further matching rows are ignored.
            using (System.Data.Common.DbDataReader reader=cmd.ExecuteReader()){if(reader.Read()){
                QueryFilter record=new QueryFilter();
                // Column order is fixed: 0 Offset, 1 Limit, 2 PageIndex, 3 Keyword, 4 SearchText,
                // 5–8 sizes and dates. GetInt32 on columns 1 and 2 needs values that fit in an
                // int, and GetString on column 4 fails on a database NULL.
                record.Offset=reader.GetInt64(0);record.Limit=reader.GetInt32(1);record.PageIndex=reader.GetInt32(2);record.Keyword=reader.GetInt64(3);record.SearchText=reader.GetString(4);record.MinSize=reader.GetInt64(5);record.MaxSize=reader.GetInt64(6);record.CreatedAfter=reader.GetInt64(7);record.CreatedBefore=reader.GetInt64(8);
                // Only a stored value of exactly 1 reads as true; 0, 2 or -1 all read as false.
                // Column 10 is split on ',' and each piece goes through int.Parse, so "3,7" gives
                // [3, 7], "" gives an empty list, and "3,,7" throws FormatException.
                record.IncludeDeleted=reader.GetInt64(9)==1;var idList=reader.GetString(10);record.CategoryIds=string.IsNullOrEmpty(idList)?new System.Collections.Generic.List<int>():idList.Split(',').Select(int.Parse).ToList();
                // Column 11 is read as a 1/0 flag in the same way, and the filled record is
                // returned straight from inside both using blocks.
                record.SortDescending=reader.GetInt64(11)==1;return record;}}}
        // Reached only when Read found no row.
        return null;
    }
    /// <summary>
    /// Returns every row for the given scope as a new list, empty rather than null when nothing
    /// matches.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal System.Collections.Generic.List<QueryFilter> ListRecordsByKind(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,SearchScope scope,bool includeAll)
    {
        // The base query text is fetched on every call and, unlike _runCommandSql, is not cached.
        var sql=Module.u<string>(-37892756);
        // When includeAll is false, a fragment is appended to narrow the result;
        // ListRecordsByKindFiltered appends the same fragment to a different base query.
        if(!includeAll){sql+=Module.aa<string>(1858124398);}
        System.Collections.Generic.List<QueryFilter> results=new System.Collections.Generic.List<QueryFilter>();
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(sql)){
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // The only bound parameter is the scope, cast to int and then widened to long by
            // AddLongParam.
            cmd.AddLongParam(Module.q<string>(-1504511025),(int)scope);
            using (System.Data.Common.DbDataReader reader=cmd.ExecuteReader()){
                while(reader.Read()){QueryFilter record = new QueryFilter();
                    // The same twelve-column mapping as FindRecord; a change to the column layout
                    // has to be made in every reader method.
                    record.Offset=reader.GetInt64(0);
                    record.Limit=reader.GetInt32(1);
                    record.PageIndex=reader.GetInt32(2);
                    record.Keyword=reader.GetInt64(3);
                    record.SearchText=reader.GetString(4);
                    record.MinSize=reader.GetInt64(5);
                    record.MaxSize=reader.GetInt64(6);
                    record.CreatedAfter=reader.GetInt64(7);
                    record.CreatedBefore=reader.GetInt64(8);
                    // As in FindRecord, only 1 reads as true, and column 10 must be a non-NULL
                    // string.
                    record.IncludeDeleted=reader.GetInt64(9)==1;var idList=reader.GetString(10);
                    // The split uses ',' and int.Parse, so one bad piece throws and the whole list
                    // is lost, not just that row.
                    record.CategoryIds=string.IsNullOrEmpty(idList)?new System.Collections.Generic.List<int>():idList.Split(',').Select(int.Parse).ToList();
                    record.SortDescending=reader.GetInt64(11)==1;results.Add(record);
                }
            }
        }
        // Rows come back in the order the reader returned them.
        return results;
    }
    /// <summary>
    /// Reads every row the fixed query returns, with no parameters bound.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal System.Collections.Generic.List<QueryFilter> ListAllRecords(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn)
    {
        // Starts empty, so a query that returns no rows gives an empty list.
        System.Collections.Generic.List<QueryFilter> results=new System.Collections.Generic.List<QueryFilter>();
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.v<string>(-1817115548))){
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // The whole result is loaded into memory before returning.
            using (System.Data.Common.DbDataReader reader=cmd.ExecuteReader()){
                while(reader.Read()){QueryFilter record = new QueryFilter();
                    // Same positional mapping as the other readers.
                    record.Offset=reader.GetInt64(0);
                    record.Limit=reader.GetInt32(1);
                    record.PageIndex=reader.GetInt32(2);
                    record.Keyword=reader.GetInt64(3);
                    record.SearchText=reader.GetString(4);
                    record.MinSize=reader.GetInt64(5);
                    record.MaxSize=reader.GetInt64(6);
                    record.CreatedAfter=reader.GetInt64(7);
                    record.CreatedBefore=reader.GetInt64(8);
                    record.IncludeDeleted=reader.GetInt64(9)==1;var idList=reader.GetString(10);
                    // An empty or NULL-free empty string gives an empty category list; a
                    // non-numeric piece throws.
                    record.CategoryIds=string.IsNullOrEmpty(idList)?new System.Collections.Generic.List<int>():idList.Split(',').Select(int.Parse).ToList();
                    record.SortDescending=reader.GetInt64(11)==1;results.Add(record);
                }
            }
        }
        // Rows come back in reader order.
        return results;
    }
    /// <summary>
    /// Returns the rows tied to one parentId, the only parameter this query binds.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal System.Collections.Generic.List<QueryFilter> ListRecordsByParent(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,long parentId)
    {
        // Empty when nothing matches.
        System.Collections.Generic.List<QueryFilter> results=new System.Collections.Generic.List<QueryFilter>();
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.ac<string>(-857410231))){
            cmd.SetConnection(conn);
            // parentId is bound through a parameter name that no other method here uses.
            cmd.SetTransaction(txn);cmd.AddLongParam(Module.ad<string>(-1101837722),parentId);
            using (System.Data.Common.DbDataReader reader=cmd.ExecuteReader()){
                while(reader.Read()){QueryFilter record = new QueryFilter();
                    // Same twelve-column mapping.
                    record.Offset=reader.GetInt64(0);
                    record.Limit=reader.GetInt32(1);
                    record.PageIndex=reader.GetInt32(2);
                    record.Keyword=reader.GetInt64(3);
                    record.SearchText=reader.GetString(4);
                    record.MinSize=reader.GetInt64(5);
                    record.MaxSize=reader.GetInt64(6);
                    record.CreatedAfter=reader.GetInt64(7);
                    record.CreatedBefore=reader.GetInt64(8);
                    record.IncludeDeleted=reader.GetInt64(9)==1;var idList=reader.GetString(10);
                    // Same ',' split and int.Parse rule as the other readers.
                    record.CategoryIds=string.IsNullOrEmpty(idList)?new System.Collections.Generic.List<int>():idList.Split(',').Select(int.Parse).ToList();
                    record.SortDescending=reader.GetInt64(11)==1;results.Add(record);
                }
            }
        }
        // Rows come back in reader order.
        return results;
    }
    /// <summary>
    /// Reads rows with the scope fixed at 0 and, when includeAll is false, a narrowing fragment
    /// appended.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal System.Collections.Generic.List<QueryFilter> ListRecordsByFlag(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,bool includeAll)
    {
        // The base query text for this method.
        var sql=Module.aa<string>(-369228349);
        // This fragment is different from the one ListRecordsByKind appends.
        if(!includeAll){sql+=Module.ae<string>(-1409231142);}
        System.Collections.Generic.List<QueryFilter> results=new System.Collections.Generic.List<QueryFilter>();
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(sql)){cmd.SetConnection(conn);cmd.SetTransaction(txn);
            // Binds the constant 0 under the same parameter name that UpsertRecord and
            // DeleteRecord use for the scope, so the caller picks no scope here.
            cmd.AddLongParam(Module.v<string>(1890792371),0);
            using (System.Data.Common.DbDataReader reader=cmd.ExecuteReader()){
                while(reader.Read()){QueryFilter record = new QueryFilter();
                    // Same positional mapping.
                    record.Offset=reader.GetInt64(0);
                    record.Limit=reader.GetInt32(1);
                    record.PageIndex=reader.GetInt32(2);
                    record.Keyword=reader.GetInt64(3);
                    record.SearchText=reader.GetString(4);
                    record.MinSize=reader.GetInt64(5);
                    record.MaxSize=reader.GetInt64(6);
                    record.CreatedAfter=reader.GetInt64(7);
                    record.CreatedBefore=reader.GetInt64(8);
                    record.IncludeDeleted=reader.GetInt64(9)==1;var idList=reader.GetString(10);
                    // Same category parsing.
                    record.CategoryIds=string.IsNullOrEmpty(idList)?new System.Collections.Generic.List<int>():idList.Split(',').Select(int.Parse).ToList();
                    record.SortDescending=reader.GetInt64(11)==1;results.Add(record);
                }
            }
        }
        // Rows come back in reader order.
        return results;
    }
    /// <summary>
    /// Same shape as ListRecordsByKind but with a different base query; the includeAll fragment and
    /// the bound scope match.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal System.Collections.Generic.List<QueryFilter> ListRecordsByKindFiltered(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,SearchScope scope,bool includeAll)
    {var sql=Module.aa<string>(531565784);
        // The fragment from ListRecordsByKind, appended when includeAll is false.
        if(!includeAll){sql+=Module.aa<string>(1858124398);}
        System.Collections.Generic.List<QueryFilter> results=new System.Collections.Generic.List<QueryFilter>();
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(sql)){
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // The scope parameter name differs from the one ListRecordsByKind binds and has to
            // match this query's text.
            cmd.AddLongParam(Module.z<string>(-35982656),(int)scope);
            using (System.Data.Common.DbDataReader reader=cmd.ExecuteReader()){
                while(reader.Read()){QueryFilter record = new QueryFilter();
                    // Same positional mapping.
                    record.Offset=reader.GetInt64(0);
                    record.Limit=reader.GetInt32(1);
                    record.PageIndex=reader.GetInt32(2);
                    record.Keyword=reader.GetInt64(3);
                    record.SearchText=reader.GetString(4);
                    record.MinSize=reader.GetInt64(5);
                    record.MaxSize=reader.GetInt64(6);
                    record.CreatedAfter=reader.GetInt64(7);
                    record.CreatedBefore=reader.GetInt64(8);
                    record.IncludeDeleted=reader.GetInt64(9)==1;var idList=reader.GetString(10);
                    // Same category parsing.
                    record.CategoryIds=string.IsNullOrEmpty(idList)?new System.Collections.Generic.List<int>():idList.Split(',').Select(int.Parse).ToList();
                    record.SortDescending=reader.GetInt64(11)==1;results.Add(record);
                }
            }
        }
        // Rows come back in reader order.
        return results;
    }
    /// <summary>
    /// Returns every row for one scope from a third query; the scope is the only parameter.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal System.Collections.Generic.List<QueryFilter> ListRecordsByCategory(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,SearchScope scope)
    {
        // Empty when nothing matches.
        System.Collections.Generic.List<QueryFilter> results=new System.Collections.Generic.List<QueryFilter>();
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.t<string>(1530421507))){
            cmd.SetConnection(conn);
            // The scope parameter name is shared with UpdateRecordState, UpdateRecordOrder and
            // some other writes.
            cmd.SetTransaction(txn);cmd.AddLongParam(Module.u<string>(-291285585),(int)scope);
            using (System.Data.Common.DbDataReader reader=cmd.ExecuteReader()){
                while(reader.Read()){QueryFilter record = new QueryFilter();
                    // Same positional mapping.
                    record.Offset=reader.GetInt64(0);
                    record.Limit=reader.GetInt32(1);
                    record.PageIndex=reader.GetInt32(2);
                    record.Keyword=reader.GetInt64(3);
                    record.SearchText=reader.GetString(4);
                    record.MinSize=reader.GetInt64(5);
                    record.MaxSize=reader.GetInt64(6);
                    record.CreatedAfter=reader.GetInt64(7);
                    record.CreatedBefore=reader.GetInt64(8);
                    record.IncludeDeleted=reader.GetInt64(9)==1;var idList=reader.GetString(10);
                    // Same category parsing; the call is split across two lines but behaves like
                    // the other readers.
                    record.CategoryIds=string.IsNullOrEmpty(idList)?new System.Collections.Generic.List<int>():idList.Split(',').Select(int.Parse)
.ToList();record.SortDescending=reader.GetInt64(11)==1;results.Add(record);}
            }
        }
        // Rows come back in reader order.
        return results;
    }
    /// <summary>
    /// Writes a state and timestamp to the row picked out by id, scope, key and pageIndex, and also
    /// writes extra when one is supplied.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void UpdateRecordState(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,long id,SearchScope scope,long key,long state, long updatedAt,int pageIndex, System.Nullable<long> extra=null)
    {
        // The default statement, used when extra is null.
        var sql=Module.aa<string>(-848969586);
        // With extra, a different statement replaces the default outright rather than being
        // appended, because that statement expects one more parameter.
        if(extra.HasValue){sql=Module.v<string>(1985724729);}
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(sql)){
            cmd.SetConnection(conn);
            // The parameter list changes with extra: for example, extra = 5 adds a fifth name,
            // bound right after state. One parameter is always bound as the constant 0, and the
            // row count is not checked, so a missing row is silently left alone.
            cmd.SetTransaction(txn);cmd.AddLongParam(Module.q<string>(1546638273),state);if(extra.HasValue){cmd.AddLongParam(Module.ae<string>(1759353861),extra.Value);}cmd.AddLongParam(Module.w<string>(-1370745969),updatedAt);cmd.AddLongParam(Module.w<string>(786181810),0);cmd.AddLongParam(Module.q<string>(1336419677),id);cmd.AddLongParam(Module.u<string>(-291285585),(int)scope);cmd.AddLongParam(Module.ae<string>(1101570992),key);cmd.AddLongParam(Module.ac<string>(36056635),pageIndex);cmd.ExecuteNonQuery();}
    }
    /// <summary>
    /// Sets a 1/0 flag on the row picked out by id, scope and pageIndex.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void SetRecordFlag(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,long id,SearchScope scope,bool flag,int pageIndex)
    {
        // The command is disposed when the using block ends, after ExecuteNonQuery.
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.ab<string>(-739678911))){
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // true is bound as 1 and false as 0.
            cmd.AddLongParam(Module.ab<string>(-1965352584),flag ? 1:0);
            cmd.AddLongParam(Module.aa<string>(-86305849),id);
            cmd.AddLongParam(Module.ac<string>(1236975712),(int)scope);
            cmd.AddLongParam(Module.ae<string>(1733256620),pageIndex);
        // No check on affected rows; a missing row changes nothing and raises no error.
        cmd.ExecuteNonQuery();
    }
    }
    /// <summary>
    /// Replaces the stored category list and one long value for the row picked out by id, scope and
    /// key.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void UpdateRecordLinks(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,long id,SearchScope scope,long key,long value,System.Collections.Generic.List<int> categoryIds)
    {
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.ae<string>(-1884016807))){
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // A null categoryIds throws here, before any command runs. An empty list is stored as
            // "", which the readers turn into an empty list; a non-empty list is joined with the
            // separator returned by Module.q.
            cmd.AddStringParam(Module.q<string>(1137868394),categoryIds.Count==0?"":string.Join<int>(Module.q<string>(-935156675),(System.Collections.Generic.IEnumerable<int>)categoryIds));
            // value is written as it is, with no range check.
            cmd.AddLongParam(Module.ac<string>(-813408841),value);
            cmd.AddLongParam(Module.aa<string>(-86305849),id);
            cmd.AddLongParam(Module.ad<string>(2100020011),(int)scope);
            cmd.AddLongParam(Module.ab<string>(956468427),key);
            // The affected-row count is ignored.
            cmd.ExecuteNonQuery();
        }
    }
    /// <summary>
    /// Writes a 1/0 flag and a long value to the row picked out by id, scope and pageIndex.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void UpdateRecordOrder(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,long id,SearchScope scope,int pageIndex,long value,bool flag)
    {
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.ad<string>(703703100))){
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // flag becomes 1 or 0, matching how the readers decode flags.
            cmd.AddLongParam(Module.ae<string>(-802491841),flag?1:0);
            // value is bound under the same parameter name the insert in UpsertRecord uses for
            // createdBefore.
            cmd.AddLongParam(Module.v<string>(-426110946),value);
            cmd.AddLongParam(Module.w<string>(-1218382968),id);
            cmd.AddLongParam(Module.u<string>(-291285585),(int)scope);
            cmd.AddLongParam(Module.w<string>(504917787),pageIndex);
            // The affected-row count is ignored.
            cmd.ExecuteNonQuery();
        }
    }
    /// <summary>
    /// Sets the enabled state for every row of one scope and page, or, when id is given, for that
    /// one row only.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void SetKindStatus(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,SearchScope scope,int pageIndex,bool enabled, System.Nullable<long> id=null)
    {
        // The base update, which covers the whole scope and page.
        var sql=Module.v<string>(-592718730);
        // A fragment is appended only when id has a value, and its parameter is bound last, below.
        if(id.HasValue){sql+=Module.ab<string>(-90295615);}
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(sql)){
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // enabled is bound as 1/0.
            cmd.AddLongParam(Module.u<string>(-822791645),enabled ? 1:0);
            cmd.AddLongParam(Module.ac<string>(1236975712),(int)scope);
            // One parameter is fixed at 0, and another holds the inverse of enabled, so enabled =
            // true binds 1 and 0 and enabled = false binds 0 and 1.
            cmd.AddLongParam(Module.w<string>(504917787),pageIndex);cmd.AddLongParam(Module.r<string>(914589250),0);cmd.AddLongParam(Module.z<string>(-826124245),!enabled?1:0);
            // Binds id only when the fragment was appended, so the parameter list always matches
            // the query text.
            if(id.HasValue){cmd.AddLongParam(Module.v<string>(878968342),id.Value);}
            // The affected-row count is ignored, so no match is not an error.
            cmd.ExecuteNonQuery();
        }
    }
    /// <summary>
    /// Returns every row for one scope from yet another query; the scope is the only parameter.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal System.Collections.Generic.List<QueryFilter> ListRecordsByScope(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,SearchScope scope)
    {
        // Empty when nothing matches.
        System.Collections.Generic.List<QueryFilter> results=new System.Collections.Generic.List<QueryFilter>();
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.ac<string>(-540473725))){
            cmd.SetConnection(conn);
            // The scope parameter name here is different from the names the other readers use.
            cmd.SetTransaction(txn);cmd.AddLongParam(Module.r<string>(-629536158),(int)scope);
            using (System.Data.Common.DbDataReader reader=cmd.ExecuteReader()){
                while(reader.Read()){QueryFilter record = new QueryFilter();
                    // Same positional mapping.
                    record.Offset=reader.GetInt64(0);
                    record.Limit=reader.GetInt32(1);
                    record.PageIndex=reader.GetInt32(2);
                    record.Keyword=reader.GetInt64(3);
                    record.SearchText=reader.GetString(4);
                    record.MinSize=reader.GetInt64(5);
                    record.MaxSize=reader.GetInt64(6);
                    record.CreatedAfter=reader.GetInt64(7);
                    record.CreatedBefore=reader.GetInt64(8);
                    record.IncludeDeleted=reader.GetInt64(9)==1;var idList=reader.GetString(10);
                    // Same category parsing.
                    record.CategoryIds=string.IsNullOrEmpty(idList)?new System.Collections.Generic.List<int>():idList.Split(',').Select(int.Parse).ToList();
                    record.SortDescending=reader.GetInt64(11)==1;results.Add(record);
                }
            }
        }
        // Rows come back in reader order.
        return results;
    }
    /// <summary>
    /// The only public method; it removes the row picked out by id and scope inside the caller's
    /// transaction.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DeleteRecord(syrinex.orm.dbinterface.DBConn conn,syrinex.orm.dbinterface.DBTxn txn,long id,SearchScope scope)
    {
        using (syrinex.orm.dbinterface.DBCmd cmd = _dbInterface.MakeDBCmd(Module.aa<string>(-1788794381))){
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // id and scope use the same parameter names as the insert in UpsertRecord.
            cmd.AddLongParam(Module.t<string>(-44428872),id);
            cmd.AddLongParam(Module.v<string>(1890792371),(int)scope);
            // The affected-row count is ignored, so deleting a missing row is silently a no-op.
            cmd.ExecuteNonQuery();
        }
    }
}
