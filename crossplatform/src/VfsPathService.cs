/*
 * Maps paths inside a volume, given as arrays of names, onto stored nodes. Directories are
 * FileNode rows in the Records table, files are FileEntry rows in Pages, file indexes live in
 * Sequences and blob mounts in Blobs. A node's id comes from the store's AllocateSequenceValue for
 * the volume and path, and the node is then looked up by that id; -2 stands for "not found"
 * throughout. Apart from the constructor, every method runs its reads and writes on the caller's
 * connection and transaction. Writers call MakeDirectories to create missing parents, and the move
 * and delete methods recurse depth-first through directory trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using syrinex.orm;
using syrinex.database.dbinternaldb;
using syrinex.orm.dbinterface;
using syrinex.vfs;

/**
    Provides path based APIs for the directories and files of a volume.
*/
class VfsPathService
{
    /// <summary>
    /// Turns a (volume, path) pair into a node id, and back again in GetLinks and GetFolders.
    /// </summary>
    private TransactionalDbStore _store;
    /// <summary>
    /// Used only to turn a volume id into the name reported by GetLinks and GetFolders.
    /// </summary>
    private ChunkBuffer _buffer;
    /// <summary>
    /// Holds the Records, Pages, Sequences and Blobs tables that every operation reads and writes.
    /// </summary>
    private DatabaseStore _database;

    public VfsPathService(TransactionalDbStore store, ChunkBuffer buffer, DatabaseStore database)
    {
        _store = store;
        _buffer = buffer;
        _database = database;
    }

