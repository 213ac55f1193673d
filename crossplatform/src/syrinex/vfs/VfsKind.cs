/*
 * Abstracts files and folders of different backing stores behind VfsFile and VfsFolder, so callers
 * can list, read, write, copy, move and delete them alike. Each item reports its VfsKind, and both
 * interfaces are IDisposable.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace syrinex.vfs
{
/// <summary>
/// DEFAULT is 1, so SIZE is 5 and zero matches no member.
/// </summary>
public enum VfsKind
{
    DEFAULT = 1,
    IOS_PHOTO,
    ANDROID_PHOTO,
    UWP_FILE,
    SIZE
}

    public interface VfsFile : IDisposable
    {
        Boolean Exists { get; }
        String FullName { get; }
        String Name { get; }
        Int64 Length { get; }
        VfsKind Kind { get; }
        /// <summary>
        /// Times are Int64 Unix values, not DateTime.
        /// </summary>
        Int64 LastWriteUnixTime { get; }
        String Descriptor { get; }
        void DeleteFile();
        void MoveFrom(String srcPath);
        void CopyFrom(String srcPath, Boolean overwrite);
        Stream GetReadStream();
        Stream GetWriteStream();
    }

    public interface VfsFolder : IDisposable
    {
        Boolean Exists { get; }
        String FullName { get; }
        String Name { get; }
        VfsKind Kind { get; }
        Int64 LastWriteUnixTime { get; }
        Boolean TryGetPathForBrowsing(out String path);

        IEnumerable<VfsFile> GetFiles();
        IEnumerable<VfsFolder> GetDirectories();
        /// <summary>
        /// Takes the relative location as an array of path segments, not one string.
        /// </summary>
        VfsFile GetRelativeFile(String[] pathAndName);
        VfsFolder GetRelativeDir(String[] pathAndName);
        void DeleteEmptyFolder();
        void TestDeleteFolderRecirsive();
        void CreateEmptyDir();
    }
}
