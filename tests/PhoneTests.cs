using System;
using System.IO;
using System.IO.IsolatedStorage;
using FakePhoto;
using Microsoft.Phone.Marketplace;
using PhoneHost;
using SkiaSharp;
using Xunit;

namespace FakePhoto.Tests
{
    public partial class PhoneTests : IDisposable
    {
        private static readonly string AppFolder = Path.GetDirectoryName(typeof(App).Assembly.Location);
        private readonly TextWriter console = Console.Out;
        private Phone phone;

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

        public void Dispose()
        {
            Console.SetOut(console);
            LicenseInformation.FullVersionForTest = false;
        }

        private string Run(params string[] lines)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            phone = new Phone();
            phone.Run();
            Console.SetOut(console);
            return output.ToString();
        }

        private static string Picture(SKColor colour, int width, int height)
        {
            var path = Path.Combine(Path.GetTempPath(), "fakephoto-" + colour + ".jpg");
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(colour);
                File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
            }
            return path;
        }

        private static void AssertColour(SKColor expected, SKColor actual)
        {
            Assert.True(Math.Abs(expected.Red - actual.Red) + Math.Abs(expected.Green - actual.Green) + Math.Abs(expected.Blue - actual.Blue) < 30,
                "expected " + expected + ", got " + actual);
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
            Assert.Contains("app bar: Camera | Picture\n", output);
            Assert.Contains("menu: switch camera | reset | help", output);
        }

        [Fact]
        public void ChosenPictureIsSavedUnderTheMaskedFrame()
        {
            var red = new SKColor(220, 20, 20);
            var output = Run("tap Picture", Picture(red, 480, 800), "screen", "tap Save", "tap Save");

            Assert.True(StoreHolds("Image"));
            Assert.Contains("image BaseImage 480x800, turned 0, scaled 1, moved 0,-100", output);
            Assert.Contains("app bar: Camera | Picture | Save", output);
            Assert.True(File.Exists(Path.Combine(AppFolder, "Pictures", "SavedPicture (1).jpg")));
            using (var saved = SKBitmap.Decode(Path.Combine(AppFolder, "Pictures", "SavedPicture.jpg")))
            {
                Assert.Equal(480, saved.Width);
                AssertColour(red, saved.GetPixel(240, 330));
                AssertColour(new SKColor(40, 60, 200), saved.GetPixel(20, 20));
            }
        }

        [Fact]
        public void CancelledChooserLeavesNoPicture()
        {
            var output = Run("tap Picture", "", "screen");

            Assert.False(StoreHolds("Image"));
            Assert.DoesNotContain("BaseImage", output);
            Assert.Contains("app bar: Camera | Picture\n", output);
        }

        [Fact]
        public void CameraCapturesOnlyWhenItSeesAPicture()
        {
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
        }
    }
}
