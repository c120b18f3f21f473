using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Helpers
{
    /// <summary>
    /// Textured rectangle in the XY plane, drawn as two triangles with whatever effect the caller
    /// has applied.
    /// </summary>
    public class Quad
    {
        private readonly VertexPositionTexture[] vertices;

        /// <summary>A square of ±halfSize centred at the origin, texture upright with Y up.</summary>
        public Quad(float halfSize)
            : this(-halfSize, -halfSize, halfSize, halfSize)
        {
        }

        /// <summary>
        /// A rectangle from (left, top) to (right, bottom); the texture's u = 0 lies at left and
        /// its v = 0 at bottom.
        /// </summary>
        public Quad(float left, float top, float right, float bottom)
        {
            vertices = new[]
            {
                new VertexPositionTexture(new Vector3(left, bottom, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(right, bottom, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(left, top, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(right, top, 0), new Vector2(1, 1)),
            };
        }

        /// <summary>Draws the quad as a two-triangle strip.</summary>
        public void Draw(GraphicsDevice graphicsDevice)
        {
            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
        }
    }
}
