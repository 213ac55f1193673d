// Stand-in for the NGraphics library (SVG reading and drawing onto platform image canvases), which is not served.
// Only the members the program calls.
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

    /// <summary>A drawing surface made by the platform (PlatformSupport.CreateImageCanvas).</summary>
    public interface IImageCanvas
    {
        IImage GetImage();
    }

    public interface IImage
    {
        void SaveAsPng(System.IO.Stream stream);
    }
}