    /**
        Creates directories, e.g. a/b/c will mkdir a and then a/b and then a/b/c.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void MakeDirectories(DBConn conn, DBTxn txn, long volumeId, string[] path, long timestamp, VfsKind kind)
    {
        if (path.Length == 0)
        {
            throw new Exception("Expected non empty path");
        }
        // The walk starts at the volume id, so top-level directories get the volume id as their
        // ParentId.
        long parentId = volumeId;
        int depth = 0;
        foreach (string name in path)
        {
            depth++;
            // Each level is found by name under the current parent, so an existing prefix is
            // reused rather than duplicated. For a/b/c where only a exists, depth 1 finds a and
            // moves on, and depths 2 and 3 insert b and c.
            long existingId = _database.Records.FindNodeId(conn, txn, name, parentId);
            if (existingId != -2L)
            {
                parentId = existingId;
                continue;
            }
            // The new node's id comes from the prefix up to this level, e.g. [a, b] at depth 2,
            // not from the full path.
            string[] partialPath = path.Take(depth).ToArray();
            StringHash.ComputeHash(partialPath);
            long nodeId = _store.AllocateSequenceValue(volumeId, partialPath);
            FileNode node = new FileNode
            {
                Id = nodeId,
                Name = name,
                ParentId = parentId,
                ModifiedAt = timestamp,
                Revision = 0,
                Kind = kind
            };
            _database.Records.InsertNode(conn, txn, node);
            // The new node becomes the parent of the next name, which chains the inserted levels
            // together.
            parentId = nodeId;
        }
    }

    /**
        Moves a directory from its current path to another path, together with its files and subdirectories.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void MoveDirectory(DBConn conn, DBTxn txn, long volumeId, string[] sourcePath, string[] targetPath, long timestamp)
    {
        if (sourcePath.Length == 0 || targetPath.Length == 0)
        {
            throw new Exception("Argument cannot be empty.");
        }
        // Both ids come from the paths, so equal ids mean the source and target paths resolve to
        // the same node and nothing is moved.
        long sourceId = _store.AllocateSequenceValue(volumeId, sourcePath);
        long targetId = _store.AllocateSequenceValue(volumeId, targetPath);
        if (targetId == sourceId)
        {
            return; // Being moved to same location
        }
        FileNode sourceNode = _database.Records.GetNode(conn, txn, sourceId);
        FileNode targetNode = _database.Records.GetNode(conn, txn, targetId);
        // A missing source throws, and so does an occupied target. Both checks run before the
        // negative-id early return below.
        if (sourceNode == null)
        {
            throw new Exception("Node cannot be null");
        }
        if (targetNode != null)
        {
            throw new Exception("Node being moved cannot exist at the new location");
        }
        if (sourceId < 0 || targetId < 0)
        {
            return; // Nothing to do!
        }
        // The target's parent path drops the last name. For target x/y/z that is [x, y], which is
        // created first if absent.
        string[] targetParentPath = targetPath.Take(targetPath.Count() - 1).ToArray();
        long targetParentId = _store.AllocateSequenceValue(volumeId, targetParentPath);
        VfsKind kind = sourceNode.Kind;
        if (targetParentId >= 0)
        {
            // New parent directories take the source's kind, not a caller-supplied one.
            MakeDirectories(conn, txn, volumeId, targetParentPath, timestamp, kind);
        }
        // The copy keeps the source's revision, timestamp and kind under the target's id, parent
        // and name. The source row is deleted only after all children have moved.
        targetNode = new FileNode
        {
            Id = targetId,
            ParentId = targetParentId,
            Name = targetPath[targetPath.Length - 1],
            Revision = sourceNode.Revision,
            ModifiedAt = sourceNode.ModifiedAt,
            Kind = kind
        };
        _database.Records.InsertNode(conn, txn, targetNode);
        // Children are read before anything under the source is removed. Files come from Pages and
        // subdirectories from Records, both keyed by the source id.
        List<FileEntry> files = _database.Pages.FindChildNodes(conn, txn, sourceId);
        List<FileNode> directories = _database.Records.ListByChild(conn, txn, sourceId);
        // Each child path array is one slot longer than its parent's, and the last slot is
        // overwritten for each child. The array can be shared because each recursive call
        // completes before the next overwrite and builds its own longer arrays.
        string[] childSourcePath = new string[sourcePath.Length + 1]; // Save a bit of memory by only extending once.
        Array.Copy(sourcePath, childSourcePath, sourcePath.Length);
        string[] childTargetPath = new string[targetPath.Length + 1];
        Array.Copy(targetPath, childTargetPath, targetPath.Length);
        foreach (var file in files)
        {
            childSourcePath[childSourcePath.Length - 1] = file.Name;
            childTargetPath[childTargetPath.Length - 1] = file.Name;
            // Each file is moved with MoveFile, which also carries its blob mounts and index links
            // over to the new id.
            MoveFile(conn, txn, volumeId, childSourcePath, childTargetPath, timestamp);
        }
        foreach (var directory in directories)
        {
            childSourcePath[childSourcePath.Length - 1] = directory.Name;
            childTargetPath[childTargetPath.Length - 1] = directory.Name;
            // Subdirectories recurse, so the whole tree is rebuilt under the target, deepest
            // levels first.
            MoveDirectory(conn, txn, volumeId, childSourcePath, childTargetPath, timestamp);
        }
        // The source directory row goes last, once its files and subdirectories have been
        // re-homed.
        _database.Records.DeleteNode(conn, txn, sourceId);
    }

    /**
        Set a file at the path specified, creating directories as required.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetFile(DBConn conn, DBTxn txn, long volumeId, string[] path, long timestamp, VfsKind kind, string text)
    {
        if (path.Length == 0)
        {
            throw new Exception("The path cannot be empty");
        }
        StringHash.ComputeHash(path);
        string fileName = path[path.Length - 1];
        string[] directoryPath = path.Take(path.Count() - 1).ToArray();
        // A file at the volume root has no directory path, so no directories are created for it.
        if (directoryPath.Length != 0)
        {
            MakeDirectories(conn, txn, volumeId, directoryPath, timestamp, kind); // Ensure all directories exists.
        }
        // If the file already exists nothing is written, and an existing entry keeps its code,
        // position and revision.
        long fileId = GetFileId(conn, txn, volumeId, path);
        if (fileId == -2L)
        {
            fileId = _store.AllocateSequenceValue(volumeId, path);
            // The parent id is read back after MakeDirectories, so it points at the directory that
            // now exists. An empty directory path gives the volume id.
            long directoryId = GetDirectoryId(conn, txn, volumeId, directoryPath);
            int revision = 0;
            // A new entry starts with revision 0, empty code and position 0.
            FileEntry entry = new FileEntry
            {
                Id = fileId,
                ParentId = directoryId,
                Name = fileName,
                ModifiedAt = timestamp,
                Revision = revision,
                Code = "",
                Position = 0,
                Kind = kind
            };
            _database.Pages.InsertNode(conn, txn, entry);
        }
    }

    /**
        Moves the file at path \a sourcePath in the volume \a volumeId to the path \a targetPath, 
        taking its blocks and file indexes along.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void MoveFile(DBConn conn, DBTxn txn, long volumeId, string[] sourcePath, string[] targetPath, long timestamp)
    {
        if (sourcePath.Length == 0 || targetPath.Length == 0)
        {
            throw new Exception("Argument cannot be empty.");
        }
        long sourceId = _store.AllocateSequenceValue(volumeId, sourcePath);
        long targetId = _store.AllocateSequenceValue(volumeId, targetPath);
        if (targetId == sourceId)
        {
            return; // Being moved to same location
        }
        FileEntry sourceEntry = _database.Pages.FindNodeById(conn, txn, sourceId);
        FileEntry targetEntry = _database.Pages.FindNodeById(conn, txn, targetId);
        // This check follows the same-location test and both lookups, so a -2 source id returns
        // quietly, whatever the lookups found.
        if (sourceId == -2L)
        {
            return; // Nothing to move.
        }
        if (sourceEntry == null)
        {
            throw new Exception("Node cannot be null2");
        }
        if (targetEntry != null)
        {
            throw new Exception("Node being copied cannot exist at the new location");
        }
        string[] targetParentPath = targetPath.Take(targetPath.Count() - 1).ToArray();
        long targetParentId = _store.AllocateSequenceValue(volumeId, targetParentPath);
        FileEntry movedEntry;
        // Parent directories are created only when the parent path yields a non-negative id, and
        // they inherit the file's kind.
        if (targetParentId >= 0)
        {
            VfsKind kind = sourceEntry.Kind;
            MakeDirectories(conn, txn, volumeId, targetParentPath, timestamp, kind);
        }
        // The entry keeps the source's timestamp, revision, code, position and kind. Only its id,
        // parent and name change.
        movedEntry = new FileEntry
        {
            Id = targetId,
            ParentId = targetParentId,
            Name = targetPath[targetPath.Length - 1],
            ModifiedAt = sourceEntry.ModifiedAt,
            Revision = sourceEntry.Revision,
            Code = sourceEntry.Code,
            Position = sourceEntry.Position,
            Kind = sourceEntry.Kind
        };
        // The row is updated in place at the source id with the new id, parent and name, so the
        // file is not deleted and reinserted.
        _database.Pages.UpdateNode(conn, txn, sourceId, movedEntry);
        // The blob mounts and index links recorded under the old id are re-pointed to the new id,
        // so data and indexes follow the file.
        _database.Blobs.SetMountOffset(conn, txn, targetId, sourceId);
        _database.Sequences.UpdateLink(conn, txn, sourceId, targetId);
    }

    /**
        Delete the file at path \a path in volume \a volumeId.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DeleteFile(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        if (path.Length == 0)
        {
            throw new Exception("Expected path of at least 1 element!");
        }
        // A missing file is not an error here: DeleteFile returns without doing anything.
        long fileId = GetFileId(conn, txn, volumeId, path);
        if (fileId != -2L)
        {
            _database.Pages.DeleteNode(conn, txn, fileId);
        }
    }

    /**
        Get the node id of the directory at path \a path from volume \a volumeId.
    */
    public long GetDirectoryId(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        // An empty path names the volume root, so the volume id itself is returned. This is why
        // ListDirectories and ListFiles with an empty path list the top level.
        if (path.Length == 0)
        {
            return volumeId;
        }
        long nodeId = _store.AllocateSequenceValue(volumeId, path);
        FileNode node = _database.Records.GetNode(conn, txn, nodeId);
        if (node == null) // Doesn't exist
        {
            return -2L;
        }
        return node.Id;
    }

