/// <summary>Hex text of bytes (the password hash, chunk hashes).</summary>
internal static class SslCertificateHelper
{
    internal static string ToHexString(byte[] bytes)
    {
        var hex = new System.Text.StringBuilder(bytes.Length * 2);
        foreach (byte b in bytes) hex.Append(b.ToString("x2"));
        return hex.ToString();
    }
}
