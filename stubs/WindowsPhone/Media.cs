// Stands in for Silverlight's media: transforms, brushes, bitmaps drawn and coded with SkiaSharp, storyboards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using SkiaSharp;

namespace System.Windows.Media
{
    public abstract class Transform
    {
        internal abstract SKMatrix Matrix { get; }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        internal override SKMatrix Matrix => SKMatrix.CreateTranslation((float)X, (float)Y);
    }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        internal override SKMatrix Matrix => SKMatrix.CreateRotationDegrees((float)Angle, (float)CenterX, (float)CenterY);
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        internal override SKMatrix Matrix => SKMatrix.CreateScale((float)ScaleX, (float)ScaleY, (float)CenterX, (float)CenterY);
    }

    public class TransformGroup : Transform
    {
        public List<Transform> Children { get; } = new List<Transform>();
        internal override SKMatrix Matrix => Children.Aggregate(SKMatrix.Identity, (m, child) => m.PostConcat(child.Matrix));
    }

    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color DarkGray => Color.FromArgb(255, 0xA9, 0xA9, 0xA9);
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }
    }

    public class VideoBrush : Brush
    {
        /// <summary>
        /// The camera is ignored, so the brush paints nothing, unlike Silverlight, where it shows
        /// the camera's preview.
        /// </summary>
        public void SetSource(Microsoft.Devices.Camera camera)
        {
        }
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public abstract class ImageSource
    {
    }

    public abstract class CacheMode
    {
    }

    public class BitmapCache : CacheMode
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        private int[] pixels;
        private int width, height;

        public int PixelWidth => Decoded().width;
        public int PixelHeight => Decoded().height;
        internal int[] Data => Decoded().pixels;

        internal virtual void Decode()
        {
        }

        private BitmapSource Decoded()
        {
            if (pixels == null)
            {
                Decode();
            }
            return this;
        }

        internal void SetPixels(int[] data, int pixelWidth, int pixelHeight)
        {
            pixels = data;
            width = pixelWidth;
            height = pixelHeight;
        }

        internal void Read(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var info = SKBitmap.DecodeBounds(bytes.ToArray());
            using (var bitmap = SKBitmap.Decode(bytes.ToArray(), new SKImageInfo(info.Width, info.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                if (bitmap == null)
                {
                    throw new InvalidDataException("not a picture");
                }
                var data = new int[info.Width * info.Height];
                Marshal.Copy(bitmap.GetPixels(), data, 0, data.Length);
                SetPixels(data, info.Width, info.Height);
            }
        }

        internal SKBitmap ToSkia()
        {
            var bitmap = new SKBitmap(new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(Data, 0, bitmap.GetPixels(), Data.Length);
            return bitmap;
        }
    }

    public enum BitmapCreateOptions
    {
        None
    }

    public class BitmapImage : BitmapSource
    {
        private Uri uri;
        private Stream stream;

        public BitmapCreateOptions CreateOptions { get; set; }

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            uri = uriSource;
        }

        public void SetSource(Stream streamSource)
        {
            stream = streamSource;
        }

        /// <summary>
        /// Decoding runs on first use of PixelWidth, PixelHeight or the pixels, not when the source
        /// is set, and raises no ImageOpened or ImageFailed; any format SkiaSharp reads is
        /// accepted.
        /// </summary>
        internal override void Decode()
        {
            if (stream != null)
            {
                Read(stream);
                return;
            }
            using (var file = File.OpenRead(uri.OriginalString.TrimStart('/')))
            {
                Read(file);
            }
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public int[] Pixels => Data;

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            SetPixels(new int[pixelWidth * pixelHeight], pixelWidth, pixelHeight);
        }

        public WriteableBitmap(BitmapSource source)
        {
            SetPixels((int[])source.Data.Clone(), source.PixelWidth, source.PixelHeight);
        }

        /// <summary>
        /// Does nothing here, as the pixels are read straight from the array; in Silverlight it
        /// makes changed pixels show on screen.
        /// </summary>
        public void Invalidate()
        {
        }

        public void Render(UIElement element, Transform transform)
        {
            using (var bitmap = ToSkia())
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.SetMatrix(transform?.Matrix ?? SKMatrix.Identity);
                // Only this element's own Draw runs, so the children of a panel are not drawn,
                // unlike Silverlight, which renders the whole element tree.
                element.Draw(canvas);
                canvas.Flush();
                Marshal.Copy(bitmap.GetPixels(), Data, 0, Data.Length);
            }
        }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var source = bitmap.ToSkia())
            using (var sized = source.Resize(new SKImageInfo(targetWidth, targetHeight), SKSamplingOptions.Default))
            using (var image = SKImage.FromBitmap(sized))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(targetStream);
            }
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
        public event EventHandler Completed;

        public void Begin()
        {
            // No animation runs: Completed is only queued, and fires at the next Dispatcher.Run,
            // rather than after the storyboard's duration.
            Dispatcher.Current.BeginInvoke(() => Completed?.Invoke(this, EventArgs.Empty));
        }
    }
}
