/*
 * A plain mutable 2D box given by its lower corner Min and upper corner Max, with width, height
 * and their ratio worked out again on each read. Nothing keeps Min below Max, so a reversed box
 * gives negative sizes.
 */
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Helpers
{
    /// <summary>
    /// 2D отображение (Axis-aligned bounding box)
    /// </summary>
    public struct Aabb2
    {
        public Vector2 Min;
        public Vector2 Max;

        public Aabb2(Vector2 min, Vector2 max)
        {
            this.Min = min;
            this.Max = max;
        }

        public Aabb2(float minX, float minY, float maxX, float maxY)
        {
            this.Min = new Vector2(minX, minY);
            this.Max = new Vector2(maxX, maxY);
        }

        public float Width
        {
            get
            {
                return Max.X - Min.X;
            }
        }

        public float Height
        {
            get
            {
                return Max.Y - Min.Y;
            }
        }

        /// <summary>
        /// Отношение width к height.
        /// </summary>
        public float Aspect
        {
            get
            {
                // A zero height gives an infinite or NaN ratio under float division, not an
                // exception.
                return this.Width / this.Height;
            }
        }

        /// <summary>
        /// Unit box from (0,0) to (1,1): width and height 1, aspect 1.
        /// </summary>
        public static readonly Aabb2 Square = new Aabb2(0,0,1,1);
    }
}