    /**
        Deletes the directory at path \a path from volume \a volumeId together with its subdirectories.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DeleteDirectory(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        if (path.Length == 0)
        {
            throw new Exception("Argument cannot be empty.");
        }
        long directoryId = GetDirectoryId(conn, txn, volumeId, path);
        DeleteDirectoryTree(conn, txn, directoryId, volumeId, path);
    }

    /// <summary>
    /// Recursion stops at a negative id, so a missing directory or a -2 child makes this a no-op.
    /// Children are deleted before their parent, so no child row is left pointing at a deleted
    /// parent.
    /// </summary>
    private void DeleteDirectoryTree(DBConn conn, DBTxn txn, long directoryId, long volumeId, string[] path)
    {
        if (directoryId >= 0)
        {
            // GetChildDirectories also deletes this directory's file entries, so files go along
            // with the directory tree.
            EmptyRecord[] children = GetChildDirectories(conn, txn, directoryId, path);
            if (children.Length != 0)
            {
                foreach (EmptyRecord child in children)
                {
                    // Each child record carries its own full path in Tags, which is resolved back
                    // to an id before recursing.
                    long childId = GetDirectoryId(conn, txn, volumeId, child.Tags);
                    DeleteDirectoryTree(conn, txn, childId, volumeId, child.Tags);
                }
            }
            _database.Records.DeleteNode(conn, txn, directoryId);
        }
    }

    /**
        Gets all the child directories of the directory \a directoryId at the path \a path.
    */
    public EmptyRecord[] GetChildDirectories(DBConn conn, DBTxn txn, long directoryId, string[] path)
    {
        // Calling this method has a side effect: every file entry under directoryId is deleted
        // from Pages before the child directories are listed. ListDirectories queries ListPaths
        // directly and avoids that deletion.
        _database.Pages.DeleteChildNodes(conn, txn, directoryId); // Hook to allow custom or initial node repair before anything is allowed to query the (possibly destroyed) node.
        return _database.Records.ListPaths(conn, txn, directoryId, path);
    }

