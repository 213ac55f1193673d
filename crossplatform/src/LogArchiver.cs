/*
 * Keeps the local logs folder bounded and packages it for export. Plain-text logs other than the
 * file the logger is writing are gzip-compressed in place, and their originals are deleted. The
 * oldest .gz files are then removed until their combined size drops below a per-platform cap. A
 * background loop runs that pass once after a startup delay and afterwards deletes old "*_*.txt"
 * files every hour. CreateArchive runs both cleanup steps, then zips error.txt, the current log
 * and every remaining .gz file, and returns the zip's path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using syrinex.logger;
using syrinex.platform;

internal class LogArchiver {
    private DbBackedSettings settings;
    public LogArchiver(DbBackedSettings a) {
        settings = a;
    }
    /// <summary>
    /// Cap in bytes on the combined size of the .gz files: 10 MiB (10,485,760) on iOS and Android,
    /// and 100 MiB (104,857,600) on every other platform kind.
    /// </summary>
    private long GetMaxTotalLogSize() {
        if (syrinex.platform.PlatformSupport.CurrentPlatformKind == syrinex.platform.PlatformKind.IOS ||
            syrinex.platform.PlatformSupport.CurrentPlatformKind == syrinex.platform.PlatformKind.ANDROID) {
            return 10 * 1024 * 1024;
        } else {
            return 100 * 1024 * 1024;
        }
    }
    /// <summary>
    /// Does not return in normal operation, so it ties up its caller. It waits 150,000 ms (2.5
    /// minutes), runs one compress-and-prune pass, and then calls DeleteOldLogs every 3,600,000 ms
    /// (one hour). Any exception ends the loop after being logged, and no later maintenance runs
    /// from this call.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void RunMaintenanceLoop() {
        System.Threading.Thread.Sleep(150000);
        long logsMaxTotalSize = GetMaxTotalLogSize();
        string logPrefix = Logger.GetLogPrefix();
        try {
            Logger.Info3(logPrefix, "메모리 로그 상태관리 정보: 로그파일 최대 총 크기(byte)");
            CompressAndPruneLogs(logsMaxTotalSize);
            Logger.Info3(logPrefix, $"Logger 초기화 완료");
            while (true) {
                DeleteOldLogs();
                Thread.Sleep(3600 * 1000);
            }
        } catch (Exception ex) {
            Logger.error(logPrefix, $"Memory log initialize 실패.", ex);
        }
    }
    /// <summary>
    /// Invariant-culture sorting puts Logger's "lcf-" names in chronological order, because their
    /// date and time are zero-padded to a fixed width. An original is deleted only after all three
    /// streams are disposed, so a failing copy throws and leaves the .txt in place. A partial .gz
    /// left behind is removed by the File.Exists branch on the next pass and rebuilt.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CompressAndPruneLogs(long logsMaxTotalSize) {
        Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        Stopwatch compressionSw = System.Diagnostics.Stopwatch.StartNew();
        string logPrefix = Logger.GetLogPrefix();

        // 참고: 정렬 case sensitive 여부는 OS 에 따라 다를 수 있는 듯... 여기서는 대소문자만 달라도 다른 문자로 취급하도록 함.
        string logsDir = Path.Combine(PlatformSupport.LocalAppDataFolder, "logs");
        string[] logFilePaths = Directory.GetFiles(logsDir, "*.txt", SearchOption.TopDirectoryOnly);
        Array.Sort(logFilePaths, StringComparer.InvariantCulture);

        // *.txt 파일 압축하기
        string currentLogFileName = Logger.GetCurrentLogFile();
        for (var fileIndex = 0; fileIndex < logFilePaths.Length; fileIndex++) {
            FileInfo logFileInfo = new FileInfo(logFilePaths[fileIndex]);

            string srcFileName = logFileInfo.Name;
            string dstFileName = srcFileName + ".gz";
            string dstFilePath = Path.Combine(logsDir, dstFileName);
            // Ordinal match against Logger's current name, so the open session file is never
            // compressed. If Logger was never initialized, the name is null and no file is
            // skipped.
            bool isCurrentFile = srcFileName.Equals(currentLogFileName, StringComparison.Ordinal);
            if (isCurrentFile) continue;

            if (File.Exists(dstFilePath)) {
                Logger.error(logPrefix, $"logs/{srcFileName} 를 압축하려 하는데, 대상 파일 logs/{dstFileName} 가 이미 존재합니다. 원래 있던 파일을 삭제합니다: {dstFilePath}");
                File.Delete(dstFilePath);
            }
            Logger.Info3(logPrefix, $"logs/{srcFileName} 를 압축합니다. logs/{dstFileName}");

            compressionSw.Restart();
            using (var srcFileStream = new FileStream(logFileInfo.FullName, FileMode.Open, FileAccess.Read)) {
                using (var dstFileStream = File.Create(dstFilePath)) {
                    using (var compressionStream = new GZipStream(dstFileStream, CompressionLevel.Optimal)) {
                        srcFileStream.CopyTo(compressionStream);
                    }
                }
            }
            compressionSw.Stop();

            Logger.Info3(logPrefix, $"로그파일 압축 완료. (압축되기 전 크기={logFileInfo.Length}, 압축하는데 소요된 시간(ms)={compressionSw.ElapsedMilliseconds}, 압축하기 전 로그파일: {logFileInfo.FullName})");
            File.Delete(logFileInfo.FullName);
            Logger.Info3(logPrefix, $"logs/{srcFileName} 를 압축해서 logs/{dstFileName} 가 됐습니다.");
        }

        var zipFilePaths = Directory.GetFiles(logsDir, "*.gz", SearchOption.TopDirectoryOnly);
        long[] zipFileLengths = new long[zipFilePaths.Length];
        long totalZipLength = 0;
        for (int i = 0; i < zipFilePaths.Length; i++) {
            FileInfo fileInfo = new FileInfo(zipFilePaths[i]);
            long fileLength = fileInfo.Length;
            zipFileLengths[i] = fileLength;
            totalZipLength += fileLength;
        }

        // logs/*.gz 파일들의 총 크기가 logsMaxTotalSize 미만이면, 디스크에서 지울 파일은 없다.
        while (true) {
            // Below the cap, the loop returns on its first iteration and nothing is deleted; at or
            // above it, break moves on to pruning. Example on mobile: 9,000,000 bytes of .gz
            // stays, while 12,000,000 bytes starts deletion.
            if (totalZipLength >= logsMaxTotalSize) break;

            sw.Stop();
            Logger.Info3(logPrefix, $"지울 로그 파일이 없습니다. 압축 로그 파일의 갯수={zipFilePaths.Length}, 압축 로그 파일들의 총 크기(byte)={totalZipLength}, 최대 총 크기(byte)={logsMaxTotalSize}, 지우지 못한 파일: 없음");
            Logger.Info3(logPrefix, $"CompressAndPruneLogs(), 소요시간(ms)={sw.ElapsedMilliseconds}");
            return;
        }

        // Sorting happens after the sizes are collected, so the sizes are reordered together with
        // the paths and zipFileLengths[i] stays matched to zipFilePaths[i].
        Array.Sort(zipFilePaths, zipFileLengths, StringComparer.InvariantCulture);

        // Deletes oldest first and stops once the total is below the cap. Example: cap 10,485,760
        // with five 3,000,000-byte files (15,000,000 in total). Index 0 leaves 12,000,000, and
        // index 1 leaves 9,000,000, which is under the cap, so 5 - 1 - 1 = 3 files are kept.
        for (int i = 0; i < zipFilePaths.Length; i++) {
            string zipFilePath = zipFilePaths[i];
            long zipFileLength = zipFileLengths[i];

            Logger.Info3(logPrefix, $"오래된 로그파일 '{zipFilePath}' 를 디스크에서 지웁니다. 크기(byte)={zipFileLength}");
            File.Delete(zipFilePath);
            totalZipLength -= zipFileLength;

            if (totalZipLength < logsMaxTotalSize) {
                sw.Stop();

                int notDeletedFileCount = zipFilePaths.Length - i - 1;
                Logger.Info3(logPrefix, $"로그 파일 총 크기({totalZipLength} byte) 가 설정된 상한치({logsMaxTotalSize} byte)보다 작으므로, 오래된 로그파일들을 그만 지웁니다. 지우지 못한 파일: {notDeletedFileCount}개");
                Logger.Info3(logPrefix, $"CompressAndPruneLogs(), 소요시간(ms)={sw.ElapsedMilliseconds}");
                return;
            }

            Logger.Info3(logPrefix, $"로그 파일 총 크기({totalZipLength} byte) 가 설정된 상한치({logsMaxTotalSize} byte)보다 크므로, 더 지울 로그파일 대상을 찾습니다.");
        }

        sw.Stop();
        Logger.Info3(logPrefix, $"CompressAndPruneLogs(), 소요시간(ms)={sw.ElapsedMilliseconds}");
    }

    /// <summary>
    /// The cutoff is computed from local time at each call. Every matching file is logged whether
    /// it is kept or deleted. An exception from File.Delete propagates to the caller, which in
    /// RunMaintenanceLoop ends the loop.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DeleteOldLogs() {
        // 지우려 하는 것의 creation time 이 deletionBaseTime 이전이면 삭제
        // Disk read i/o 를 줄이기 위해, 파일 이름 규칙도 준다.

        string logPrefix = Logger.GetLogPrefix();

        DateTime deletionBaseTime = DateTime.Now.AddHours(-12);
        var filePaths = Directory.GetFiles(Path.Combine(PlatformSupport.LocalAppDataFolder, "logs"), "*_*.txt", SearchOption.TopDirectoryOnly);
        foreach (string filePath in filePaths) {
            DateTime creationTime = File.GetCreationTime(filePath);
            if (creationTime.Ticks < deletionBaseTime.Ticks) {
                Logger.Info3(logPrefix, $"조건에 맞는 로그파일 '{filePath}' 를 디스크에서 지웁니다. CreationTime: {creationTime}");
                File.Delete(filePath);
            } else {
                Logger.Info3(logPrefix, $"조건에 맞는 로그파일 '{filePath}' 를 디스크에서 지우지 않습니다. CreationTime: {creationTime}");
            }
        }
    }

    /// <summary>
    /// Cleans up before zipping, so the archive holds what is left after the hourly deletion and a
    /// full compress-and-prune pass.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal string CreateArchive(DateTime dt) {
        DeleteOldLogs();

        long logsMaxTotalSize = GetMaxTotalLogSize();
        CompressAndPruneLogs(logsMaxTotalSize);

        // Uses hour precision, so for a dt at 14:xx the name ends in "14.zip", and a second call
        // in the same hour takes the branch below. The .zip extension keeps the archive out of the
        // "*.txt" and "*.gz" scans.
        string archiveName = "logs_" + dt.ToString("yyyyMMddHH") + ".zip";
        string archivePath = Path.Combine(PlatformSupport.LocalAppDataFolder, "logs", archiveName);
        if (File.Exists(archivePath)) {
            // A name clash within the same hour switches to millisecond precision and to the
            // logs_archive folder; that folder is created here if missing.
            archiveName = "logs_" + dt.ToString("yyyyMMddHHmmssfff") + ".zip";
            archivePath = Path.Combine(PlatformSupport.LocalAppDataFolder, "logs_archive", archiveName);
            Directory.CreateDirectory(Path.Combine(PlatformSupport.LocalAppDataFolder, "logs_archive"));
        }

        var filePaths = new List<string>();
        // 압축되지 않은 raw 파일들
        string logsDir = Path.Combine(PlatformSupport.LocalAppDataFolder, "logs");
        filePaths.Add(Path.Combine(logsDir, "error.txt"));
        string currentLogFileName = Logger.GetCurrentLogFile();
        // Requires Logger.Initialize to have run: with a null current name, Path.Combine throws
        // ArgumentNullException. CreateEntryFromFile throws if either raw file is missing.
        filePaths.Add(Path.Combine(logsDir, currentLogFileName));

        // 압축된 파일들
        string[] compressedFilePaths = Directory.GetFiles(logsDir, "*.gz", SearchOption.TopDirectoryOnly);
        Array.Sort(compressedFilePaths, StringComparer.InvariantCulture);
        Array.Reverse(compressedFilePaths);
        filePaths.AddRange(compressedFilePaths);
        using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create)) {
            foreach (var filePath in filePaths) {
                var entryName = Path.GetFileName(filePath);
                // Entries ending in ".txt" are stored without compression; all others, the .gz
                // files, use Optimal.
                var compressionLevel = entryName.EndsWith(".txt", StringComparison.Ordinal) ? CompressionLevel.NoCompression : CompressionLevel.Optimal;
                archive.CreateEntryFromFile(filePath, entryName, compressionLevel);
            }
        }
        return archivePath;
    }
}
