using System;

/// <summary>
/// Plain images made in code.
/// </summary>
internal static class ColorUtil
{
    /// <summary>
    /// A one-pixel image of the colour (channels 0-255) as a 24-bit BMP file; stretched, it fills a view.
    /// </summary>
    internal static byte[] CreateSolidImage(int r, int g, int b)
    {
        var bmp = new byte[58];
        bmp[0] = (byte)'B';
        bmp[1] = (byte)'M';
        BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
        bmp[10] = 54; // pixel data offset
        bmp[14] = 40; // info header size
        bmp[18] = 1; // width
        bmp[22] = 1; // height
        bmp[26] = 1; // planes
        bmp[28] = 24; // bits per pixel
        bmp[34] = 4; // pixel data size: one row padded to 4 bytes
        // A pixel is stored blue, green, red.
        bmp[54] = (byte)b;
        bmp[55] = (byte)g;
        bmp[56] = (byte)r;
        return bmp;
    }
}
