using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG
{
	public class Math3DHelper
    {
		/// <summary>
		/// Returns true only when the projected point lies inside the view horizontally and
		/// vertically; depth is not checked.
		/// </summary>
		public static bool ClipPointByCamera(Vector3 pt, Matrix viewMatrix, Matrix projectionMatrix)
		{
			Vector4 ptt = new Vector4(pt, 1);
			ptt = Vector4.Transform(ptt, viewMatrix);
			ptt = Vector4.Transform(ptt, projectionMatrix);

			ptt = ptt/ptt.W;
			if (ptt.X > 1 || ptt.X <- 1)
				return false;
			if (ptt.Y > 1 || ptt.Y < -1)
				return false;

			return true;
		}

        public static Vector2 GetScreenCoord(Vector3 pt, Matrix ViewMatrix, Matrix ProjectionMatrix, GraphicsDevice graphicsDevice)
        {
            Vector4 ptt = new Vector4(pt.X, pt.Y, pt.Z, 1);
            ptt = Vector4.Transform(ptt, ViewMatrix);
            ptt = Vector4.Transform(ptt, ProjectionMatrix);

            // Perspective divide to normalized device coordinates in the range -1 to 1.
            ptt *= 1 / ptt.W;
            ptt *= 0.5f;
            ptt.X = ptt.X + 0.5f;
            // Y is flipped because screen rows grow downward; e.g. NDC (0, 1) maps to the top
            // centre (0.5, 0).
            ptt.Y = -ptt.Y + 0.5f;
            return new Vector2(ptt.X * graphicsDevice.PresentationParameters.BackBufferWidth, ptt.Y * graphicsDevice.PresentationParameters.BackBufferHeight);
        }
    }
}
