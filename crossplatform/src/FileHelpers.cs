using System;
using System.IO;

/// <summary>
/// Chunk reads for ChunkUploader: a chunk's bytes at its offset, and their hash as ChunkRepairer labels chunks
/// (SHA-256, lower-case hex).
/// </summary>
internal static class FileHelpers
{
    /// <summary>Reads exactly <paramref name="count"/> bytes at <paramref name="offset"/>; a shorter stream throws.</summary>
    internal static byte[] ReadExact(string prefix, int count, int offset, Stream stream)
    {
        stream.Seek(offset, SeekOrigin.Begin);
        byte[] data = new byte[count];
        int done = 0;
        while (done < count)
        {
            int read = stream.Read(data, done, count - done);
            if (read <= 0)
            {
                throw new EndOfStreamException(prefix + " chunk at " + offset + ": " + done + " of " + count + " bytes");
            }
            done += read;
        }
        return data;
    }

    internal static string ComputeHash(byte[] data)
    {
        ChunkHasher hasher = new ChunkHasher();
        hasher.Update(data, 0u, (uint)data.Length);
        return hasher.GetHexDigest();
    }
}
