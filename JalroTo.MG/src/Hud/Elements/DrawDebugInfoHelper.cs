/*
 * Draws a red outline around a rectangle in world space for debug display. It builds five colored
 * vertices and a BasicEffect from the given matrices, then draws a line strip with each pass of
 * the effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Hud.Elements
{
    public static class DrawDebugInfoHelper
	{
        private static readonly Color BorderColor = Color.Red;

        /// <summary>
        /// Рисует линии, показывающие границы внутреннего элемента
        /// </summary>
        public static void DrawBorders(GraphicsDevice device, Matrix view, Matrix proj, Matrix world, float x, float y, float width, float height)
        {
            // The fifth vertex repeats the first one so that the four segments of the line strip
            // close the outline. With x=0, y=0, width=10 and height=5, the path is (0,0) to (0,5)
            // to (10,5) to (10,0) and back to (0,0).
            VertexPositionColor[] vertexes = new[]{ 
                new VertexPositionColor(new Vector3(x,y,0),BorderColor),
                new VertexPositionColor(new Vector3(x,y+height,0),BorderColor),
                new VertexPositionColor(new Vector3(x+width,y+height,0),BorderColor),
                new VertexPositionColor(new Vector3(x+width,y,0),BorderColor),
                new VertexPositionColor(new Vector3(x,y,0),BorderColor),
            };
            // A new effect is built on every call and disposed after it; this is meant for debug
            // drawing only.
            var borderEffect = new BasicEffect(device)
            {
                World = world,
                View = view,
                Projection = proj,
                VertexColorEnabled = true
            };

            // Each pass must be applied before the draw call so its vertex-color shader state is
            // active. A line strip with four primitives uses all five vertices.
            foreach (EffectPass pass in borderEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.LineStrip, vertexes, 0, 4);
            }
            borderEffect.Dispose();
        }
	}
}
