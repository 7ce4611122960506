using System;
using System.Drawing;
using System.IO;

namespace LogoBuilder
{
    /// <summary>
    /// A raw pixel buffer shown as a picture; it converts to Image wherever one is wanted.
    /// </summary>
    public sealed class LogoImage
    {
        private readonly Bitmap bitmap;

        public LogoImage(byte[] buffer, LogoSize size)
        {
            bitmap = Decode(buffer, 0, size);
        }

        /// <summary>
        /// Decodes from offset; a height of 0 takes as many rows as the buffer holds. Depth 4
        /// throws on data that cannot be 32-bit.
        /// </summary>
        public LogoImage(byte[] buffer, int colorDepth, int offset, int height, int width)
        {
            if (colorDepth == 4 && !LogoProject.LooksLike32Bit(buffer))
                throw new ArgumentException("The data is not 32-bit", "buffer");
            if (height == 0)
                height = (buffer.Length - offset) / colorDepth / width;
            bitmap = Decode(buffer, offset, new LogoSize(width, height, colorDepth));
        }

        private static Bitmap Decode(byte[] buffer, int offset, LogoSize size)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(buffer, offset, buffer.Length - offset)))
                return LogoProject.StreamToImage(reader, size);
        }

        public static implicit operator Image(LogoImage image)
        {
            return image.bitmap;
        }
    }
}
