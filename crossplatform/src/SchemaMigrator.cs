/*
 * Creates or upgrades a database schema as soon as the object is constructed. The constructor
 * passes InitializeOrUpgrade to RunInTransaction, which opens a read-write connection and a
 * transaction and hands both to it. InitializeOrUpgrade reads the stored schema version. A
 * negative value leads to building every store and resetting or creating its table, then writing
 * version 21. Any other value leads to building the stores, seeding several with next IDs read
 * from the database, and running the steps gated on versions below 17 through 21. Every step
 * shares one transaction, which commits only if all of them succeed.
 */
using syrinex.orm.dbinterface;
class SchemaMigrator:DbStoreBase
{
    private DataPathResolver _pathResolver;
    /// <summary>
    /// RunInTransaction calls CommitTransaction on this store after the migration action succeeds
    /// and before the database transaction commits. If that call throws, the database work is
    /// rolled back.
    /// </summary>
    private TransactionalDbStore _transactionStore;
    /// <summary>
    /// Each store property is assigned exactly once during construction, either by CreateNewSchema
    /// or by UpgradeSchema, and the private setters keep other classes from replacing it.
    /// </summary>
    public RecordRepository Users{get;private set;}
    public KeyValueStore2 Sessions{get;private set;}
    public OrderStore Roles{get;private set;}
    public EntryDataAccess Permissions{get;private set;}
    public LinkDataAccess Groups{get;private set;}
    public RecordDataAccess Tokens{get;private set;}
    public CredentialStore Credentials{get;private set;}
    public ItemRepository Quotas{get;private set;}
    public RevisionStore Audits{get;private set;}
    public KeyValueStore Messages{get;private set;}
    public JournalStore Counters{get;private set;}
    public SettingStore Links{get;private set;}
    public ItemStore Notes{get;private set;}
    public ShipmentStore Tags{get;private set;}
    public ProfileStore Labels{get;private set;}
    public SchemaManager Folders{get;private set;}
    public SlotRepository Slots{get;private set;}
    public CounterDataAccess Blobs{get;private set;}
    public RecordStore2 Pages{get;private set;}
    public SequenceRepository Bookmarks{get;private set;}
    public FileStore Histories{get;private set;}
    public RecordIndex Drafts{get;private set;}
    public RecordStore Shares{get;private set;}
    public LinkStore Images{get;private set;}
    /// <summary>
    /// Migration runs synchronously in the constructor, so a finished instance already has every
    /// store property set. A migration exception propagates out of the constructor after the
    /// rollback.
    /// </summary>
    public SchemaMigrator(string a,DataPathResolver b,TransactionalDbStore e,syrinex.orm.dbinterface.DBInterface s):base(a,s)
    {
        _pathResolver=b;
        _transactionStore=e;
        // Must follow the assignment of _transactionStore, because RunInTransaction uses that
        // field.
        RunInTransaction(this.InitializeOrUpgrade);
    }
    /// <summary>
    /// Each store that takes a starting ID is seeded with 0L, since the database is new. Each store
    /// then makes its table-level call on the shared connection and transaction.
    /// </summary>
    private void CreateNewSchema(syrinex.orm.dbinterface.DBConn a,syrinex.orm.dbinterface.DBTxn b)
    {
        Users=new RecordRepository(base.DbInterface);
        Users.Reset(a,b);
        Sessions=new KeyValueStore2(base.DbInterface,0L);
        Sessions.CreateTable(a,b);
        Roles=new OrderStore(base.DbInterface);
        Roles.DeleteAll(a,b);
        Permissions=new EntryDataAccess(base.DbInterface);
        Permissions.RunMaintenanceCommand(a,b);
        Groups=new LinkDataAccess(base.DbInterface);
        Groups.RunLinkCleanupCommand(a,b);
        Tokens=new RecordDataAccess(base.DbInterface,0L);
        Tokens.ResetStorage(a,b);
        Credentials=new CredentialStore(base.DbInterface);
        Credentials.DeleteAll(a,b);
        Quotas=new ItemRepository(base.DbInterface,0L);
        Quotas.ClearAll(a,b);
        Audits=new RevisionStore(base.DbInterface,0L);
        Audits.Clear(a,b);
        Messages=new KeyValueStore(base.DbInterface,0L);
        Messages.CreateSchema(a,b);
        Counters=new JournalStore(base.DbInterface,0L);
        Counters.CreateTable(a,b);
        Links=new SettingStore(base.DbInterface);
        Links.CreateTable(a,b);
        Notes=new ItemStore(base.DbInterface);
        Notes.DeleteAll(a,b);
        Tags=new ShipmentStore(base.DbInterface);
        Tags.DeleteAll(a,b);
        Labels=new ProfileStore(base.DbInterface);
        Labels.DeleteAll(a,b);
        Folders=new SchemaManager(base.DbInterface);
        Folders.ResetSchema(a,b);
        Slots=new SlotRepository(base.DbInterface);
        Slots.ClearAll(a,b);
        Blobs=new CounterDataAccess(base.DbInterface);
        Blobs.ExecuteStatement(a,b);
        Pages=new RecordStore2(base.DbInterface,0L);
        Pages.CreateTable(a,b);
        Bookmarks=new SequenceRepository(base.DbInterface,0L);
        Bookmarks.Purge(a,b);
        Histories=new FileStore(base.DbInterface,0L);
        Histories.ResetStore(a,b);
        Drafts=new RecordIndex(base.DbInterface);
        Drafts.DeleteAll(a,b);
        Shares=new RecordStore(base.DbInterface);
        Shares.RunCommand(a,b);
        Images=new LinkStore(base.DbInterface,0L);
        Images.DeleteAll(a,b);
        // Version 21 equals the highest threshold tested in UpgradeSchema, so a newly created
        // database runs no upgrade blocks on later starts.
        base.WriteVersionRecord(a,b,21,true);
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void UpgradeSchema(syrinex.orm.dbinterface.DBConn a,syrinex.orm.dbinterface.DBTxn b,int e)
    {
        Users=new RecordRepository(base.DbInterface);
        // The variable s is reused for several stores, and each read happens just before the store
        // it seeds is constructed.
        long s=base.ReadNextIdWithPrefix(a,b,Module.ac<string>(485871075));
        Sessions=new KeyValueStore2(base.DbInterface,s);
        Roles=new OrderStore(base.DbInterface);
        Permissions=new EntryDataAccess(base.DbInterface);
        Groups=new LinkDataAccess(base.DbInterface);
        s=base.ReadNextIdWithPrefix(a,b,Module.ac<string>(-1892147121));
        Tokens=new RecordDataAccess(base.DbInterface,s);
        Credentials=new CredentialStore(base.DbInterface);
        s=base.ReadNextIdWithPrefix(a,b,Module.ad<string>(-631392919));
        Quotas=new ItemRepository(base.DbInterface,s);
        s=base.ReadNextIdWithPrefix(a,b,Module.ae<string>(-1820715911));
        Audits=new RevisionStore(base.DbInterface,s);
        long x=base.ReadNextIdFromCounter(a,b);
        Messages=new KeyValueStore(base.DbInterface,x);
        s=base.ReadNextIdWithPrefix(a,b,Module.u<string>(1399361686));
        Counters=new JournalStore(base.DbInterface,s);
        Links=new SettingStore(base.DbInterface);
        Tags=new ShipmentStore(base.DbInterface);
        Labels=new ProfileStore(base.DbInterface);
        Folders=new SchemaManager(base.DbInterface);
        Slots=new SlotRepository(base.DbInterface);
        Blobs=new CounterDataAccess(base.DbInterface);
        s=base.ReadNextIdWithPrefix(a,b,Module.r<string>(-601559607));
        Pages=new RecordStore2(base.DbInterface,s);
        s=base.ReadNextIdWithPrefix(a,b,Module.ae<string>(860193065));
        Bookmarks=new SequenceRepository(base.DbInterface,s);
        // The version blocks are cumulative and run in ascending order. For example, a database at
        // version 17 skips this block but runs the blocks gated on 18, 19, 20 and 21.
        if(e<17) {
        base.ExecuteCommand(a,b,Module.u<string>(70596536));
        }
        if(e<18) {
        base.ExecuteCommand(a,b,Module.v<string>(-1790430282));
        base.ExecuteCommand(a,b,Module.aa<string>(1330740668));
        base.ExecuteCommand(a,b,Module.w<string>(429259935));
        base.ExecuteCommand(a,b,Module.v<string>(1113532412));
        base.ExecuteCommand(a,b,Module.q<string>(863723496));
        base.ExecuteCommand(a,b,Module.ac<string>(665733602));
        base.ExecuteCommand(a,b,Module.u<string>(-442711110));
        base.ExecuteCommand(a,b,Module.ac<string>(-1651521857));
        base.ExecuteCommand(a,b,Module.ab<string>(245799111));
        }
        // Histories is seeded from a sequence read rather than from a prefix read like the other
        // stores.
        long y=base.ReadNextIdFromSequence(a,b);
        Histories=new FileStore(base.DbInterface,y);
        Drafts=new RecordIndex(base.DbInterface);
        if(e<19) {
        base.ExecuteCommand(a,b,Module.ab<string>(-450462492));
        }
        Shares=new RecordStore(base.DbInterface);
        if(e<20) {
        base.ExecuteCommand(a,b,Module.ab<string>(-1341957967));
        base.ExecuteCommand(a,b,Module.w<string>(-189932897));
        }
        Notes=new ItemStore(base.DbInterface);
        if(e<21) {
        base.ExecuteCommand(a,b,Module.r<string>(-306326795));
        }
        s=base.ReadNextIdWithPrefix(a,b,Module.r<string>(1220631402));
        Images=new LinkStore(base.DbInterface,s);
        if(e<21) {
        // Called on the Images instance, so it must come after Images is constructed above.
        Images.ExpandChunks(a,b);
        }
        if(e<21) {
        // The version record is rewritten only when it is below 21, so a stored version of 21 or
        // higher is left unchanged.
        base.WriteVersionRecord(a,b,21,false);
        }
    }
    /// <summary>
    /// The lock on SyncRoot serializes callers. The finally block uses flag y to choose between
    /// commit and rollback, so an exception from the action or from CommitTransaction rolls back
    /// and then propagates.
    /// </summary>
    internal void RunInTransaction(System.Action<syrinex.orm.dbinterface.DBConn,syrinex.orm.dbinterface.DBTxn> a)
    {
        lock(SyncRoot)
        using(syrinex.orm.dbinterface.DBConn s=base.DbInterface.MakeDBConn(base.ConnectionString,syrinex.orm.dbinterface.DBOpenMode.ReadWrite))
        {
        s.Open();
        try
        {
        using(syrinex.orm.dbinterface.DBTxn x=s.BeginTransaction())
        {
        var
        y=false;
        try
        {
        a(s,x);
        // Runs before the database commit, so y becomes true only if the action and this call both
        // complete.
        _transactionStore.CommitTransaction();
        y=true;
        }
        finally
        {
        if(y) {
        x.Commit();
        }else {
        x.Rollback();
        }
        }
        }
        }finally
        {
        // Closes the connection even if opening the transaction or the rollback throws; the using
        // block disposes of it afterwards.
        s.Close();
        }
        }
    }
    private void InitializeOrUpgrade(syrinex.orm.dbinterface.DBConn a,syrinex.orm.dbinterface.DBTxn b)
    {
        var
        e=base.ReadSchemaVersion(a,b);
        // A version of -1 leads to full creation. A version of 18 leads to an upgrade that runs
        // only the blocks gated on 19, 20 and 21.
        if(e<0)
        {
            CreateNewSchema(a,b);
        }else
        {
            UpgradeSchema(a,b,e);
        }
    }
}
