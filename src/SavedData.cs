/*
 * Holds the state App writes to isolated storage settings on deactivation or closing and reads
 * back on launch or activation.
 */
using Microsoft.Devices;
using System.Windows;

namespace FakePhoto
{
    public class SavedData
    {
        public double X;
        public double Y;
        public double Angle;
        public double Scale;

        public CameraType CamType;
        public int SelectedFrameIndex;
        public SavedData()
        {
            Scale = 1;
            CamType = CameraType.FrontFacing;
        }
    }
}
