// Stand-in for MonoGame for Android's ResumeManager, which draws a texture while the graphics device is restored
// after the app resumes. DesktopGL never loses its device, so here it only holds what it was given.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>What to draw while the game's graphics are restored on resume.</summary>
    public class ResumeManager
    {
        private readonly IServiceProvider services;
        private readonly SpriteBatch spriteBatch;
        private readonly string resumeTextureName;
        private readonly float rotateSpeed;
        private readonly float scaleSpeed;

        /// <summary>The texture named resumeTextureName is drawn with the sprite batch, turning and scaling at the given speeds.</summary>
        public ResumeManager(IServiceProvider services, SpriteBatch spriteBatch, string resumeTextureName, float rotateSpeed, float scaleSpeed)
        {
            this.services = services;
            this.spriteBatch = spriteBatch;
            this.resumeTextureName = resumeTextureName;
            this.rotateSpeed = rotateSpeed;
            this.scaleSpeed = scaleSpeed;
        }
    }
}
