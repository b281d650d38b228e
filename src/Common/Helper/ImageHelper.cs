using System;
using SkiaSharp;

namespace Common.Helper
{
    public static class ImageHelper
    {
        /// <summary>
        /// Shrinks an encoded image until it takes at most maxBytes: while it is larger, its width
        /// and height are multiplied by scale (for example 0.75) and it is encoded again, as JPEG
        /// when the source is a JPEG and as PNG otherwise. An image already within maxBytes is
        /// returned unchanged. Throws ArgumentException when the bytes are not a readable image.
        /// </summary>
        public static byte[] ReduceImage(byte[] image, double scale, int maxBytes)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            if (scale <= 0 || scale >= 1)
            {
                throw new ArgumentOutOfRangeException(nameof(scale));
            }
            if (image.Length <= maxBytes)
            {
                return image;
            }

            SKEncodedImageFormat format = SKEncodedImageFormat.Png;
            using (var data = SKData.CreateCopy(image))
            using (var codec = SKCodec.Create(data))
            {
                if (codec == null)
                {
                    throw new ArgumentException("The bytes are not a readable image.", nameof(image));
                }
                if (codec.EncodedFormat == SKEncodedImageFormat.Jpeg)
                {
                    format = SKEncodedImageFormat.Jpeg;
                }
            }

            using (var source = SKBitmap.Decode(image))
            {
                if (source == null)
                {
                    throw new ArgumentException("The bytes are not a readable image.", nameof(image));
                }

                byte[] result = image;
                int width = source.Width;
                int height = source.Height;
                while (result.Length > maxBytes && (width > 1 || height > 1))
                {
                    width = Math.Max(1, (int)(width * scale));
                    height = Math.Max(1, (int)(height * scale));
                    var info = new SKImageInfo(width, height, source.ColorType, source.AlphaType);
                    using (var resized = source.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                    using (var resizedImage = SKImage.FromBitmap(resized))
                    using (var encoded = resizedImage.Encode(format, 90))
                    {
                        result = encoded.ToArray();
                    }
                }
                return result;
            }
        }
    }
}