    /**
        Gets the node id for a file at path \a path of volume \a volumeId.
    */
    public long GetFileId(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        // Unlike GetDirectoryId, an empty path does not resolve to the root here. No file can sit
        // at the root path itself, so it reports not found.
        if (path.Length == 0)
        {
            return -2L; // It refers to the volume root itself
        }
        long nodeId = _store.AllocateSequenceValue(volumeId, path);
        FileEntry entry = _database.Pages.FindNodeById(conn, txn, nodeId);
        if (entry == null) // Doesn't exist
        {
            return -2L;
        }
        return entry.Id;
    }

    /**
        Retrieves all directories at path \a path for volume \a volumeId.
    */
    public EmptyRecord[] ListDirectories(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        EmptyRecord[] directories = Array.Empty<EmptyRecord>();
        long directoryId = GetDirectoryId(conn, txn, volumeId, path);
        // A missing directory gives an empty array, not null or an exception.
        if (directoryId != -2L)
        {
            directories = _database.Records.ListPaths(conn, txn, directoryId, path);
        }
        return directories;
    }

    /**
        Retrieves all files at path \a path for volume \a volumeId.
    */
    public EntryRecord[] ListFiles(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        EntryRecord[] files = Array.Empty<EntryRecord>();
        long directoryId = GetDirectoryId(conn, txn, volumeId, path);
        // As with directories, a missing directory gives an empty array, and an empty path lists
        // files directly under the volume root.
        if (directoryId != -2L)
        {
            files = _database.Pages.ListDirectoryEntries(conn, txn, directoryId, path);
        }
        return files;
    }

