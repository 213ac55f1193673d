using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using syrinex.platform;
using syrinex.vfs;

/// <summary>
/// The registry of the repositories (AppServices.FolderLocator): the rows of the repository table (FileStore, read
/// through the file index), loaded by Refresh and answered from memory. A repository's id is its (negative) root.
/// </summary>
internal class ChunkBuffer
{
    private readonly VfsStorage storage;
    private List<VfsEntry> repos = new List<VfsEntry>();

    /// <summary>Raised after every Refresh.</summary>
    internal event EventHandler ListOfRepoChanged;

    internal ChunkBuffer(VfsStorage storage)
    {
        this.storage = storage;
        Refresh();
    }

    /// <summary>Reloads the repository rows, for example after one was added or changed.</summary>
    internal void Refresh()
    {
        SchemaMigrator migrator = storage.GetTransactionRunner();
        List<VfsEntry> rows = null;
        migrator.RunInTransaction((conn, txn) => rows = migrator.Histories.ListAll(conn, txn));
        repos = rows;
        ListOfRepoChanged?.Invoke(this, EventArgs.Empty);
    }

    internal long[] GetRepoIds()
    {
        return repos.Select(r => r.Id).ToArray();
    }

    internal long[] getRepositoryIds(VfsKind kind)
    {
        return repos.Where(r => r.Kind == kind).Select(r => r.Id).ToArray();
    }

    /// <summary>The repository's root folder, or null for an unknown id.</summary>
    internal VfsFolder GetRepositoryFolder(long repoId)
    {
        VfsEntry repo = Find(repoId);
        return repo == null ? null : VfsFactory.MakeRepoRoot(repo.Kind, repo.Id, repo.Path);
    }

    internal string GetDisplayName(long repoId) => Find(repoId)?.Hash;

    /// <summary>The path as stored: relative to the repository parent folder where the platform uses relative paths.</summary>
    internal string GetRepoPath(long repoId) => Find(repoId)?.Path;

    internal string getAbsPath(long repoId)
    {
        string path = GetRepoPath(repoId);
        return path != null && PlatformSupport.UsesRelativeRepoPaths ? Path.Combine(PlatformSupport.RepoParentFolder, path) : path;
    }

    /// <summary>The repository's key on the service.</summary>
    internal string GetRepositoryUrl(long repoId) => Find(repoId)?.Owner;

    internal VfsKind GetVfsKind(long repoId) => Find(repoId)?.Kind ?? VfsKind.DEFAULT;

    internal bool IsEnabled(long repoId) => Find(repoId)?.IsDirectory ?? false;

    internal bool GetConserveMobileData(long repoId) => Find(repoId)?.IsReadOnly ?? false;

    private VfsEntry Find(long repoId)
    {
        return repos.FirstOrDefault(r => r.Id == repoId);
    }
}
