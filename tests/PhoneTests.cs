/*
 * Runs scripted sessions of Fake Photo and checks what they leave behind. Each test feeds taps and
 * prompt answers to a fresh Phone through standard input. It then checks the captured console
 * text, the isolated store, the saved JPEG files and the pixels of the frame bitmap. The
 * constructor empties the store and the Pictures folder before each test. Dispose resets the
 * static switches and the culture that tests change, because those outlive a single test.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Marketplace;
using PhoneHost;
using SkiaSharp;
using Xunit;

namespace FakePhoto.Tests
{
    public class PhoneTests : IDisposable
    {
        /// <summary>
        /// The saved pictures are looked for in the folder of the assembly that holds App.
        /// </summary>
        private static readonly string AppFolder = Path.GetDirectoryName(typeof(App).Assembly.Location);
        /// <summary>
        /// The real console writer is kept so that Run and Dispose can put it back after
        /// redirecting output.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        /// <summary>
        /// Holds the last Phone that ran, so that FrameColour can read its page after Run has
        /// returned.
        /// </summary>
        private Phone phone;

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. Clearing the
        /// store removes a saved Image, and deleting Pictures makes numbering start again at
        /// SavedPicture.jpg.
        /// </summary>
        public PhoneTests()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var file in store.GetFileNames())
                {
                    store.DeleteFile(file);
                }
            }
            if (Directory.Exists(Path.Combine(AppFolder, "Pictures")))
            {
                Directory.Delete(Path.Combine(AppFolder, "Pictures"), true);
            }
        }

        /// <summary>
        /// These statics are shared across tests and would otherwise carry the full version, a
        /// missing front camera or the de-DE culture into the next test.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(console);
            LicenseInformation.FullVersionForTest = false;
            Microsoft.Devices.Camera.FrontFacingSupportedForTest = true;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private string Run(params string[] lines)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            // Each line is one command or one answer to a prompt, such as the camera's picture
            // path, a chooser path or a message box reply.
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            phone = new Phone();
            phone.Run();
            // The writer is restored before returning, so that anything written after the session
            // is not captured.
            Console.SetOut(console);
            return output.ToString();
        }

        private static string Picture(SKColor colour, int width, int height)
        {
            // The file name depends only on the colour, so a second picture of the same colour
            // overwrites the first. JPEG is lossy even at quality 95, which is why AssertColour
            // allows some tolerance.
            var path = Path.Combine(Path.GetTempPath(), "fakephoto-" + colour + ".jpg");
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(colour);
                File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
            }
            return path;
        }

        /// <summary>
        /// Sums the absolute differences of the red, green and blue channels and ignores alpha. For
        /// example, (220,20,20) against (210,25,22) gives 10+5+2=17, which passes; 30 or more
        /// fails.
        /// </summary>
        private static void AssertColour(SKColor expected, SKColor actual)
        {
            Assert.True(Math.Abs(expected.Red - actual.Red) + Math.Abs(expected.Green - actual.Green) + Math.Abs(expected.Blue - actual.Blue) < 30,
                "expected " + expected + ", got " + actual);
        }

        private SKColor FrameColour()
        {
            var frame = (WriteableBitmap)((Image)phone.Page.FindName("FrameImage")).Source;
            // Takes pixel x=20, y=20 of a 480-wide bitmap, which is index 20*480+20. Each packed
            // int is read as the 0xAARRGGBB value that SKColor's uint constructor expects.
            return new SKColor((uint)frame.Pixels[20 * 480 + 20]);
        }

        private static bool StoreHolds(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(file);
            }
        }

        [Fact]
        public void StartShowsMainPageWithFrameListAndAppBar()
        {
            var output = Run("screen");

            Assert.Contains("page /MainPage.xaml", output);
            Assert.Contains("image FrameImage 480x800", output);
            Assert.Contains("list of 3 items, selected 0", output);
            // The newline right after Picture shows that no Save button follows.
            Assert.Contains("app bar: Camera | Picture\n", output);
            Assert.Contains("menu: switch camera | reset | help", output);
        }

        [Fact]
        public void ChosenPictureIsSavedUnderTheMaskedFrame()
        {
            var red = new SKColor(220, 20, 20);
            // The second Save finds SavedPicture.jpg already there, so the media library stub
            // writes SavedPicture (1).jpg.
            var output = Run("tap Picture", Picture(red, 480, 800), "screen", "tap Save", "tap Save");

            Assert.True(StoreHolds("Image"));
            Assert.Contains("image BaseImage 480x800, turned 0, scaled 1, moved 0,-100", output);
            Assert.Contains("app bar: Camera | Picture | Save", output);
            Assert.True(File.Exists(Path.Combine(AppFolder, "Pictures", "SavedPicture (1).jpg")));
            using (var saved = SKBitmap.Decode(Path.Combine(AppFolder, "Pictures", "SavedPicture.jpg")))
            {
                Assert.Equal(480, saved.Width);
                // The centre pixel shows the chosen picture, and the corner at 20,20 shows that
                // the frame's blue is drawn over it.
                AssertColour(red, saved.GetPixel(240, 330));
                AssertColour(new SKColor(40, 60, 200), saved.GetPixel(20, 20));
            }
        }

        [Fact]
        public void CancelledChooserLeavesNoPicture()
        {
            // The empty line answers the chooser with no path, which counts as cancelled.
            var output = Run("tap Picture", "", "screen");

            Assert.False(StoreHolds("Image"));
            Assert.DoesNotContain("BaseImage", output);
            Assert.Contains("app bar: Camera | Picture\n", output);
        }

        [Fact]
        public void CameraCapturesOnlyWhenItSeesAPicture()
        {
            // With no path the full shutter press captures nothing. The second Run in the same
            // test starts from an empty store, because the constructor does not run again.
            var output = Run("tap Camera", "shutter full", "", "screen");

            Assert.Contains("camera opened: FrontFacing", output);
            Assert.Contains("app bar: Capture\n", output);
            Assert.False(StoreHolds("Image"));

            output = Run("tap Camera", "tap Capture", Picture(SKColors.Yellow, 640, 480), "screen");

            Assert.True(StoreHolds("Image"));
            Assert.Contains("image BaseImage 640x480, turned 90, scaled 1.333, moved 0,-50", output);
            Assert.Contains("app bar: Camera | Picture | Save", output);
        }

        [Fact]
        public void SwitchCameraOpensTheOtherCamera()
        {
            var output = Run("tap Camera", "tap switch camera");

            Assert.Contains("camera opened: FrontFacing\ncamera opened: Primary", output);
            Assert.Equal(Microsoft.Devices.CameraType.Primary, App.RootSavedData.CamType);

            // With the front camera reported as missing, both the first opening and the switch end
            // on Primary.
            Microsoft.Devices.Camera.FrontFacingSupportedForTest = false;
            output = Run("tap Camera", "tap switch camera");

            Assert.Contains("camera opened: Primary\ncamera opened: Primary", output);
        }

        [Fact]
        public void DragAndPinchMoveTurnAndScaleThePicture()
        {
            var red = new SKColor(220, 20, 20);
            // The drag adds 300 to y, so 0,-100 becomes 0,200. The first pinch moves the fingers
            // from 10 apart to 460 apart, a ratio of 46, yet the scale stops at 10. Their midpoint
            // goes from x=105 to x=230, so x moves by 125. The second pinch keeps the distance at
            // 100 and the midpoint at 150,100 but turns the finger line by a quarter turn, which
            // the test expects as -270. Save runs after the drag only, so the saved file shows
            // that state.
            var output = Run("tap Picture", Picture(red, 480, 800), "drag 0 300", "screen", "tap Save",
                "pinch 100 300 110 300 0 300 460 300", "screen", "pinch 100 100 200 100 150 50 150 150", "screen");

            Assert.Contains("turned 0, scaled 1, moved 0,200", output);
            Assert.Contains("turned 0, scaled 10, moved 125,200", output);
            Assert.Contains("turned -270, scaled 10, moved 125,200", output);
            using (var saved = SKBitmap.Decode(Path.Combine(AppFolder, "Pictures", "SavedPicture.jpg")))
            {
                // The picture now sits 200 lower, so the top of the frame window shows black
                // instead of red.
                AssertColour(SKColors.Black, saved.GetPixel(240, 150));
                AssertColour(red, saved.GetPixel(240, 330));
            }
        }

        [Fact]
        public void TrialOffersTheFullVersionInsteadOfAnotherFrame()
        {
            // The first message box is declined with "no" and the second is accepted with "ok".
            var output = Run("select 1", "no", "select 2", "ok");

            Assert.Contains("message box \"Trial contains only one frame\": Buy full version?", output);
            // Splitting into exactly 2 parts means the marketplace text appears once, for the
            // accepted offer only.
            Assert.Equal(2, output.Split("marketplace shows this app").Length);
            Assert.Equal(0, App.RootSavedData.SelectedFrameIndex);
            AssertColour(new SKColor(40, 60, 200), FrameColour());
        }

        [Fact]
        public void FullVersionChangesFrameAndReadjustsThePicture()
        {
            LicenseInformation.FullVersionForTest = true;
            // German formats decimals with a comma, so the dotted "1.25" expected below shows
            // output that does not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var output = Run("tap Picture", Picture(SKColors.Red, 480, 800), "select 2", "screen");

            Assert.DoesNotContain("message box", output);
            Assert.Contains("turned -15, scaled 1.25, moved -30,-140", output);
            Assert.Equal(2, App.RootSavedData.SelectedFrameIndex);
            AssertColour(new SKColor(230, 130, 20), FrameColour());
        }

        [Fact]
        public void ResetRemovesThePictureAndSave()
        {
            var output = Run("tap Picture", Picture(SKColors.Red, 480, 800), "tap reset", "screen");

            Assert.False(StoreHolds("Image"));
            Assert.Contains("app bar: Camera | Picture\n", output);
        }

        [Fact]
        public void HelpShowsVersionAndOpensTheSiteThenGoesBack()
        {
            // After the help page and the site link, "back" must return to the main page with the
            // picture placement unchanged.
            var output = Run("tap Picture", Picture(SKColors.Red, 480, 800), "tap help", "screen", "tap www.photostudio.example", "back", "screen");

            Assert.Contains("page /HelpPage.xaml\ntext FAKE PHOTO Version 1.0", output);
            Assert.Contains("web browser opens http://www.photostudio.example", output);
            Assert.Contains("page /MainPage.xaml\nimage BottomFrameImage 480x800\nimage BaseImage 480x800, turned 0, scaled 1, moved 0,-100", output);
        }

        [Fact]
        public void StateIsKeptAcrossDeactivationAndRestart()
        {
            LicenseInformation.FullVersionForTest = true;
            // The first session ends with deactivate and activate. The second Run builds a new
            // Phone, which must read the selected frame, the placement and the camera type back
            // from saved state.
            Run("tap Picture", Picture(SKColors.Red, 480, 800), "select 1", "drag 5 5", "tap switch camera", "back", "deactivate", "activate");
            var output = Run("screen");

            Assert.Contains("image BaseImage 480x800, turned 10, scaled 0.8, moved 25,-55", output);
            Assert.Contains("list of 3 items, selected 1", output);
            Assert.Equal(Microsoft.Devices.CameraType.Primary, App.RootSavedData.CamType);
            AssertColour(new SKColor(30, 160, 60), FrameColour());
        }
    }
}
