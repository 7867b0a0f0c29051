// Stands in for Microsoft.Phone: pages and their frame, the app's lifetime service and app bar,
// the phone's own screens (photo chooser, browser, marketplace), the licence, and the picture decoder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        /// <summary>
        /// The stream is only kept until the pixels are first needed, and any format SkiaSharp
        /// reads is decoded, not only JPEG.
        /// </summary>
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            var image = new BitmapImage();
            image.SetSource(source);
            return new WriteableBitmap(image);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        internal bool WasShown;

        public NavigationService NavigationService { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<(PhoneApplicationPage Page, Uri Source)> backStack = new Stack<(PhoneApplicationPage, Uri)>();

        public Uri CurrentSource { get; private set; }
        internal PhoneApplicationPage Page => Content as PhoneApplicationPage;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            var assembly = Application.Current.GetType().Assembly;
            // The whole URI string is the resource name, so a query string makes the lookup fail
            // here, unlike Silverlight, which passes it to the page.
            var xaml = assembly.GetManifestResourceStream(source.OriginalString.TrimStart('/'));
            if (xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var type = assembly.GetType(XDocument.Load(xaml).Root.Attribute(x + "Class").Value);
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            if (Page != null)
            {
                Page.OnNavigatedFrom(new NavigationEventArgs());
                backStack.Push((Page, CurrentSource));
            }
            Show(page, source);
            return true;
        }

        internal void PressBack()
        {
            var e = new CancelEventArgs();
            Page.OnBackKeyPress(e);
            if (e.Cancel)
            {
                return;
            }
            if (backStack.Count == 0)
            {
                PhoneApplicationService.Current.Close();
                return;
            }
            Page.OnNavigatedFrom(new NavigationEventArgs());
            var previous = backStack.Pop();
            Show(previous.Page, previous.Source);
        }

        private void Show(PhoneApplicationPage page, Uri source)
        {
            page.NavigationService = new NavigationService(this);
            Content = page;
            CurrentSource = source;
            page.OnNavigatedTo(new NavigationEventArgs());
            Navigated?.Invoke(this, new NavigationEventArgs());
            // Loaded fires only the first time a page instance is shown; in Silverlight it fires
            // again when the page comes back from the back stack.
            if (!page.WasShown)
            {
                page.WasShown = true;
                page.OnLoaded();
            }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        internal bool Closed { get; private set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public PhoneApplicationService()
        {
            Current = this;
        }

        private static PhoneApplicationPage Page => ((PhoneApplicationFrame)Application.Current.RootVisual).Page;

        internal void Launch()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void Activate()
        {
            Activated?.Invoke(this, new ActivatedEventArgs());
            Page.OnNavigatedTo(new NavigationEventArgs());
        }

        internal void Deactivate()
        {
            // The page and the app's memory stay as they are, as if the app were never ended; a
            // phone may end the process after this, leaving the app to restore its own state.
            Page.OnNavigatedFrom(new NavigationEventArgs());
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        internal void Close()
        {
            Page.OnNavigatedFrom(new NavigationEventArgs());
            Closing?.Invoke(this, new ClosingEventArgs());
            Closed = true;
        }
    }

    public class ApplicationBar
    {
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class PhotoResult : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
        public Stream ChosenPhoto { get; internal set; }
    }

    public class PhotoChooserTask
    {
        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            // The app is not deactivated while choosing, unlike on a phone, where a chooser sends
            // Deactivated and then Activated.
            Console.WriteLine("photo chooser: the path of a picture (empty cancels)");
            var path = Console.ReadLine()?.Trim();
            var result = string.IsNullOrEmpty(path) || !File.Exists(path)
                ? new PhotoResult { TaskResult = TaskResult.Cancel }
                : new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(path)) };
            Dispatcher.Current.BeginInvoke(() => Completed?.Invoke(this, result));
        }
    }

    public class CameraCaptureTask
    {
    }

    public class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            // The browser and the marketplace only print a line and leave the app running; a phone
            // deactivates the app to show them.
            Console.WriteLine("web browser opens " + URL);
        }
    }

    public class MarketplaceDetailTask
    {
        public void Show()
        {
            Console.WriteLine("marketplace shows this app");
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        internal static bool FullVersionForTest;

        public bool IsTrial()
        {
            // Trial unless FullVersionForTest is set, rather than the licence the store reports.
            return !FullVersionForTest;
        }
    }
}
