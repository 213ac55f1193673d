/// <summary>
/// Takes progress values one by one (ByteCollector).
/// </summary>
internal interface IProgressReceiver
{
    void ReportProgress(int value);
}