    /**
        Updates the file at path \a path in volume \a volumeId.
        If \a indexes isn't null then all current file indexes will be replaced with the new file indexes supplied;
        an empty array frees all of them.
        \a code replaces the file's code unless it is null, \a position replaces its position unless it is -1.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetFileData(DBConn conn, DBTxn txn, CachedRecord[] indexes, string code, long volumeId, string[] path, long position)
    {
        if (path.Length == 0)
        {
            throw new Exception("Expected non empty array: s");
        }
        long fileId = GetFileId(conn, txn, volumeId, path);
        // Unlike DeleteFile, updating a missing file throws.
        if (fileId == -2L)
        {
            throw new Exception("Failed to find attribute to set.");
        }
        // count is the 1-based position of the index being processed. The check below uses it to
        // require that an active index comes last.
        long count = 0L;
        if (indexes != null)
        {
            foreach (CachedRecord index in indexes)
            {
                count++;
                // An index with zero Attempts is rejected. Rows written for earlier indexes in the
                // same call stay in the transaction.
                if (index.Attempts == 0)
                {
                    throw new Exception("Empty file nodes are not allowed.");
                }
                // An existing record for this file and Expiry decides the path: none (-2) inserts
                // a new record, otherwise a link is inserted for the record that is already there.
                long recordId = _database.Sequences.FindRecordId(conn, txn, fileId, index.Expiry);
                SummaryRecord record = new SummaryRecord
                {
                    Stamp = recordId,
                    Total = fileId,
                    Modified = index.Expiry,
                    Revision = index.Attempts,
                    Name = index.Label
                };
                if (recordId == -2L)
                {
                    _database.Sequences.InsertRecord(conn, txn, record);
                }
                else
                {
                    _database.Sequences.InsertLink(conn, txn, record);
                }
                // An active index removes the file's links for its Expiry and must be the last
                // element. With three indexes and the second one active, count is 2 against a
                // length of 3, so the call throws.
                if (index.IsActive)
                {
                    _database.Sequences.RemoveLinks(conn, txn, fileId, index.Expiry);
                    if (count != indexes.Length)
                    {
                        throw new Exception("Unexpected file index during key replacement");
                    }
                }
            }
            // An empty array, as opposed to null, removes the file's links by calling RemoveLinks
            // with an Expiry of 0.
            if (indexes.Length == 0)
            {
                _database.Sequences.RemoveLinks(conn, txn, fileId, 0L);
            }
        }
        // The entry is reloaded after the index writes, and null code or position -1 leave those
        // fields unchanged. The row is written back even when neither changes.
        FileEntry entry = _database.Pages.FindNodeById(conn, txn, fileId);
        if (code != null)
        {
            entry.Code = code;
        }
        if (position != -1L)
        {
            entry.Position = position;
        }
        _database.Pages.UpdateNode(conn, txn, fileId, entry);
    }

    /**
        Gets all the file indexes of the file at path \a path in volume \a volumeId.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public CachedRecord[] GetFileIndexes(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        if (path.Length == 0)
        {
            throw new Exception("Expected non empty array: s");
        }
        long fileId = GetFileId(conn, txn, volumeId, path);
        if (fileId == -2L)
        {
            throw new Exception("Failed to find attribute to get files for.");
        }
        return _database.Sequences.LoadRecords(conn, txn, fileId);
    }

    /**
        Sets the mode \a mode of the node at path \a path from volume \a volumeId.
        If \a forDirectory is true the directory at the path is updated, otherwise the file at the path.
    */
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetMode(DBConn conn, DBTxn txn, long volumeId, string[] path, long mode, bool forDirectory)
    {
        if (path.Length == 0)
        {
            throw new Exception("Empty path not supported.");
        }
        if (forDirectory)
        {
            long directoryId = GetDirectoryId(conn, txn, volumeId, path);
            // A directory is updated only when it resolves to a non-negative id. For a file,
            // anything other than -2 counts as found.
            if (directoryId >= 0)
            {
                // The mode value goes to MoveNode for directories and to ReparentNode for files,
                // keyed by the node id.
                _database.Records.MoveNode(conn, txn, directoryId, mode);
            }
        }
        else
        {
            long fileId = GetFileId(conn, txn, volumeId, path);
            if (fileId != -2L)
            {
                _database.Pages.ReparentNode(conn, txn, fileId, mode);
            }
        }
    }

