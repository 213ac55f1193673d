/*
 * Writes the contents of a BundleRecord into the database through the table accessors of the
 * SchemaMigrator that a VfsStorage hands out. SinkConversation is the entry point: it walks the
 * bundle's Addresses, Links, Groups and Events lists in that order and sends each item to a
 * matching private method, all sharing the caller's DBConn and DBTxn. Each private method first
 * turns the item's Name and Tags into an id through Histories.FindByName and
 * AllocateSequenceValue, writes rows keyed by that id and folder, and registers the id with
 * Credentials.Add.
 */
using syrinex.orm.dbinterface;
using System;
using System.Collections.Generic;
using System.Linq;
using syrinex.logger;

internal class RecordSyncer
{
    private VfsStorage _tsync;
    /// <summary>
    /// Source of every table accessor the sink methods write through (Histories, Tokens, Roles,
    /// Credentials, Groups, Permissions, Tags).
    /// </summary>
    private SchemaMigrator _dao;
    /// <summary>
    /// Supplies the id that every row for one item is written under, via AllocateSequenceValue.
    /// </summary>
    private TransactionalDbStore _binappdata;

    internal RecordSyncer(VfsStorage a)
    {
        _tsync = a;
        _dao = a.GetTransactionRunner();
        _binappdata = a.PathIds;
    }

    /// <summary>
    /// Stores an item with data chunks: one Tokens row per chunk, a Roles row summarising all
    /// chunks, and a Groups link set that is made to match x.Children.
    /// </summary>
    private void SinkDBTemplate( string invocator, DBConn c, DBTxn t, int folder, AddressRecordDetail x)
    {
        var tapp = _dao.Histories.FindByName(c, t, x.Name).Id;
        var id = _binappdata.AllocateSequenceValue(tapp, x.Tags.ToArray());

        long size = 0;

        var upres = new ChunkHasher();
        long fileptr = 0;
        // Stays -1 when there are no chunks. Otherwise it holds the start offset of the last
        // chunk, which is what UpdateRecordFlags receives.
        long previngestedsize = -1;
        // A null Links list is treated as empty, so no Tokens rows are saved and UpdateRecordFlags
        // gets -1.
        foreach(var pe in x.Links??new List<DataChunk>())
        {
            var bytes = pe.Data;
            // The digest covers each chunk's Data in list order, so reordering chunks changes the
            // stored hash.
            upres.Update(bytes, 0, (uint)bytes.Length);
            // Timestamp is both the chunk's size contribution and the offset step; chunks with
            // Timestamp 100 then 50 give offsets 0 and 100, size 150 and previngestedsize 100.
            size += pe.Timestamp;
            var rt = new TimestampedRecord()
            {
                Id = id, Kind = folder, Name = SslCertificateHelper.ToHexString(pe.Data),
                Modified = fileptr, Revision = (int)pe.Timestamp
            };
            _dao.Tokens.SaveRecord( c, t, rt);
            previngestedsize = fileptr;
            fileptr += pe.Timestamp;
        }
        var filehash = upres.GetHexDigest();
        _dao.Tokens.UpdateRecordFlags(c, t, id, folder, previngestedsize);
        var status = _dao.Roles.FindQuantity(c, t, id, folder);
        var flags = status.HasValue ? status.Value : 0;
        // Clears bit 0 and keeps the rest, e.g. stored flags 7 become 6; with no stored row it
        // starts from 0.
        flags &= -2;
        // Checksum takes the summed chunk sizes, Path the hex digest, while Size and Retries copy
        // x.Start and x.End.
        var fnew  = new TransferRecord(){ Id = id, Kind = folder, Checksum = size, Size = x.Start
                                        , Status = flags, Path = filehash, Retries = (int)x.End};
        _dao.Roles.Save(c, t, fnew);
        _dao.Credentials.Add(c, t, id, true);

        // Existing indexes are loaded before the adds. Anything not named in Children is
        // deleted afterwards, so the stored set ends up matching the incoming list.
        var indexes = _dao.Groups.LoadLinkTargets(c, t, id, folder);
        foreach(var th in x.Children)
        {
            var entry = new IndexedRecord(){ Id = id, Kind = folder
                                           , Index = (int)th.Index, Position = th.Total};
            _dao.Groups.SaveLink(c, t, entry);
            // The removal is done by Index only, and Total never takes part in deciding which
            // indexes survive.
            indexes.Remove((int)th.Index);
        }
        foreach(var index in indexes)
        {
            _dao.Groups.UpdateLinkWeight(c, t, id, folder, index);
        }
    }


