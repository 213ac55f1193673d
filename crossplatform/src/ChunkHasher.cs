using System.Security.Cryptography;
using System.Text;

/// <summary>
/// SHA-256 over the bytes fed to it; the digest is taken once, on the first read.
/// </summary>
internal class ChunkHasher
{
    private readonly IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
    private byte[] digest;

    internal void Update(byte[] data, uint offset, uint count)
    {
        hash.AppendData(data, (int)offset, (int)count);
    }

    internal byte[] GetDigest()
    {
        return digest ?? (digest = hash.GetHashAndReset());
    }

    internal string GetHexDigest()
    {
        var text = new StringBuilder(64);
        foreach (byte b in GetDigest())
        {
            text.Append(b.ToString("x2"));
        }
        return text.ToString();
    }
}
