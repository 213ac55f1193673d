/*
 * Mirrors changes under one root directory into an IVfsStore for a single repository id. Start
 * sets up a recursive FileSystemWatcher, and each of its create, rename, delete and change events
 * turns the full path into segments relative to the root through GetRelativePathParts. Events
 * outside the root are dropped, and the matching store call is then made. Entries already gone
 * from disk when their event arrives are skipped, except deletions, where ResolveIsDirectory
 * decides the kind from disk first and then from the store's records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using syrinex.logger;
using syrinex.vfs;

internal class DirectoryWatcher
{
    private long repoId;

    private DirectoryInfo rootDirectory;

    private FileSystemWatcher watcher;

    private IVfsStore store;

    public DirectoryWatcher(long id, DirectoryInfo directory, IVfsStore vfsStore)
    {
        this.repoId = id;
        this.rootDirectory = directory;
        this.store = vfsStore;
    }

    /// <summary>
    /// Each call creates a fresh watcher. EnableRaisingEvents is set last, so no event arrives
    /// before every handler is attached.
    /// </summary>
    public void Start()
    {
        this.watcher = new FileSystemWatcher();
        this.watcher.Path = this.rootDirectory.FullName;
        this.watcher.IncludeSubdirectories = true;
        // Attribute-only changes are not in the filter, so Changed fires only for name or
        // last-write updates.
        this.watcher.NotifyFilter = (NotifyFilters.DirectoryName | NotifyFilters.FileName | NotifyFilters.LastWrite);
        this.watcher.Created += new FileSystemEventHandler(this.OnCreated);
        this.watcher.Renamed += new RenamedEventHandler(this.OnRenamed);
        this.watcher.Deleted += new FileSystemEventHandler(this.OnDeleted);
        this.watcher.Changed += new FileSystemEventHandler(this.OnChanged);
        this.watcher.EnableRaisingEvents = true;
    }

    private void OnCreated(object sender, FileSystemEventArgs args)
    {
        var parts = this.GetRelativePathParts(args.FullPath);
        var path = parts.Item1;
        // Item2 is true when the path lies outside the root, and the event is then ignored.
        if (parts.Item2)
        {
            return;
        }

        // The entry may already be gone when the event arrives; it is dropped before GetAttributes
        // could throw on the watcher's thread.
        if (!File.Exists(args.FullPath) && !Directory.Exists(args.FullPath))
        {
            return;
        }

        // GetAttributes works for both files and directories, which is why it is used to tell them
        // apart.
        var attributes = File.GetAttributes(args.FullPath);
        if (attributes.HasFlag(FileAttributes.Directory))
        {
            long time = UnixTime.ToUnixSeconds(Directory.GetCreationTimeUtc(args.FullPath));
            this.store.CreateFile(this.repoId, path, time, VfsDefaultFileImpl.kind);
        }
        else
        {
            long fileTime = UnixTime.ToUnixSeconds(File.GetCreationTimeUtc(args.FullPath));
            // The store gets VfsDefaultFileImpl's kind and encoded text, not the file's own
            // content; the time is the creation time in Unix seconds.
            this.store.WriteFile(this.repoId, path, fileTime, VfsDefaultFileImpl.kind, VfsDefaultFileImpl.encodedText);
        }
    }

    private void OnRenamed(object sender, RenamedEventArgs args)
    {
        var oldParts = this.GetRelativePathParts(args.OldFullPath);
        var oldPath = oldParts.Item1;
        var oldOutside = oldParts.Item2;
        var newParts = this.GetRelativePathParts(args.FullPath);
        var newPath = newParts.Item1;
        var newOutside = newParts.Item2;
        // Both ends of a rename must lie under the root, so moving an entry into or out of the
        // watched tree changes nothing in the store.
        if (oldOutside || newOutside)
        {
            return;
        }

        // Attributes are read at the new path, because the old path no longer exists after a
        // rename; an entry already gone from the new path too is dropped.
        if (!File.Exists(args.FullPath) && !Directory.Exists(args.FullPath))
        {
            return;
        }

        var attributes = File.GetAttributes(args.FullPath);
        if (attributes.HasFlag(FileAttributes.Directory))
        {
            long time = UnixTime.ToUnixSeconds(Directory.GetLastWriteTimeUtc(args.FullPath));
            this.store.CopyFile(this.repoId, oldPath, newPath, time);
        }
        else
        {
            long fileTime = UnixTime.ToUnixSeconds(File.GetLastWriteTimeUtc(args.FullPath));
            this.store.MoveFile(this.repoId, oldPath, newPath, fileTime);
        }
    }

    private void OnDeleted(object sender, FileSystemEventArgs args)
    {
        var parts = this.GetRelativePathParts(args.FullPath);
        var path = parts.Item1;
        if (parts.Item2)
        {
            return;
        }

        // The entry is normally already gone from disk, so the kind may have to come from the
        // store; a null result means neither source knows the path and nothing is deleted.
        var isDirectory = this.ResolveIsDirectory(path, new DirectoryInfo(args.FullPath));
        if (isDirectory == true)
        {
            this.store.DeleteFile(this.repoId, path);
        }
        else if (isDirectory == false)
        {
            this.store.DeleteFolder(this.repoId, path);
        }
    }

    private void OnChanged(object sender, FileSystemEventArgs args)
    {
        if (!File.Exists(args.FullPath) && !Directory.Exists(args.FullPath))
        {
            return;
        }

        // Existence and attributes are checked before the root test here, the reverse of the order
        // in OnCreated.
        var attributes = File.GetAttributes(args.FullPath);
        var parts = this.GetRelativePathParts(args.FullPath);
        var path = parts.Item1;
        if (parts.Item2)
        {
            return;
        }

        // Exactly one of the two branches runs, because the Directory flag is either set or not.
        if (attributes.HasFlag(FileAttributes.Directory))
        {
            long time = UnixTime.ToUnixSeconds(Directory.GetLastWriteTimeUtc(args.FullPath));
            this.store.SetReadOnly(this.repoId, path, true, time);
        }

        if (!attributes.HasFlag(FileAttributes.Directory))
        {
            long fileTime = UnixTime.ToUnixSeconds(File.GetLastWriteTimeUtc(args.FullPath));
            this.store.SetReadOnly(this.repoId, path, false, fileTime);
        }
    }

    /// <summary>
    /// Checks in a fixed order: a file on disk gives false, a directory on disk gives true, then a
    /// store file entry gives false and a store directory entry gives true. Both store lookups run
    /// before either result is tested.
    /// </summary>
    private bool? ResolveIsDirectory(string[] path, DirectoryInfo directory)
    {
        var fileExists = File.Exists(directory.FullName);
        if (fileExists)
        {
            return false;
        }

        var directoryExists = directory.Exists;
        if (directory.Exists)
        {
            return true;
        }

        if (!fileExists && !directoryExists)
        {
            var fileEntry = this.store.GetFile(this.repoId, path);
            var directoryEntry = this.store.GetDirectory(this.repoId, path);
            if (fileEntry != null)
            {
                return false;
            }

            if (directoryEntry != null)
            {
                return true;
            }
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public (string[], bool) GetRelativePathParts(string fullPath)
    {
        var names = new List<string>();
        var current = new DirectoryInfo(fullPath);
        // Containment is tested as a substring of the full path; on a miss the result is an empty
        // array flagged true.
        if (!fullPath.Contains(this.rootDirectory.FullName))
        {
            Logger.Info3("<unreadable>", "");
            return (Array.Empty<string>(), true);
        }

        // Walks up through Parent until the full name equals the root's, adding each level's name
        // on the way.
        for (; current.FullName != this.rootDirectory.FullName; current = current.Parent)
        {
            names.Add(current.Name);
        }

        names.Reverse();
        return (names.ToArray(), false);
    }
}
