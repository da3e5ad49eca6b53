// Stand-in for Windows Mobile's imaging API (Microsoft.Drawing): images decoded and drawn by System.Drawing.
using System.Drawing;
using System.IO;

namespace Microsoft.Drawing
{
    public interface IImage
    {
        Image Image { get; }
    }

    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone
    }

    public class ImagingFactory
    {
        private class DecodedImage : IImage
        {
            public Image Image { get; set; }
        }

        public static ImagingFactory GetImaging()
        {
            return new ImagingFactory();
        }

        public void CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image)
        {
            // The disposal flag is ignored here. Its only value, None, is also the one with which
            // the device's imaging factory leaves the buffer to the caller rather than freeing it.
            image = new DecodedImage { Image = new Bitmap(new MemoryStream(buffer, 0, (int)size)) };
        }
    }

    public static class GraphicsExtensions
    {
        public static void DrawImageAlphaChannel(this Graphics graphics, IImage image, Rectangle destination)
        {
            graphics.DrawImage(image.Image, destination);
        }
    }
}