    /**
        Gets the directory at path \a path of volume \a volumeId.
    */
    public EmptyRecord GetDirectory(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        // A missing directory returns null rather than throwing.
        long nodeId = _store.AllocateSequenceValue(volumeId, path);
        FileNode node = _database.Records.GetNode(conn, txn, nodeId);
        if (node == null)
        {
            return null;
        }
        // The record's Id carries the node's ModifiedAt timestamp, not its node id.
        return new EmptyRecord
        {
            Tags = path,
            Id = node.ModifiedAt
        };
    }

    /**
        Retrieves the file at path \a path, including all its file indexes, from volume \a volumeId.
    */
    public EntryRecord GetFile(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        // A missing file returns null. For a found file, ModifiedAt maps to Id, Code to Label,
        // Position to Timestamp and Revision to Version.
        long nodeId = _store.AllocateSequenceValue(volumeId, path);
        FileEntry entry = _database.Pages.FindNodeById(conn, txn, nodeId);
        if (entry == null)
        {
            return null;
        }
        return new EntryRecord
        {
            Tags = path,
            Id = entry.ModifiedAt,
            Label = entry.Code,
            Items = GetFileIndexes(conn, txn, volumeId, path),
            Timestamp = entry.Position,
            Version = entry.Revision
        };
    }

    /**
        Deletes the attribute \a attribute, at the file \a path of volume \a volumeId.
    */
    public void RemoveAttribute(DBConn conn, DBTxn txn, long volumeId, string[] path, long attribute)
    {
        // No existence check is made here: a missing file yields -2, which is passed straight to
        // UpdateNodeLink.
        long fileId = GetFileId(conn, txn, volumeId, path);
        _database.Pages.UpdateNodeLink(conn, txn, fileId, attribute);
    }

    /**
        Retrieves the first file, falling back to the first file of volume \a volumeId.
    */
    public EntryRecord GetFirstFile(DBConn conn, DBTxn txn, long volumeId)
    {
        // Entries of kind 1 are searched across all parents first. Only when none exist is the
        // search narrowed to entries whose parent is the volume id.
        List<FileEntry> entries = _database.Pages.FindNodesByKind(conn, txn, 1);
        if (entries.Count == 0)
        {
            entries = _database.Pages.FindNodesByKindAndParent(conn, txn, 1, volumeId);
        }
        if (entries.Count == 0)
        {
            return null;
        }
        EntryRecord record = new EntryRecord();
        // The chosen entry is the first one returned by the query, and the reported path is
        // rebuilt by walking up its parents.
        FileEntry entry = entries.First();
        record.Tags = BuildPath(conn, txn, entry);
        record.Label = entry.Code;
        record.Id = entry.ModifiedAt;
        record.Timestamp = entry.Position;
        record.Version = entry.Revision;
        return record;
    }

