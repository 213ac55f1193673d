/*
 * Wraps one FileInfo as a VfsFile tied to a repo, mapping each interface member directly onto
 * local disk operations. Every member that reports disk state calls Refresh first, because
 * FileInfo caches attributes from its first read and would otherwise report stale existence, size
 * or times. Streams, copies, moves and deletes all work through the full path, so the wrapper
 * holds no open handles and Dispose has nothing to release.
 */
using System;
using System.IO;

namespace syrinex.vfs
{
    public class VfsDefaultFileImpl : VfsFile
    {
        private readonly long repoId;
        private readonly FileInfo fi;

        public VfsDefaultFileImpl(long repoId, FileInfo fi)
        {
            this.repoId = repoId;
            this.fi = fi;
        }

        public long RepoId => repoId;
        public string Name => fi.Name;
        public string FullName => fi.FullName;
        public VfsKind Kind => kind;

        public string Descriptor => "";

        public bool Exists
        {
            get
            {
                fi.Refresh();
                return fi.Exists;
            }
        }

        public bool FileOrDirExists
        {
            get
            {
                fi.Refresh();
                // A path that names a directory rather than a file still counts as existing here,
                // unlike Exists.
                return fi.Exists || Directory.Exists(fi.FullName);
            }
        }

        public long LastWriteUnixTime
        {
            get
            {
                fi.Refresh();
                return UnixTime.ToUnixSeconds(fi.LastWriteTimeUtc.Ticks);
            }
            set
            {
                // Write and access times get the same instant; the FileInfo setters throw if the
                // file does not exist.
                DateTime jvt = UnixTime.FromUnixSeconds(value);
                fi.LastWriteTimeUtc = jvt;
                //probably best to do this right after creating and/or first writing to a file
                //but we have no such knowlege in the VFS interface
                fi.LastAccessTimeUtc = jvt; 
            }
        }

        public long Length
        {
            get
            {
                fi.Refresh();
                return fi.Length;
            }
        }

        public Stream GetReadStream()
        {
            // ReadWrite sharing lets other handles keep reading or writing the file while this
            // stream is open.
            return new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public Stream GetWriteStream()
        {
            // OpenOrCreate does not truncate, so writing starts at offset zero over any existing
            // bytes.
            return new FileStream(fi.FullName, FileMode.OpenOrCreate, FileAccess.Write);
        }

        public void CopyFrom(string srcPath, bool overwrite)
        {
            FileInfo st = new FileInfo(srcPath);
            // CopyTo throws if the target already exists and overwrite is false.
            st.CopyTo(fi.FullName, overwrite);
        }

        public void MoveFrom(string srcPath)
        {
            FileInfo st = new FileInfo(srcPath);
            // MoveTo throws if the target already exists.
            st.MoveTo(fi.FullName);
        }

        public void DeleteFile()
        {
            fi.Delete();
        }

        public void Dispose()
        {
            //nothing to do
        }

        internal static readonly VfsKind kind = VfsKind.DEFAULT;

        internal static readonly string encodedText = TestObfuscation.O<string>("zzzqB4ohrt0");
    }
}
