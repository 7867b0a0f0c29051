namespace FakePhoto
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Phone.Tasks;

    public partial class HelpPage : PhoneApplicationPage
    {
        /// <summary>
        /// Initializes a new instance of the HelpPage class.
        /// </summary>
        public HelpPage()
        {
            // Required to initialize variables
            InitializeComponent();

            // Reads application version number from manifest file and displays in the UI.
            XDocument document = XDocument.Load("WMAppManifest.xml");
            // A missing App element or Version attribute throws here, and a Version without a dot
            // after its second character throws in the trimming below.
            string version = document.Root.Element("App").Attribute("Version").Value;

            // The Version number of the App, which has the format of 2 major decimal values
            version = version.Substring(0, version.IndexOf('.', 2));
            ApplicationTitle.Text += " Version " + version;
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wb = new WebBrowserTask();
            wb.URL = "http://www.photostudio.example";
            wb.Show();
        }
    }
}