    /// <summary>
    /// Same pattern as SinkDBTemplate for an item with no chunks: offset -1, Checksum and Size 0,
    /// and bit 0 of the flags set, so stored flags 6 become 7.
    /// </summary>
    private void SinkDBImageTemplate(string invocator, DBConn c, DBTxn t, int folder, ChildEntry x)
    {
        var tapp = _dao.Histories.FindByName(c, t, x.Name).Id;
        var id = _binappdata.AllocateSequenceValue(tapp, x.Tags.ToArray());

        _dao.Tokens.UpdateRecordFlags(c, t, id, folder, -1);
        var status = _dao.Roles.FindQuantity(c, t, id, folder);
        var flags = status.HasValue ? status.Value : 0;
        flags |= 1;
        var fnew  = new TransferRecord(){ Id = id, Kind = folder, Checksum = 0, Size = 0
                                        , Status = flags, Path = AppConstants2.ProductName
                                        , Retries = (int)x.End};
        _dao.Roles.Save(c, t, fnew);
        _dao.Credentials.Add(c, t, id, true);

        var indexes = _dao.Groups.LoadLinkTargets(c, t, id, folder);
        foreach(var th in x.Children)
        {
            var entry = new IndexedRecord(){ Id = id, Kind = folder
                                           , Index = (int)th.Index, Position = th.Total};
            _dao.Groups.SaveLink(c, t, entry);
            indexes.Remove((int)th.Index);
        }
        foreach(var index in indexes)
        {
            _dao.Groups.UpdateLinkWeight(c, t, id, folder, index);
        }
    }



    /// <summary>
    /// Writes a Permissions entry that keeps any stored status unchanged and sets Size from
    /// x.Start, then bumps the Tags version with ThemeMode.Dark.
    /// </summary>
    private void SinkDBFileTemplate(string invocator, DBConn c, DBTxn t, int folder, LinkRecord x)
    {
        var tapp = _dao.Histories.FindByName(c, t, x.Name).Id;
        var id = _binappdata.AllocateSequenceValue(tapp, x.Tags.ToArray());
        var status = _dao.Permissions.FindSequence(c, t, id, folder);
        var flags = status.HasValue ? status.Value : 0;
        var record = new CompactRecord(){ Id = id, Kind = folder, Status = flags, Size = x.Start};
        _dao.Permissions.SaveEntry(c, t, record);
        _dao.Tags.IncrementVersion(c, t, id, folder, ThemeMode.Dark);
        _dao.Credentials.Add(c, t, id, true);
    }

    /// <summary>
    /// Only updates the Permissions entry state and bumps the Tags version with ThemeMode.Light; no
    /// sizes or links are written.
    /// </summary>
    private void SinkDBLiveTableTemplate(string invocator, DBConn c, DBTxn t, int folder, FolderNode x)
    {
        var tapp = _dao.Histories.FindByName(c, t, x.Name).Id;
        var id = _binappdata.AllocateSequenceValue(tapp, x.Tags.ToArray());
        _dao.Permissions.UpdateEntryState(c, t, id, folder);
        _dao.Tags.IncrementVersion(c, t, id, folder, ThemeMode.Light);
        _dao.Credentials.Add(c, t, id, true);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal void SinkConversation(string invocator, DBConn c, DBTxn t, int folder, BundleRecord x,string cnvfile)
    {
        Logger.Info3(invocator,"Attempting to Sink Conversation : " + cnvfile);
        // Each list may be null and is then skipped; items run in list order, and an exception
        // from any item stops the rest and skips the closing log line.
        if(x.Addresses!=null)
        {
            foreach(var te in x.Addresses)
            {
                SinkDBTemplate(invocator, c, t, folder, te);
            }
        }
        if(x.Links!=null)
        {
            foreach(var te in x.Links)
            {
                SinkDBFileTemplate(invocator, c, t, folder, te);
            }
        }
        if(x.Groups!=null)
        {
            foreach(var te in x.Groups)
            {
                SinkDBImageTemplate(invocator, c, t, folder, te);
            }
        }
        if(x.Events!=null)
        {
            foreach(var te in x.Events)
            {
                SinkDBLiveTableTemplate(invocator, c, t, folder, te);
            }
        }
        Logger.Info3(invocator,"Sinked Conversation : " + cnvfile);
    }
}
