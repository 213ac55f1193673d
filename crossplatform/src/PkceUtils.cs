using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>The PKCE pieces of the web sign-in: random verifiers and states, and the S256 challenge of a verifier.</summary>
internal static class PkceUtils
{
    internal static string GenerateRandomToken(uint byteCount)
    {
        var bytes = new byte[byteCount];
        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
        return ToUrlSafeBase64(bytes);
    }

    internal static byte[] HashAscii(string text)
    {
        using (var sha = SHA256.Create()) return sha.ComputeHash(Encoding.ASCII.GetBytes(text));
    }

    internal static string ToUrlSafeBase64(byte[] bytes)
    {
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
