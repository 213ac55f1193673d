/*
 * Wraps a DirectoryInfo as a repo-scoped VfsFolder and hands out child folders and files as
 * further wrappers carrying the same repoId. OpenRepoFolder is the factory entry point registered
 * by VfsFactory; it turns a descriptor into a directory, optionally under a shared parent folder.
 * Relative lookups build paths under this folder's full path, and state queries refresh the cached
 * DirectoryInfo before reading it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using syrinex.platform;

namespace syrinex.vfs
{
    /// <summary>
    /// This is the default implementation for all platforms that represent repos as regular
    /// directories.
    /// When we invented this, it forced us to make relative repo paths work, so we can define
    /// the parent folder as location where all repos should be located or where we want to
    /// put new ones.
    /// </summary>
    public class VfsDefaultFolderImpl : VfsFolder
    {
        private readonly long repoId;
        private readonly DirectoryInfo dir;

        public VfsDefaultFolderImpl(long repoId, DirectoryInfo dir)
        {
            this.repoId = repoId;
            this.dir = dir;
        }

        internal static VfsFolder OpenRepoFolder(long repoId, string descriptor)
        {
            string repoDescriptor = descriptor;
            if(PlatformSupport.UsesRelativeRepoPaths)
            {
                // Path.Combine returns the descriptor unchanged if it is rooted; otherwise parent
                // "/data/repos" and "r1" give "/data/repos/r1".
                repoDescriptor = Path.Combine(PlatformSupport.RepoParentFolder, descriptor);
            }
            DirectoryInfo dir = new DirectoryInfo(repoDescriptor);
            return new VfsDefaultFolderImpl(repoId, dir);
        }

        public long RepoId => repoId;
        public string Name => dir.Name;
        public string FullName => dir.FullName;
        public VfsKind Kind => KIND;
        public bool Exists
        {
            get
            {
                dir.Refresh();
                return dir.Exists;
            }
        }

        public long LastWriteUnixTime
        {
            get
            {
                dir.Refresh();
                return UnixTime.ToUnixSeconds(dir.LastWriteTimeUtc.Ticks);
            }
            set
            {
                DateTime jvt = UnixTime.FromUnixSeconds(value);
                dir.LastWriteTimeUtc = jvt;
                // Access time is set to the same instant as write time, as for files.
                dir.LastAccessTimeUtc = jvt;
            }
        }

        private static readonly VfsKind KIND = VfsKind.DEFAULT;
        /// <summary>
        /// Static and shared by all instances; while it is null, DisplayPath is just FullName.
        /// </summary>
        private static string knownDisplayParentPath = null;

        public string DisplayPath
        {
            get
            {
                string dirPath = FullName;
                string displayPp = knownDisplayParentPath;
                // An ordinal prefix match strips the parent, e.g. parent "/data/" and folder
                // "/data/r1/x" give "r1/x".
                if(displayPp != null && dirPath.StartsWith(displayPp, StringComparison.Ordinal))
                {
                    dirPath = dirPath.Substring(displayPp.Length);
                }
                return dirPath;
            }
        }

        public bool TryGetPathForBrowsing(out string path)
        {
            // Always succeeds, since a plain directory can be browsed at its real path.
            path = dir.FullName;
            return true;
        }


        public IEnumerable<VfsFolder> GetDirectories()
        {
            dir.Refresh();
            // The listing is read once on this call, but each child is wrapped lazily, so
            // enumerating twice creates new wrappers.
            return dir.GetDirectories().Select(di => new VfsDefaultFolderImpl(repoId, di));
        }

        public IEnumerable<VfsFile> GetFiles()
        {
            dir.Refresh();
            return dir.GetFiles().Select(fi => new VfsDefaultFileImpl(repoId, fi));
        }

        public VfsFile GetRelativeFile(params string[] pathAndName)
        {
            // With no parts the folder's own path is used; otherwise folder "/r" and ("a","b.txt")
            // give "/r/a/b.txt" on Unix. The file need not exist.
            string fn = pathAndName.Length == 0
                ? dir.FullName
                : dir.FullName + Path.DirectorySeparatorChar + Path.Combine(pathAndName);
            FileInfo fi = new FileInfo(fn);
            return new VfsDefaultFileImpl(repoId, fi);
        }

        public VfsFolder GetRelativeDir(params string[] pathAndName)
        {
            string fn = pathAndName.Length == 0
                ? dir.FullName
                : dir.FullName + Path.DirectorySeparatorChar + Path.Combine(pathAndName);
            DirectoryInfo sdi = new DirectoryInfo(fn);
            return new VfsDefaultFolderImpl(repoId, sdi);
        }


        public void DeleteEmptyFolder()
        {
            // Throws if the folder still has entries.
            dir.Delete(false);
        }

        public void TestDeleteFolderRecirsive()
        {
            dir.Delete(true);
        }

        public void CreateEmptyDir()
        {
            // Also creates missing parent directories and does nothing if the folder already
            // exists.
            dir.Create();
        }

        public void Dispose()
        {
            //nothing to do
        }
    }
}
