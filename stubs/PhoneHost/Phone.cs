// Stands in for the phone that loads Fake Photo: it starts the app, turns each typed command into what
// the user does, and runs the app's dispatcher queue after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using FakePhoto;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        public App App { get; }
        public PhoneApplicationPage Page => (PhoneApplicationPage)App.RootFrame.Content;
        public bool Closed => PhoneApplicationService.Current.Closed;

        public Phone()
        {
            // Navigation is synchronous here: the start page is built, shown and sent
            // OnNavigatedTo and Loaded before Navigate returns, whereas on a phone the frame loads
            // the page later.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(App).Assembly.Location));
            App = new App();
            PhoneApplicationService.Current.Launch();
            var task = XDocument.Load("WMAppManifest.xml").Descendants("DefaultTask").First();
            App.RootFrame.Navigate(new Uri("/" + task.Attribute("NavigationPage").Value, UriKind.Relative));
            Dispatcher.Run();
        }

        public void Run()
        {
            string line;
            while (!Closed && (line = Console.ReadLine()) != null)
            {
                Do(line);
            }
            if (!Closed)
            {
                Do("close");
            }
        }

        public void Do(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var numbers = words.Skip(1).Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : 0).ToArray();
            switch (words.FirstOrDefault())
            {
                case "screen":
                    Screen();
                    break;
                case "tap":
                    // The text after "tap" is matched whole against an app bar button or menu item
                    // first, then against a link's content.
                    Tap(line.Trim().Substring(3).Trim());
                    break;
                case "select":
                    // Sets SelectedIndex on the first ListBox only, with no range check; a missing
                    // number becomes 0.
                    Elements().OfType<ListBox>().First().SelectedIndex = (int)numbers[0];
                    break;
                case "drag":
                    var delta = new ManipulationDeltaEventArgs();
                    delta.DeltaManipulation.Translation = new Point(numbers[0], numbers[1]);
                    Page.OnManipulationDelta(delta);
                    Page.OnManipulationCompleted(new ManipulationCompletedEventArgs());
                    break;
                case "pinch":
                    Touch.Report(new Point(numbers[0], numbers[1]), new Point(numbers[2], numbers[3]));
                    Touch.Report(new Point(numbers[4], numbers[5]), new Point(numbers[6], numbers[7]));
                    Touch.Report();
                    break;
                case "shutter":
                    CameraButtons.Press(words[1] == "full");
                    break;
                case "back":
                    App.RootFrame.PressBack();
                    break;
                case "deactivate":
                    PhoneApplicationService.Current.Deactivate();
                    break;
                case "activate":
                    PhoneApplicationService.Current.Activate();
                    break;
                case "close":
                    // Nothing reports a failed match here; Silverlight throws a XamlParseException
                    // when it cannot resolve a name.
                    PhoneApplicationService.Current.Close();
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
            Dispatcher.Run();
        }

        private IEnumerable<UIElement> Elements()
        {
            var pending = new Stack<UIElement>(new[] { (UIElement)Page });
            while (pending.Count > 0)
            {
                var element = pending.Pop();
                yield return element;
                var children = element is Panel panel ? panel.Children
                    : element is ContentControl control && control.Content is UIElement content ? new List<UIElement> { content }
                    : new List<UIElement>();
                foreach (var child in Enumerable.Reverse(children))
                {
                    pending.Push(child);
                }
            }
        }

        private void Screen()
        {
            Console.WriteLine("page " + App.RootFrame.CurrentSource);
            foreach (var element in Elements())
            {
                if (element is TextBlock text)
                {
                    Console.WriteLine("text " + text.Text);
                }
                else if (element is HyperlinkButton button)
                {
                    Console.WriteLine("button " + button.Content);
                }
                else if (element is ListBox list)
                {
                    Console.WriteLine("list of " + list.Items.Count + " items, selected " + list.SelectedIndex);
                }
                else if (element is Image image && image.Source is BitmapSource source)
                {
                    // Width and Height come from the decoded pixels, so a source that cannot be
                    // decoded throws here rather than printing.
                    Console.WriteLine("image " + image.Name + " " + source.PixelWidth + "x" + source.PixelHeight + Describe(image.RenderTransform));
                }
            }
            if (Page.ApplicationBar != null)
            {
                Console.WriteLine("app bar: " + string.Join(" | ", Page.ApplicationBar.Buttons.Select(b => b.Text)));
                Console.WriteLine("menu: " + string.Join(" | ", Page.ApplicationBar.MenuItems.Select(m => m.Text)));
            }
        }

        private static string Describe(Transform transform)
        {
            switch (transform)
            {
                case TransformGroup group:
                    return string.Concat(group.Children.Select(Describe));
                case TranslateTransform move:
                    return FormattableString.Invariant($", moved {move.X:0.##},{move.Y:0.##}");
                case RotateTransform turn:
                    return FormattableString.Invariant($", turned {turn.Angle:0.##}");
                case ScaleTransform scale:
                    return FormattableString.Invariant($", scaled {scale.ScaleX:0.###}");
                default:
                    return "";
            }
        }

        private void Tap(string text)
        {
            var item = Page.ApplicationBar?.Buttons.Concat(Page.ApplicationBar.MenuItems).FirstOrDefault(b => b.Text == text);
            var link = Elements().OfType<HyperlinkButton>().FirstOrDefault(b => (string)b.Content == text);
            if (item != null)
            {
                item.OnClick();
            }
            else if (link != null)
            {
                link.OnClick();
            }
            else
            {
                Console.WriteLine("nothing to tap: " + text);
            }
        }
    }
}