    /// <summary>
    /// Builds a file's full path by following ParentId through the Records table until a negative
    /// id. Names are gathered leaf first and then reversed, e.g. c under b under a gives [c, b, a],
    /// which becomes [a, b, c].
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private string[] BuildPath(DBConn conn, DBTxn txn, FileEntry entry)
    {
        List<string> names = new List<string>();
        names.Add(entry.Name);
        long parentId = entry.ParentId;
        while (parentId >= 0)
        {
            FileNode node = _database.Records.GetNode(conn, txn, parentId);
            if (node == null)
            {
                // A non-negative parent id with no row means the chain is cut, so the walk throws
                // instead of returning a partial path.
                throw new Exception("Broken tree!");
            }
            names.Add(node.Name);
            parentId = node.ParentId;
        }
        names.Reverse();
        return names.ToArray();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetBlobs(DBConn conn, DBTxn txn, long volumeId, string[] path, MetricsSnapshot[] blobs)
    {
        if (path.Length == 0)
        {
            throw new Exception("Argument cannot be empty.");
        }
        long fileId = GetFileId(conn, txn, volumeId, path);
        if (fileId == -2)
        {
            throw new Exception("Invalid argument");
        }
        // Each snapshot is saved as one mount of the file, keyed by its Index with Total as the
        // stored value. A snapshot whose Index already exists is handled by SaveMount.
        foreach (MetricsSnapshot blob in blobs)
        {
            _database.Blobs.SaveMount(conn, txn, fileId, blob.Index, blob.Total);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal MetricsSnapshot[] GetBlobs(DBConn conn, DBTxn txn, long volumeId, string[] path)
    {
        if (path.Length == 0)
        {
            throw new Exception("Expected non empty path");
        }
        long fileId = GetFileId(conn, txn, volumeId, path);
        if (fileId == -2L)
        {
            throw new Exception("Expected non empty path");
        }
        // This reverses SetBlobs: each mount's Index and Sequence become a snapshot's Index and
        // Total, in the order ListMounts returns them.
        List<PageSequence> entries = _database.Blobs.ListMounts(conn, txn, fileId);
        MetricsSnapshot[] blobs = new MetricsSnapshot[entries.Count];
        for (int i = 0; i < blobs.Length; i++)
        {
            MetricsSnapshot blob = new MetricsSnapshot
            {
                Index = entries[i].Index,
                Total = entries[i].Sequence
            };
            blobs[i] = blob;
        }
        return blobs;
    }

    public List<FileEntry> GetAllEntries(DBConn conn, DBTxn txn, FileStoreRepository repository)
    {
        // The result of the first query is followed by that of the second, in one list.
        List<FileEntry> entries = _database.Pages.FindAllNodes(conn, txn);
        List<FileEntry> remaining = _database.Pages.LoadEveryNode(conn, txn);
        entries.AddRange(remaining);
        return entries;
    }

    public List<LinkRecord> GetLinks(DBConn conn, DBTxn txn)
    {
        // When there are no directory ids this returns null, not an empty list, so callers must
        // check for null.
        List<long> ids = _database.Records.ListAllIds(conn, txn);
        if (ids.Count == 0)
        {
            return null;
        }
        List<LinkRecord> links = new List<LinkRecord>();
        foreach (long id in ids)
        {
            (long volume, string[] path) = _store.GetSequenceNamesWithId(id);
            FileNode node = _database.Records.GetNode(conn, txn, id);
            string volumeName = _buffer.GetRepositoryUrl(volume);
            LinkRecord link = new LinkRecord
            {
                Name = volumeName,
                Tags = path.ToList(),
                End = node.ModifiedAt
            };
            links.Add(link);
        }
        return links;
    }

    public List<FolderNode> GetFolders(DBConn conn, DBTxn txn)
    {
        // Like GetLinks, this returns null when there are none. It lists the ids reported as
        // orphans by name and path only, without reading their rows.
        List<long> ids = _database.Records.ListOrphanIds(conn, txn);
        if (ids.Count == 0)
        {
            return null;
        }
        List<FolderNode> folders = new List<FolderNode>();
        foreach (long id in ids)
        {
            (long volume, string[] path) = _store.GetSequenceNamesWithId(id);
            string volumeName = _buffer.GetRepositoryUrl(volume);
            FolderNode folder = new FolderNode
            {
                Name = volumeName,
                Tags = path.ToList()
            };
            folders.Add(folder);
        }
        return folders;
    }
}
