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
    }
}
