/*
 * Groups rotation, scaling and translation into one transform whose parts can each be changed on
 * their own.
 */
using Microsoft.Devices;
using System.Windows.Media;

namespace FakePhoto
{
    class Transforms
    {
        public ScaleTransform Scale;
        public TranslateTransform Translate;
        public RotateTransform Rotate;
        public TransformGroup Group;

        public Transforms()
        {
            Group = new TransformGroup();
            Scale = new ScaleTransform();
            Rotate = new RotateTransform();
            Translate = new TranslateTransform();

            // Order matters: rotation applies first, then scaling, then translation, so the offset
            // is neither rotated nor scaled.
            Group.Children.Add(Rotate);
            Group.Children.Add(Scale);
            Group.Children.Add(Translate);
        }

    }
}
