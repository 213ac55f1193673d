/// <summary>
/// Why a request registry was shut down (RequestRegistry.Shutdown): its text goes into the failure of every request
/// still waiting.
/// </summary>
internal class CallRecord
{
}
