using System;
using System.Threading;
using System.IO;
using syrinex.logger;
using syrinex.platform;
using syrinex.vfs;

/// <summary>
/// Wraps a VfsFolder whose files are all deleted before first use. Access
/// to files waits until that has been done.
/// </summary>
class TempFolderManager
{
    private VfsFolder folder;

    /// <summary>
    /// If this is true all access to anything is allowed.
    /// </summary>
    private bool writeable = false;

    /// <summary>
    /// Mutex for accessing writeable.
    /// </summary>
    private object writeableMutex = new object();

    /// <summary>
    /// Set if purging the folder failed. Guarded by writeableMutex.
    /// </summary>
    private Exception purgeError = null;

    /// <summary>
    /// Constructor.
    /// </summary>
    public TempFolderManager(VfsFolder fld)
    {
        folder = fld;
    }

    /// <summary>
    /// Returns a VfsFile in the folder. If necessary wait until the
    /// folder is writeable.
    /// </summary>
    internal VfsFile GetFileWhenReady(string path, long offset,
        long? size = null)
    {
        // A null size is shown as "max"; e.g. offset 0 and no size on "a.bin" give
        // "(offset=0,size=max)!a.bin".
        string sizestr = (size == null ? "max" : size.Value.ToString());
        string desc = "(offset=" + offset.ToString() + ",size=" + sizestr + 
            ")" + "!" + path;
        // The descriptor is passed as the single element of a relative path.
        string[] absolute_file = new string[] { desc };
        bool wait_for_open = false;
        while (true) {
            // The flag is only read under the lock; the sleep happens outside it so PurgeStorage
            // can take the lock and set the flag.
            lock (this.writeableMutex) {
                if (this.writeable) {
                    break;
                }
                if (this.purgeError != null) {
                    throw new IOException("Could not open archived file folder",
                        this.purgeError);
                }
            }
            // Logs the wait message once per call, not once per poll.
            if (!wait_for_open) {
                Logger.Info3(Logger.GetLogPrefix(),
                    "Have to wait until archive is open");
                wait_for_open = true;
            }
            // Polls once a second with no timeout; if the purge fails the next poll throws.
            Thread.Sleep(1000);
        }
        if (wait_for_open) {
            Logger.Info3(Logger.GetLogPrefix(), "Archive now open");
        }
        return folder.GetRelativeFile(absolute_file);
    }

    /// <summary>
    /// Delete all files in the folder, then allow access. Also delete the
    /// local folder of cached files.
    /// </summary>
    internal void PurgeStorage()
    {
        try {
            foreach (var file in folder.GetFiles()) {
                file.DeleteFile();
            }
            // The flag is set only after every file is deleted, so no lookup sees a half-purged
            // folder.
            lock (this.writeableMutex) {
                this.writeable = true;
            }
        }
        catch (Exception ex) {
            Logger.error(Logger.GetLogPrefix(),
                "Could not open archived file folder", ex);
            lock (this.writeableMutex) {
                this.purgeError = ex;
            }
        }

        string local_app = Path.Combine(PlatformSupport.LocalAppDataFolder,
            @"arf");
        if (Directory.Exists(local_app)) {
            string log_prefix = Logger.GetLogPrefix();
            Logger.Info3(log_prefix, "Deleting " + local_app +
                " to get rid of cached files");
            // Deletes recursively; any exception here is not caught and reaches the caller.
            Directory.Delete(local_app, true);
            Logger.Info3(log_prefix, "Deleted " + local_app +
                " (and regenerated later)");
        }
    }
}
