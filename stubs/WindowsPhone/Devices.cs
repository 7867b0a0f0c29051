// Stands in for Microsoft.Devices: the phone's cameras and camera button. The picture that the camera
// sees is a file whose path is read from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Devices
{
    /// <summary>
    /// Imitates the phone's cameras. Opening, focusing and capturing post their events through the
    /// current dispatcher, and a disposed camera drops any event still queued. Unlike the real API,
    /// which reports the phone's own hardware, front-facing support here is a static switch that
    /// tests can flip. CameraButtons lets the host raise the shutter events directly.
    /// </summary>
    public enum CameraType
    {
        Primary,
        FrontFacing
    }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public bool Succeeded { get; internal set; }
    }

    public class ContentReadyEventArgs : EventArgs
    {
        public Stream ImageStream { get; internal set; }
    }

    public abstract class Camera : IDisposable
    {
        internal static bool FrontFacingSupportedForTest = true;
        private bool disposed;

        public IEnumerable<Size> AvailableResolutions { get; } = new[]
        {
            new Size { Width = 320, Height = 240 },
            new Size { Width = 640, Height = 480 },
            new Size { Width = 1280, Height = 960 }
        };
        public Size Resolution { get; set; }
        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;

        protected Camera(CameraType type)
        {
            if (!IsCameraTypeSupported(type))
            {
                throw new InvalidOperationException("This phone has no " + type + " camera");
            }
            Console.WriteLine("camera opened: " + type);
            Raise(() => Initialized?.Invoke(this, new CameraOperationCompletedEventArgs { Succeeded = true }));
        }

        public static bool IsCameraTypeSupported(CameraType type)
        {
            return type == CameraType.Primary || FrontFacingSupportedForTest;
        }

        public void Dispose()
        {
            disposed = true;
        }

        protected void Raise(Action callback)
        {
            Dispatcher.Current.BeginInvoke(() =>
            {
                if (!disposed)
                {
                    callback();
                }
            });
        }
    }

    public class PhotoCamera : Camera
    {
        public event EventHandler<CameraOperationCompletedEventArgs> AutoFocusCompleted;
        public event EventHandler<ContentReadyEventArgs> CaptureImageAvailable;

        public PhotoCamera(CameraType type) : base(type)
        {
        }

        public void Focus()
        {
            Raise(() => AutoFocusCompleted?.Invoke(this, new CameraOperationCompletedEventArgs { Succeeded = true }));
        }

        public void CaptureImage()
        {
            Console.WriteLine("camera: the path of the picture it sees (empty captures nothing)");
            var path = Console.ReadLine()?.Trim();
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                var picture = new MemoryStream(File.ReadAllBytes(path));
                Raise(() => CaptureImageAvailable?.Invoke(this, new ContentReadyEventArgs { ImageStream = picture }));
            }
        }
    }

    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyHalfPressed;
        public static event EventHandler ShutterKeyPressed;

        internal static void Press(bool full)
        {
            (full ? ShutterKeyPressed : ShutterKeyHalfPressed)?.Invoke(null, EventArgs.Empty);
        }
    }
}
