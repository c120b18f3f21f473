using Microsoft.Xna.Framework;

namespace JalroTo.MG.Helpers
{
    /// <summary>
    /// Axis-aligned rectangle in doubles: X, Y is the corner with the smaller coordinates.
    /// </summary>
    public struct Rectd
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public Rectd(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>Y + Height.</summary>
        public double Bottom
        {
            get { return Y + Height; }
        }

        /// <summary>Moves the rectangle by dx, dy.</summary>
        public void Offset(double dx, double dy)
        {
            X += dx;
            Y += dy;
        }

        /// <summary>Scales position and size about the origin.</summary>
        public void Scale(double scaleX, double scaleY)
        {
            X *= scaleX;
            Y *= scaleY;
            Width *= scaleX;
            Height *= scaleY;
        }

        /// <summary>Whether the point lies inside, edges included.</summary>
        public bool Contains(Vector2 point)
        {
            return point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;
        }
    }
}
