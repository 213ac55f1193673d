/// <summary>
/// The step a certificate request has reached (CertificateManager.SetStep, RecordStore2.InsertStatus); stored as its
/// integer value.
/// </summary>
internal enum SyncOption
{
}
