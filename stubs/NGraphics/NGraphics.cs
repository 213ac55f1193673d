// Stand-in for the NGraphics library (SVG reading and drawing onto platform image canvases), which is not served.
// Only the members the program calls. The renderer is a plain stand-in: SvgReader reads only the drawing's size,
// Graphic.Draw draws nothing, and BlankImageCanvas (for a platform's CreateImageCanvas) gives a blank transparent PNG
// of the canvas's size.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

namespace NGraphics
{
    public struct Size
    {
        public double Width;
        public double Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public interface ICanvas
    {
    }

    /// <summary>A drawing surface made by the platform (PlatformSupport.CreateImageCanvas).</summary>
    public interface IImageCanvas : ICanvas
    {
        IImage GetImage();
    }

    public interface IImage
    {
        void SaveAsPng(System.IO.Stream stream);
    }

    /// <summary>Reads an SVG document: its width and height (or its viewBox) give the Graphic's size.</summary>
    public class SvgReader
    {
        public SvgReader(TextReader reader, double pixelsPerInch, object styles, object fonts)
        {
            XElement svg = XDocument.Load(reader).Root;
            string[] viewBox = ((string)svg.Attribute("viewBox") ?? "0 0 0 0").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            Graphic = new Graphic(new Size(Length(svg, "width", viewBox[2]), Length(svg, "height", viewBox[3])));
        }

        public Graphic Graphic { get; }

        private static double Length(XElement svg, string name, string fallback)
        {
            string value = ((string)svg.Attribute(name) ?? fallback).Trim();
            int end = 0;
            while (end < value.Length && (char.IsDigit(value[end]) || value[end] == '.')) end++;
            return double.Parse(value.Substring(0, end), CultureInfo.InvariantCulture);
        }
    }

    public class Graphic
    {
        public Graphic(Size size)
        {
            Size = size;
        }

        public Size Size { get; }

        public void Draw(ICanvas canvas)
        {
        }
    }

    /// <summary>A canvas of size × scale pixels whose image is blank and transparent.</summary>
    public class BlankImageCanvas : IImageCanvas, IImage
    {
        private readonly int width;
        private readonly int height;

        public BlankImageCanvas(Size size, double scale)
        {
            width = Math.Max(1, (int)Math.Round(size.Width * scale));
            height = Math.Max(1, (int)Math.Round(size.Height * scale));
        }

        public IImage GetImage() => this;

        public void SaveAsPng(Stream stream)
        {
            var header = new byte[13];
            Big(header, 0, (uint)width);
            Big(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            var pixels = new byte[(width * 4 + 1) * height];
            var data = new MemoryStream();
            data.WriteByte(0x78);
            data.WriteByte(0x01);
            using (var deflate = new DeflateStream(data, CompressionMode.Compress, true)) deflate.Write(pixels, 0, pixels.Length);
            var adler = new byte[4];
            Big(adler, 0, (uint)(pixels.Length % 65521) << 16 | 1); // Adler-32 of zero bytes: a = 1, b = n
            data.Write(adler, 0, 4);
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(stream, "IHDR", header);
            Chunk(stream, "IDAT", data.ToArray());
            Chunk(stream, "IEND", new byte[0]);
        }

        private static void Chunk(Stream stream, string type, byte[] content)
        {
            var bytes = new byte[content.Length + 12];
            Big(bytes, 0, (uint)content.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, bytes, 4);
            Array.Copy(content, 0, bytes, 8, content.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < content.Length + 8; i++)
            {
                crc ^= bytes[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            Big(bytes, content.Length + 8, ~crc);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void Big(byte[] bytes, int at, uint value)
        {
            bytes[at] = (byte)(value >> 24);
            bytes[at + 1] = (byte)(value >> 16);
            bytes[at + 2] = (byte)(value >> 8);
            bytes[at + 3] = (byte)value;
        }
    }
}
