/*
 * Lets the user place a photo, taken with the live camera or picked with the photo chooser, behind
 * one of several masked picture frames, then move, pinch-scale and rotate it and save the
 * composite to the media library. MainPage_Loaded reads frames.xml into FrameDatas and builds a
 * thumbnail list; when the frame changes, SelectFrame uses each frame's x, y, angle and size to
 * carry the photo's placement across. The photo is stored in isolated storage under ImageFilename
 * and shown by LoadImage, and its placement lives in the shared Transform, which is copied to
 * App.RootSavedData on navigation away and restored on return. A non-null Camera means the
 * viewfinder is open; a capture runs shutter, then Focus, then AutoFocusCompleted, then
 * CaptureImage, then onPhotoCaptured.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;
using Microsoft.Phone;
using System.IO;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Phone.Shell;
using System.Windows.Input;
using Microsoft.Devices;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Media;

namespace FakePhoto
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Isolated storage name of the current photo: SaveImage writes it, LoadImage reads it, and
        /// Reset deletes it by saving a null bitmap.
        /// </summary>
        private const String ImageFilename = "Image";

        private DispatcherTimer UpdateTimer;

        /// <summary>
        /// One entry per frame element of frames.xml, in document order, so index i matches frame
        /// i's jpg files and item i of FrameList.
        /// </summary>
        private List<FrameData> FrameDatas = new List<FrameData>();

        public MainPage()
        {
            InitializeComponent();
            // Created in the constructor so OnNavigatedTo and the touch handlers have a Transform
            // to write into before any photo is loaded.
            Transform = new Transforms();
            Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateTimer = new DispatcherTimer();
            UpdateTimer.Interval = TimeSpan.FromSeconds(0.04);
            UpdateTimer.Tick += (s2, e2) => { };
            // A saved front-facing choice on a device without a front camera is reset to Primary,
            // so StartCamera never asks for an unsupported camera type.
            if (!Microsoft.Devices.Camera.IsCameraTypeSupported(Microsoft.Devices.CameraType.FrontFacing)
                && App.RootSavedData.CamType == Microsoft.Devices.CameraType.FrontFacing
                )
            {
                App.RootSavedData.CamType = Microsoft.Devices.CameraType.Primary;
            }

            // The watermark is loaded only in trial mode; otherwise it stays null and is read only
            // inside the trial-only block below.
            BitmapImage trial = null;
            if (App.IsTrial)
            {
                trial = LoadImage("/trial.jpg");
            }

            // Each frame element needs x, y, angle and size attributes written with a dot decimal;
            // a missing attribute or an unparseable value throws here and is not caught.
            XDocument doc = XDocument.Load("frames.xml");

            foreach (var frameXml in doc.Descendants("frame"))
            {
                FrameData fd = new FrameData
                {
                    X = Double.Parse(frameXml.Attribute("x").Value, CultureInfo.InvariantCulture),
                    Y = Double.Parse(frameXml.Attribute("y").Value, CultureInfo.InvariantCulture),
                    Angle = Double.Parse(frameXml.Attribute("angle").Value, CultureInfo.InvariantCulture),
                    Size = Double.Parse(frameXml.Attribute("size").Value, CultureInfo.InvariantCulture)
                };

                Image image = new Image();
                image.Margin = new Thickness(8, 0, 8, 0);
                // Taken before the Add below, so i is this frame's zero-based index: the first
                // frame loads frame0.jpg, the second frame1.jpg.
                var i = FrameDatas.Count();
                BitmapImage img = LoadImage("/frame" + i + ".jpg");
                int thumbnailDivisor = 8;
                // The thumbnail is one eighth of the frame, with integer division; a 480x800 frame
                // gives a 60x100 bitmap.
                WriteableBitmap imgBmp = new WriteableBitmap(img.PixelWidth / thumbnailDivisor, img.PixelHeight / thumbnailDivisor);
                image.Source = img;

                ScaleTransform trans = new ScaleTransform();
                // Rendering the full-size image through this 1/8 scale fits it into the thumbnail
                // bitmap.
                trans.ScaleX = trans.ScaleY = 1.0f / thumbnailDivisor;
                image.Stretch = Stretch.Uniform;

                // A dark gray rectangle the size of the thumbnail is rendered first as a
                // background under the frame image.
                Rectangle rect = new Rectangle();
                rect.Width = imgBmp.PixelWidth;
                rect.Height = imgBmp.PixelHeight;
                rect.Stretch = Stretch.UniformToFill;
                rect.Fill = new SolidColorBrush(Colors.DarkGray);
                imgBmp.Render(rect, null);
                imgBmp.Invalidate();
                imgBmp.Render(image, trans);
                imgBmp.Invalidate();
                // In trial mode every thumbnail except the first gets the watermark, matching the
                // selection handler, which lets trial users pick only index 0.
                if (i > 0
                    && App.IsTrial
                    )
                {
                    Image wmImage = new Image();
                    wmImage.Source = trial;
                    // The same ScaleTransform is reused, now at 0.5, so the watermark covers about
                    // half the thumbnail.
                    trans.ScaleX = trans.ScaleY = 0.5;
                    wmImage.Stretch = Stretch.UniformToFill;
                    wmImage.Opacity = 0.8;
                    imgBmp.Render(wmImage, trans);
                }
                imgBmp.Invalidate();
                // The list shows the prepared thumbnail, not the full-size jpg assigned to Source
                // earlier.
                image.Source = imgBmp;
                image.VerticalAlignment = VerticalAlignment.Center;

                ListBoxItem item = new ListBoxItem();
                item.Content = image;
                FrameList.Items.Add(item);
                FrameDatas.Add(fd);
            }
            // In trial mode, picking any frame but the first asks to buy: OK opens the store page,
            // and Cancel changes nothing, leaving the new selection highlighted while the old
            // frame stays shown. Otherwise the frame is swapped by the storyboard's Completed
            // handler, not here.
            FrameList.SelectionChanged += (o3, e3) =>
            {
                if (FrameList.SelectedIndex != 0 && App.IsTrial)
                {
                    if (MessageBox.Show("Buy full version?", "Trial contains only one frame", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        new MarketplaceDetailTask() { }.Show();
                        return;
                    }
                }
                else
                {
                    ChangeFrameInStoryboard.Completed += ChangeFrameInStoryboard_Completed;
                    ChangeFrameInStoryboard.Begin();
                }
            };
            // The SelectionChanged handler is already attached, so setting SelectedIndex inside
            // SelectFrame can raise it. SelectFrame stores the saved index before setting
            // SelectedIndex, so the later readjust reads the same index as old and new: ratio 1,
            // deltas 0, and Transform is unchanged.
            SelectFrame(App.RootSavedData.SelectedFrameIndex, false);
            FrameList.CacheMode = new BitmapCache();
            BaseImage.CacheMode = new BitmapCache();
            // Touch.FrameReported reports touches for the whole app; TouchFrameReported takes
            // positions relative to FrameImage.
            Touch.FrameReported += new TouchFrameEventHandler(TouchFrameReported);
        }

        private void ChangeFrameInStoryboard_Completed(object sender, EventArgs e)
        {
            // Runs once ChangeFrameInStoryboard has finished, so the frame is replaced between
            // that storyboard and ChangeFrameOutStoryboard.
            SelectFrame(FrameList.SelectedIndex, true);
            ChangeFrameOutStoryboard.Begin();
        }

        /// <summary>
        /// Turns the mask's low byte into each frame pixel's alpha and premultiplies the color by
        /// it. The loop walks the mask's width and height with one shared index, so both bitmaps
        /// must have the same pixel size.
        /// </summary>
        protected void SetBitmapAlpha(WriteableBitmap wbmp, WriteableBitmap wbmpAlpha)
        {
            int[] pixels = wbmp.Pixels;
            int[] pixelsAlpha = wbmpAlpha.Pixels;
            int index = 0;
            for (int y = 0; y < wbmpAlpha.PixelHeight; y++)
                for (int x = 0; x < wbmpAlpha.PixelWidth; x++)
                {
                    // The low byte of an ARGB int is its blue channel; pixels whose mask value is
                    // 255 stay fully opaque and unchanged.
                    byte alphaValue = (byte)pixelsAlpha[index];
                    // Example: red 200 and alpha 128 give 200 * 128 >> 8 = 100, so a
                    // half-transparent pixel keeps half its color value.
                    if (alphaValue < 255)
                    {
                        byte blue = (byte)pixels[index];
                        byte green = (byte)(pixels[index] >> 8);
                        byte red = (byte)(pixels[index] >> 16);
                        // Premultiply the color values by the alpha value
                        pixels[index] = blue * alphaValue >> 8 |
                                                        (green * alphaValue >> 8) << 8 |
                                                        (red * alphaValue >> 8) << 16 |
                                                        alphaValue << 24;
                    }
                    index++;
                }
            wbmp.Invalidate();
        }


        /// <summary>
        /// Loads frame i and its mask, "/frame" + i + "-mask.jpg", and returns the frame with the
        /// mask applied as alpha, ready to lay over the photo.
        /// </summary>
        protected ImageSource LoadFrameImage(int i)
        {
            BitmapImage frame = LoadImage("/frame" + i + ".jpg");
            BitmapImage mask = LoadImage("/frame" + i + "-mask.jpg");
            WriteableBitmap maskedFrame = new WriteableBitmap(frame);
            WriteableBitmap maskWbmp = new WriteableBitmap(mask);
            SetBitmapAlpha(maskedFrame, maskWbmp);
            Image image = new Image();
            image.Stretch = Stretch.Uniform;
            image.Source = maskedFrame;
            maskedFrame.Render(image, null);
            maskedFrame.Invalidate();
            return maskedFrame;
        }

        /// <summary>
        /// With readjust set, carries the photo's placement from the old frame to the new one so it
        /// keeps its place inside the opening. Example: old size 100 and new size 150 multiply the
        /// scale by 1.5, and old X 20 with new X 50 moves the photo 30 to the right.
        /// </summary>
        protected void SelectFrame(int index, bool readjust)
        {
            if (readjust)
            {
                // This must be read before the assignment below overwrites the saved index with
                // the new one.
                int prevIndex = App.RootSavedData.SelectedFrameIndex;
                double scale = FrameDatas[index].Size / FrameDatas[prevIndex].Size;
                Transform.Scale.ScaleX *= scale;
                Transform.Scale.ScaleY *= scale;
                Transform.Translate.X += FrameDatas[index].X - FrameDatas[prevIndex].X;
                Transform.Translate.Y += FrameDatas[index].Y - FrameDatas[prevIndex].Y;
                Transform.Rotate.Angle += FrameDatas[index].Angle - FrameDatas[prevIndex].Angle;
            }
            // Chained assignment runs right to left: the saved index is set first, then
            // SelectedIndex, which can raise SelectionChanged.
            FrameList.SelectedIndex = App.RootSavedData.SelectedFrameIndex = index;
            BottomFrameImage.Source = FrameImage.Source = LoadFrameImage(index);
        }

        protected BitmapImage LoadImage(String filename)
        {
            Uri uri = new Uri(filename, UriKind.Relative);
            // BitmapCreateOptions.None removes the default DelayCreation, so the bitmap is created
            // at once; callers read PixelWidth and wrap the result in WriteableBitmap right away.
            return new BitmapImage(uri) { CreateOptions = BitmapCreateOptions.None };
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Restores the placement saved by SaveTransform; one saved scale is used for both
            // axes. LoadImage then clears RenderTransform if no photo is stored.
            Transform.Translate.X = App.RootSavedData.X;
            Transform.Translate.Y = App.RootSavedData.Y;
            Transform.Rotate.Angle = App.RootSavedData.Angle;
            Transform.Scale.ScaleX = Transform.Scale.ScaleY = App.RootSavedData.Scale;
            BaseImage.RenderTransform = Transform.Group;
            LoadImage();
            UpdateAppBar();
        }

        /// <summary>
        /// -1 means no two-finger gesture is in progress; OnManipulationDelta also checks it so
        /// one-finger dragging stops during a pinch.
        /// </summary>
        private double FingerDistance = -1;
        private double FingerAngle;
        private double FingerCenterX;
        private double FingerCenterY;
        private Microsoft.Devices.PhotoCamera Camera;
        private float CameraOpacity = 0.9f;

        /// <summary>
        /// Does nothing if the viewfinder is already open or the device has neither a primary nor a
        /// front camera; otherwise opens the saved camera type and hooks the shutter and focus
        /// events.
        /// </summary>
        private void StartCamera()
        {
            if (Camera != null)
                return;
            if (!Microsoft.Devices.Camera.IsCameraTypeSupported(Microsoft.Devices.CameraType.Primary)
                && !Microsoft.Devices.Camera.IsCameraTypeSupported(Microsoft.Devices.CameraType.FrontFacing)
                )
            {
                return;
            }

            Camera = new Microsoft.Devices.PhotoCamera(App.RootSavedData.CamType);
            EventHandler focusOnHalfPress = (sender, e) =>
            {
                if (Camera != null)
                    Camera.Focus();
            };
            Microsoft.Devices.CameraButtons.ShutterKeyHalfPressed += focusOnHalfPress;
            Camera.CaptureImageAvailable += onPhotoCaptured;
            Camera.Initialized += onCameraInitialized;
            Camera.AutoFocusCompleted += onAutoFocusCompleted;
            Microsoft.Devices.CameraButtons.ShutterKeyHalfPressed += onFocusPressed;
            Microsoft.Devices.CameraButtons.ShutterKeyPressed += onShutterPressed;
            CameraInStoryboard.Begin();
            // Shows the live preview through ViewfinderBrush.
            ViewfinderBrush.SetSource(Camera);
        }

        private void onFocusPressed(object sender, EventArgs e)
        {
            if (Camera != null)
            {
                Camera.Focus();
            }
        }

        /// <summary>
        /// Only asks for focus; the picture is taken in onAutoFocusCompleted once focusing ends,
        /// using DoFocusCapture to tell a capture apart from a half-press.
        /// </summary>
        private void onShutterPressed(object sender, EventArgs e)
        {
            if (Camera != null)
            {
                DoFocusCapture = true;
                Camera.Focus();
            }
        }

        /// <summary>
        /// Set by the hardware shutter or the Capture button, cleared after CaptureImage is called.
        /// </summary>
        bool DoFocusCapture;

        /// <summary>
        /// Copies the picture into memory before the finally block closes e.ImageStream, because
        /// decoding is queued to the UI thread with Dispatcher.BeginInvoke and runs after this
        /// method returns.
        /// </summary>
        private void onPhotoCaptured(object sender, ContentReadyEventArgs e)
        {
            try
            {
                MemoryStream imageStream = new MemoryStream();
                byte[] buffer = new byte[4096];
                int read;
                while ((read = e.ImageStream.Read(buffer, 0, buffer.Length)) > 0)
                    imageStream.Write(buffer, 0, read);
                imageStream.Position = 0;
                Dispatcher.BeginInvoke(() =>
                {
                    WriteableBitmap wbmp = PictureDecoder.DecodeJpeg(imageStream);
                    SaveImage(wbmp, ImageFilename);
                    LoadImage();
                    Transform = new Transforms();
                    // A new capture is rotated 90 degrees, scaled by width over height and moved
                    // 50 up; a 640x480 picture gives a scale of 1.333.
                    Transform.Rotate.Angle = 90;
                    Transform.Scale.ScaleX = Transform.Scale.ScaleY = 1.0 * wbmp.PixelWidth / wbmp.PixelHeight;
                    Transform.Translate.Y = -50;
                    BaseImage.RenderTransform = Transform.Group;
                    UpdateAppBar();
                });
                // Runs straight away on this thread, before the queued decode, so the viewfinder
                // closes first.
                CloseCamera();
            }
            finally
            {
                e.ImageStream.Close();
            }
            UpdateAppBar();
        }

        private void onAutoFocusCompleted(object sender, Microsoft.Devices.CameraOperationCompletedEventArgs e)
        {
            // Captures after the focus attempt ends, whether or not it succeeded; focus from a
            // half-press alone has DoFocusCapture false and takes no picture.
            if (DoFocusCapture)
            {
                Camera.CaptureImage();
                DoFocusCapture = false;
            }
        }

        private void onCameraInitialized(object sender, Microsoft.Devices.CameraOperationCompletedEventArgs e)
        {
            if (e.Succeeded)
            {
                // Uses the first listed resolution with either side at least 640, e.g. 640x480 but
                // not 320x240; if none qualifies, the camera keeps its default.
                foreach (var res in Camera.AvailableResolutions)
                {
                    if (res.Width >= 640 || res.Height >= 640)
                    {
                        Camera.Resolution = res;
                        break;
                    }
                }
                Dispatcher.BeginInvoke(() =>
                {
                    FrameHintInStoryboard.Begin();
                });
            }
        }

        /// <summary>
        /// Setting Camera to null is how every handler learns the viewfinder is closed: the
        /// shutter, focus and capture handlers check for null before using it, and UpdateAppBar
        /// switches back to the Camera and Picture buttons.
        /// </summary>
        private void CloseCamera()
        {
            if (Camera != null)
            {
                Camera.Dispose();
                Camera.Initialized -= onCameraInitialized;
                Camera = null;
                Dispatcher.BeginInvoke(() =>
                {
                    FrameHintOutStoryboard.Begin();
                });
                UpdateAppBar();
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While the viewfinder is open, Back closes it and stays on the page instead of
            // navigating away.
            if (Camera != null)
            {
                CloseCamera();
                e.Cancel = true;
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            CloseCamera();
            // Saving here lets OnNavigatedTo restore the same placement when the page is shown
            // again.
            SaveTransform();
        }

        private void SaveTransform()
        {
            App.RootSavedData.X = Transform.Translate.X;
            App.RootSavedData.Y = Transform.Translate.Y;
            App.RootSavedData.Angle = Transform.Rotate.Angle;
            // Only ScaleX is stored; every scale assignment in this file sets ScaleX and ScaleY to
            // the same value.
            App.RootSavedData.Scale = Transform.Scale.ScaleX;
        }

        double Distance(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Two or more touch points on the first frame record a baseline; later frames set scale,
        /// rotation and position from it. Any other count ends the gesture. Touch frames that can't
        /// be mapped to FrameImage are ignored.
        /// </summary>
        void TouchFrameReported(object sender, TouchFrameEventArgs e)
        {
            TouchPointCollection points;
            try
            {
                points = e.GetTouchPoints(FrameImage);
                if (points == null)
                    return;
            }
            catch (ArgumentException)
            {
                return;
            }
            List<TouchPoint> pp = points.ToList();
            if (pp.Count() > 1)
            {
                // Twice the finger distance, at least 10 before doubling, so the value is never
                // below 20.
                double distance = 2 * Math.Max(10, Distance(pp[0].Position.X - pp[1].Position.X, pp[0].Position.Y - pp[1].Position.Y));
                double angle = (Math.Atan2(pp[0].Position.X - pp[1].Position.X, pp[0].Position.Y - pp[1].Position.Y) * 180 / Math.PI);
                double centerX = (pp[0].Position.X + pp[1].Position.X) / 2;
                double centerY = (pp[0].Position.Y + pp[1].Position.Y) / 2;
                if (FingerDistance < 0)
                {
                    // Dividing by the current scale makes later scales continue from it: at scale
                    // 2 and distance 200 the baseline is 100, and spreading to 300 gives scale 3.
                    FingerDistance = distance / Transform.Scale.ScaleX;
                    // Adding the current rotation works the same way: rotation 30 and finger angle
                    // 10 store 40, and turning the fingers to 0 yields rotation 40.
                    FingerAngle = angle + Transform.Rotate.Angle;
                }
                else
                {
                    // The scale is clamped to the range 0.1 to 10.
                    Transform.Scale.ScaleX = Transform.Scale.ScaleY = Math.Min(Math.Max(0.1f, distance / FingerDistance), 10);
                    Transform.Rotate.Angle = FingerAngle - angle;
                    // The first frame only stores the center, so movement of the midpoint between
                    // fingers is applied from the second frame on.
                    Transform.Translate.X += centerX - FingerCenterX;
                    Transform.Translate.Y += centerY - FingerCenterY;
                    BaseImage.RenderTransform = Transform.Group;
                }
                FingerCenterX = centerX;
                FingerCenterY = centerY;
            }
            else
            {
                FingerDistance = -1;
            }
        }

        WriteableBitmap FaceBitmap;

        PhotoChooserTask PhotoChooser;

        private Microsoft.Phone.Tasks.CameraCaptureTask CameraCaptureTask;

        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
            if (Camera == null)
                FrameHintOutStoryboard.Begin();
        }

        Transforms Transform;

        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            base.OnManipulationDelta(e);
            // One-finger drag moves the photo only when no pinch is running and a photo is loaded.
            if (FingerDistance < 0
                && FaceBitmap != null
                )
            {
                Transform.Translate.X += e.DeltaManipulation.Translation.X;
                Transform.Translate.Y += e.DeltaManipulation.Translation.Y;
                BaseImage.RenderTransform = Transform.Group;
            }
            if (Camera == null)
                FrameHintInStoryboard.Begin();
        }

        /// <summary>
        /// Reads and decodes the stored photo; any exception, such as a missing file, is swallowed
        /// and treated as no photo: FaceBitmap becomes null and the placement transform is removed.
        /// </summary>
        protected void LoadImage()
        {
            WriteableBitmap wbmp = null;
            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                using (IsolatedStorageFileStream stream = store.OpenFile(ImageFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    wbmp = PictureDecoder.DecodeJpeg(stream);
                    if (wbmp != null)
                    {
                        // Keeps the scale and rotation centers at the middle of BaseImage, so
                        // pinches turn the photo around its center; a new handler is added on each
                        // successful load.
                        BaseImage.SizeChanged += (o, e) =>
                        {
                            Transform.Scale.CenterX = Transform.Rotate.CenterX = e.NewSize.Width / 2;
                            Transform.Scale.CenterY = Transform.Rotate.CenterY = e.NewSize.Height / 2;
                        };
                    }
                    BaseImage.Source = wbmp;
                    FaceBitmap = wbmp;
                }
            }
            catch (Exception)
            {
            }
            if (wbmp == null)
            {
                var bitmap = new BitmapImage(new Uri("empty.png", UriKind.Relative));
                BaseImage.Source = wbmp;
                FaceBitmap = null;
                BaseImage.RenderTransform = null;
            }
        }

        private void SaveImage(System.IO.Stream inputStream, String outFilename)
        {
            WriteableBitmap wbmp = PictureDecoder.DecodeJpeg(inputStream);
            SaveImage(wbmp, outFilename);

        }

        /// <summary>
        /// Any existing file is deleted first, so a null bitmap simply removes the stored photo,
        /// which Reset relies on. JPEG quality is 85.
        /// </summary>
        private void SaveImage(WriteableBitmap wbmp, String outFilename)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(outFilename))
                {
                    store.DeleteFile(outFilename);
                }
                if (wbmp != null)
                {
                    IsolatedStorageFileStream outputStream = store.CreateFile(outFilename);
                    wbmp.SaveJpeg(outputStream, wbmp.PixelWidth, wbmp.PixelHeight, 0, 85);
                    outputStream.Close();
                }
                store.Dispose();
            }

        }

        /// <summary>
        /// Copies an app resource image into isolated storage; a missing resource or decode error
        /// is ignored.
        /// </summary>
        private void SaveImage(String inFilename, String outFilename)
        {
            Uri resourceUri = new Uri(inFilename, UriKind.Relative);
            try
            {
                System.IO.Stream stream = System.Windows.Application.GetResourceStream(resourceUri).Stream;
                SaveImage(stream, outFilename);
            }
            catch (Exception)
            {
            }
        }

        private void OnImageSelect(object sender, MouseEventArgs e)
        {
            ChooseImage();
        }

        private void ChooseImage()
        {
            // PhotoChooser stays non-null while the chooser is open, so a second tap can't launch
            // it again; OnPhotoChooserCompleted clears it.
            if (PhotoChooser != null)
                return;
            PhotoChooser = new Microsoft.Phone.Tasks.PhotoChooserTask();
            PhotoChooser.Completed += new EventHandler<PhotoResult>(OnPhotoChooserCompleted);
            PhotoChooser.Show();
        }

        private void OnPhotoChooserCompleted(object sender, PhotoResult args)
        {
            // A cancelled or failed pick leaves the current photo and placement as they were.
            if (args.TaskResult == TaskResult.OK)
            {
                BitmapImage image = new BitmapImage();
                // The photo is written to storage and reloaded from there, so it survives restarts
                // like a camera capture; the fresh placement moves it 100 up and is saved at once.
                SaveImage(args.ChosenPhoto, ImageFilename);
                image.SetSource(args.ChosenPhoto);
                LoadImage();
                Transform = new Transforms();
                Transform.Translate.Y = -100;
                BaseImage.RenderTransform = Transform.Group;
                SaveTransform();
                UpdateAppBar();
            }
            PhotoChooser = null;
            CameraCaptureTask = null;
        }

        /// <summary>
        /// Builds a width x height image: the photo drawn with a copy of Transform, then the masked
        /// frame on top. The copy's centers are set to the output's middle rather than BaseImage's
        /// size, leaving the on-screen Transform untouched.
        /// </summary>
        private WriteableBitmap CombineImages(WriteableBitmap faceBmp, ImageSource frameImage, int width, int height)
        {
            WriteableBitmap wbmp = new WriteableBitmap(width, height);
            Image image = new Image();
            image.Width = width;
            image.Height = height;
            image.Stretch = Stretch.Uniform;
            image.Source = faceBmp;
            Transforms trans = new Transforms();
            trans.Rotate.Angle = Transform.Rotate.Angle;
            trans.Scale.ScaleX = Transform.Scale.ScaleX;
            trans.Scale.ScaleY = Transform.Scale.ScaleY;
            trans.Translate.X = Transform.Translate.X;
            trans.Translate.Y = Transform.Translate.Y;
            trans.Scale.CenterX = trans.Rotate.CenterX = width / 2;
            trans.Scale.CenterY = trans.Rotate.CenterY = height / 2;
            image.RenderTransform = null;
            wbmp.Render(image, trans.Group);
            image.RenderTransform = null;
            image.Source = frameImage;
            image.Stretch = Stretch.Uniform;
            wbmp.Render(image, null);
            wbmp.Invalidate();
            return wbmp;
        }

        /// <summary>
        /// Queued with BeginInvoke so it can be called from the camera thread, as CloseCamera does
        /// inside onPhotoCaptured. With the viewfinder open only Capture is shown; otherwise Camera
        /// and Picture. Save is added whenever a photo is loaded.
        /// </summary>
        private void UpdateAppBar()
        {
            Dispatcher.BeginInvoke(() =>
            {
                ApplicationBar.Buttons.Clear();
                if (Camera != null)
                {
                    ApplicationBarIconButton shutterControl = new ApplicationBarIconButton();
                    shutterControl.Click += new EventHandler(ApplicationBarIconButton_Shutter);
                    shutterControl.IconUri = new Uri("/appbar.feature.shutter.rest.png", UriKind.Relative);
                    shutterControl.Text = "Capture";
                    ApplicationBar.Buttons.Add(shutterControl);
                }
                else
                {
                    ApplicationBarIconButton camControl = new ApplicationBarIconButton();
                    camControl.Click += new EventHandler(ApplicationBarIconButton_Camera);
                    camControl.IconUri = new Uri("/appbar.feature.camera.rest.png", UriKind.Relative);
                    camControl.Text = "Camera";
                    ApplicationBar.Buttons.Add(camControl);
                    ApplicationBarIconButton controlSelect = new ApplicationBarIconButton();
                    controlSelect.Click += new EventHandler(ApplicationBarIconButton_Select);
                    controlSelect.IconUri = new Uri("/appbar.folder.rest.png", UriKind.Relative);
                    controlSelect.Text = "Picture";
                    ApplicationBar.Buttons.Add(controlSelect);
                }
                if (FaceBitmap != null)
                {
                    ApplicationBarIconButton controlSave = new ApplicationBarIconButton();
                    controlSave.Click += new EventHandler(ApplicationBarIconButton_Save);
                    controlSave.IconUri = new Uri("/appbar.save.rest.png", UriKind.Relative);
                    controlSave.Text = "Save";
                    ApplicationBar.Buttons.Add(controlSave);
                }
            });
        }

        /// <summary>
        /// Renders the composite, writes it to isolated storage as Temp.jpg, then hands that file
        /// to MediaLibrary.SavePicture. With no photo it returns after starting SaveStoryboard.
        /// </summary>
        private void ApplicationBarIconButton_Save(object sender, EventArgs e)
        {
            SaveStoryboard.Begin();
            MediaLibrary library = new MediaLibrary();
            string filename = "Temp.jpg";
            WriteableBitmap wbmp = ProcessedImage();
            if (wbmp == null)
                return;
            SaveImage(wbmp, filename);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var file = store.OpenFile(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    library.SavePicture("SavedPicture.jpg", file);
                }
            }
        }

        private void ApplicationBarIconButton_Camera(object sender, EventArgs e)
        {
            // Reset deletes the stored photo before the viewfinder opens, so the capture replaces
            // it.
            Reset();
            StartCamera();
            UpdateAppBar();
        }

        private void ApplicationBarIconButton_Select(object sender, EventArgs e)
        {
            ChooseImage();
        }

        private void ApplicationBarMenuItem_SwitchCamera(object sender, EventArgs e)
        {
            CloseCamera();
            // Toggles between the two cameras: Primary becomes FrontFacing only when a front
            // camera exists, and FrontFacing always becomes Primary.
            App.RootSavedData.CamType = App.RootSavedData.CamType == CameraType.FrontFacing || !Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.FrontFacing) ? CameraType.Primary : CameraType.FrontFacing;
            StartCamera();
        }

        private void ApplicationBarMenuItem_Help(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/HelpPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void ApplicationBarMenuItem_Reset(object sender, EventArgs e)
        {
            Reset();
            UpdateAppBar();
        }

        private void Reset()
        {
            WriteableBitmap wbmp = null;
            // A null bitmap makes SaveImage just delete the stored file, so LoadImage then finds
            // no photo and clears the view.
            SaveImage(wbmp, ImageFilename);
            LoadImage();
            CloseCamera();
        }

        private void ApplicationBarIconButton_Shutter(object sender, EventArgs e)
        {
            // Same path as the hardware shutter: focus first, capture in onAutoFocusCompleted.
            if (Camera != null)
            {
                DoFocusCapture = true;
                Camera.Focus();
            }
        }

        private void ApplicationBarIconButton_Process(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/EffectsPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private WriteableBitmap ProcessedImage()
        {
            if (FaceBitmap == null)
                return null;
            // The output is 480x800; with no photo there is nothing to combine and null is
            // returned.
            return CombineImages(FaceBitmap, FrameImage.Source, 480, 800);
        }
    }
}
