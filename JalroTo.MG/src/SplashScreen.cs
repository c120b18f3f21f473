/*
 * Shows a splash image while the rest of the game loads. Initialize must come before LoadContent,
 * which needs the manager's graphics device and content manager to create the sprite batch and
 * load the texture. Update counts its calls; on the second call after LoadContent it runs
 * LoadContentAction, if one is set, and then calls the manager's DoExit. Draw clears the screen to
 * black and draws the texture centred at three quarters of the screen height, keeping its aspect
 * ratio.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.MG.Platform;
using JalroTo.Logging;

namespace JalroTo.MG
{
    public class SplashScreen : IScreen
    {
        private readonly IDeviceInfoService deviceInfoService;

        Texture2D splashTexture;
        JalroToScreenManager game;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Number of Update calls needed before the load runs: with 2, the first call returns early
        /// and the second one loads.
        /// </summary>
        private const int DrawSplashCountBeforeLoadContent = 2;
        private int drawSplashCount;

        public Action LoadContentAction;

        public SplashScreen (IDeviceInfoService deviceInfoService)
        {
            this.deviceInfoService = deviceInfoService;
        }
        #region IScreen

        public void LoadContent ()
        {
            LogManager.GetLogger ("SplashScreen").Debug ("Star Load content");

            spriteBatch = new SpriteBatch (game.GraphicsDevice);

            splashTexture = game.Content.Load<Texture2D> ("Textures/splash");

            LogManager.GetLogger ("SplashScreen").Debug ("End Load content");

            // Resetting the count here makes a reloaded splash screen wait again before loading.
            drawSplashCount = 0;
        }

        /// <summary>
        /// Needs LoadContent to have run first; otherwise the null fields throw.
        /// </summary>
        public void UnloadContent ()
        {
            splashTexture.Dispose ();
            splashTexture = null;

            spriteBatch.Dispose ();
            spriteBatch = null;
        }

        public void Initialize (JalroToScreenManager game)
        {
            this.game = game;
        }

        public bool Activate ()
        {
            return true;
        }

        public void Update (GameTime gameTime, TouchCollection touches)
        {
            drawSplashCount++;

            // То, что перед Menu - сплэш-скрин отображается - пока это устоявшееся во всех играх решение :)
            if (drawSplashCount < DrawSplashCountBeforeLoadContent) {
                return;

            }

            // LoadContentAction is a public field that may be left null, in which case Update goes
            // straight to DoExit.
            if (LoadContentAction != null) {
                LoadContentAction ();
            }
            game.DoExit ();
        }

        public void Draw (GameTime gameTime)
        {
            // Покажем окно, предварительно очистив его от мусора
            GraphicsDevice device = game.GraphicsDevice;
            device.Clear (Color.Black);

            spriteBatch.Begin ();

            int screenWidth;
            int screenHeight;
            int textureHeight;
            int textureWidth;
            int xOrigin;
            int yOrigin;

            screenWidth = device.Viewport.Width;
            screenHeight = device.Viewport.Height;

            // Image height is three quarters of the viewport, and width follows the texture's
            // aspect ratio. For example, on a 1280 by 720 viewport with a 1024 by 512 texture, the
            // height is 540, the width is 1080 and the origin is 100, 90.
            textureHeight = screenHeight * 3 / 4;
            textureWidth = (int)((float)(textureHeight * splashTexture.Width) / splashTexture.Height);
            xOrigin = (screenWidth - textureWidth) / 2;
            yOrigin = (screenHeight - textureHeight) / 2;

            spriteBatch.Draw (splashTexture,
                          new Rectangle (xOrigin, yOrigin, textureWidth, textureHeight),
                          Color.White);
            spriteBatch.End ();
        }

        public bool OnExit ()
        {
            return true;
        }

        #endregion
    }
}
