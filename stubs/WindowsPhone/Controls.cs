// Stands in for Silverlight's controls, shapes, touch input and navigation service.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using SkiaSharp;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        protected internal virtual void OnManipulationDelta(System.Windows.Input.ManipulationDeltaEventArgs e)
        {
        }

        protected internal virtual void OnManipulationCompleted(System.Windows.Input.ManipulationCompletedEventArgs e)
        {
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class HyperlinkButton : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class ListBox : Control
    {
        private int selectedIndex = -1;

        public List<object> Items { get; } = new List<object>();
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value != selectedIndex)
                {
                    selectedIndex = value;
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
                }
            }
        }
    }

    public class Image : FrameworkElement
    {
        private ImageSource source;

        public Stretch Stretch { get; set; } = Stretch.Uniform;

        public ImageSource Source
        {
            get { return source; }
            set
            {
                source = value;
                // The size reported is the set Width and Height, or the bitmap's pixel size when
                // they are unset, not the size Silverlight's layout would give the element.
                Dispatcher.BeginInvoke(() => Resize(new Size { Width = BoxWidth, Height = BoxHeight }));
            }
        }

        private double BoxWidth => double.IsNaN(Width) ? (source as BitmapSource)?.PixelWidth ?? 0 : Width;
        private double BoxHeight => double.IsNaN(Height) ? (source as BitmapSource)?.PixelHeight ?? 0 : Height;

        internal override void Draw(SKCanvas canvas)
        {
            if (!(source is BitmapSource bitmap))
            {
                return;
            }
            float width = (float)BoxWidth, height = (float)BoxHeight;
            float scaleX = width / bitmap.PixelWidth, scaleY = height / bitmap.PixelHeight;
            if (Stretch == Stretch.None)
            {
                scaleX = scaleY = 1;
            }
            else if (Stretch != Stretch.Fill)
            {
                scaleX = scaleY = Stretch == Stretch.Uniform ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
            }
            float drawnWidth = bitmap.PixelWidth * scaleX, drawnHeight = bitmap.PixelHeight * scaleY;
            var dest = SKRect.Create((width - drawnWidth) / 2, (height - drawnHeight) / 2, drawnWidth, drawnHeight);
            using (var picture = bitmap.ToSkia())
            using (var paint = new SKPaint { Color = SKColors.White.WithAlpha((byte)(Opacity * 255)) })
            {
                canvas.Save();
                canvas.ClipRect(SKRect.Create(width, height));
                canvas.DrawBitmap(picture, dest, paint);
                canvas.Restore();
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Stretch Stretch { get; set; }

        internal override void Draw(SKCanvas canvas)
        {
            if (Fill is SolidColorBrush brush)
            {
                var c = brush.Color;
                using (var paint = new SKPaint { Color = new SKColor(c.R, c.G, c.B, (byte)(c.A * Opacity)) })
                {
                    canvas.DrawRect(SKRect.Create((float)Width, (float)Height), paint);
                }
            }
        }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; } = new ManipulationDelta();
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }

    public class TouchPoint
    {
        public Point Position { get; internal set; }
    }

    public class TouchPointCollection : List<TouchPoint>
    {
    }

    public class TouchFrameEventArgs : EventArgs
    {
        internal readonly TouchPointCollection Points = new TouchPointCollection();

        /// <summary>
        /// relativeTo is ignored, so positions come back exactly as reported; Silverlight gives
        /// them relative to the element.
        /// </summary>
        public TouchPointCollection GetTouchPoints(UIElement relativeTo)
        {
            return Points;
        }
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;

        internal static void Report(params Point[] fingers)
        {
            var e = new TouchFrameEventArgs();
            foreach (var finger in fingers)
            {
                e.Points.Add(new TouchPoint { Position = finger });
            }
            FrameReported?.Invoke(null, e);
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }
}
