/*
 * Holds a position, a rotation angle and a size as four plain doubles with no checks; the empty
 * constructor leaves all four at zero.
 */
namespace FakePhoto
{
    class FrameData
    {
        double x, y, angle, size;

        public FrameData()
        {

        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
        public double Angle
        {
            get { return angle; }
            set { angle = value; }
        }
        public double Size
        {
            get { return size; }
            set { size = value; }
        }
    }
}
