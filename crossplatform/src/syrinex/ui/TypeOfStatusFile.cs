/*
 * Status file kinds, numbered from 1, so zero matches none.
 */
namespace syrinex.ui
{
public enum TypeOfStatusFile
{
    completeDownload = 1,
    completeUpload,
    futureDownload,
    pausedDownload,
    pausedUpload,
}
}
