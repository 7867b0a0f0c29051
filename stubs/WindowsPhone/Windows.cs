// Stands in for Silverlight's System.Windows: the application, the element tree's base classes, and the message box.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using SkiaSharp;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // A missing file throws FileNotFoundException here, whereas Silverlight returns null;
            // the path is read from the working directory rather than from the app's package.
            return new StreamResourceInfo { Stream = File.OpenRead(uriResource.OriginalString.TrimStart('/')) };
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher => Dispatcher.Current;
    }

    public class UIElement : DependencyObject
    {
        public Transform RenderTransform { get; set; }
        public double Opacity { get; set; } = 1;
        public CacheMode CacheMode { get; set; }

        internal virtual void Draw(SKCanvas canvas)
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();
        private Size shownSize;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();
        public event RoutedEventHandler Loaded;
        public event EventHandler<SizeChangedEventArgs> SizeChanged;

        public object FindName(string name)
        {
            return names.TryGetValue(name, out object found) ? found : null;
        }

        internal void AddName(string name, object element)
        {
            names[name] = element;
        }

        internal void OnLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal void Resize(Size size)
        {
            if (size.Width != shownSize.Width || size.Height != shownSize.Height)
            {
                shownSize = size;
                SizeChanged?.Invoke(this, new SizeChangedEventArgs { NewSize = size });
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("message box \"" + caption + "\": " + messageBoxText + " (ok, or anything else to cancel)");
            return Console.ReadLine()?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; set; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        private readonly Queue<Action> queue = new Queue<Action>();

        public void BeginInvoke(Action a)
        {
            // Actions only queue; none runs until Dispatcher.Run empties the one shared queue,
            // whereas Silverlight runs them on the UI thread's message loop.
            queue.Enqueue(a);
        }

        internal static void Run()
        {
            while (Current.queue.Count > 0)
            {
                Current.queue.Dequeue()();
            }
        }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        /// <summary>
        /// The timer has no way to start, so Tick is never raised in this stub.
        /// </summary>
        public event EventHandler Tick;
    }
}
