/*
 * Projects world points through view and projection matrices, either to test whether they fall
 * inside the frame or to convert them to back-buffer pixel coordinates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG
{
	public class Math3DHelper
    {
		/// <summary>
		/// Returns true when the normalized X and Y both lie in [-1, 1]; depth is not checked, so
		/// only the side and top or bottom frame edges count.
		/// </summary>
		public static bool ClipPointByCamera(Vector3 pt, Matrix viewMatrix, Matrix projectionMatrix)
		{
			Vector4 projected = new Vector4(pt, 1);
			projected = Vector4.Transform(projected, viewMatrix);
			projected = Vector4.Transform(projected, projectionMatrix);

			projected = projected/projected.W;
			if (projected.X > 1 || projected.X <- 1)
				return false;
			if (projected.Y > 1 || projected.Y < -1)
				return false;

			return true;
		}

        public static Vector2 GetScreenCoord(Vector3 pt, Matrix ViewMatrix, Matrix ProjectionMatrix, GraphicsDevice graphicsDevice)
        {
            Vector4 projected = new Vector4(pt.X, pt.Y, pt.Z, 1);
            projected = Vector4.Transform(projected, ViewMatrix);
            projected = Vector4.Transform(projected, ProjectionMatrix);

            // Divides by W, then maps [-1, 1] to [0, 1] with Y flipped so that it grows downward;
            // normalized (0.5, 0.5) on an 800x600 buffer gives (600, 150).
            projected *= 1 / projected.W;
            projected *= 0.5f;
            projected.X = projected.X + 0.5f;
            projected.Y = -projected.Y + 0.5f;
            return new Vector2(projected.X * graphicsDevice.PresentationParameters.BackBufferWidth, projected.Y * graphicsDevice.PresentationParameters.BackBufferHeight);
        }
    }
}
