// Stand-in for MonoGame for Android's ResumeManager, which draws a texture while the graphics device is restored
// after the app resumes. DesktopGL never loses its device, so here it draws nothing.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>What to draw while the game's graphics are restored on resume.</summary>
    public class ResumeManager
    {
        /// <summary>The texture named resumeTextureName is drawn with the sprite batch, turning and scaling at the given speeds.</summary>
        public ResumeManager(IServiceProvider services, SpriteBatch spriteBatch, string resumeTextureName, float rotateSpeed, float scaleSpeed)
        {
        }
    }
}
