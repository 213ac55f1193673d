using System.IO;

/// <summary>
/// Image bytes an ImageSource reads through CreateStream, a fresh stream each time.
/// </summary>
internal class BackgroundImageHolder
{
    public byte[] Data;

    public Stream CreateStream()
    {
        return new MemoryStream(Data);
    }
}
