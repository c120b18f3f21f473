/*
 * Keeps two UDP send counters and a stopwatch that starts timing when the object is built. The
 * LoadContent, Update and Draw methods take the content, connection and drawing objects of a game
 * loop, but their bodies contain no statements.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.Client.Transport;
using JalroTo.MG.Hud;

namespace JalroTo.MG.Helpers
{ 
    public class NetworkStatistic
    {
        private int lastUdpSends;
        private int showUdpSends;
        private readonly Stopwatch stopwatch = new Stopwatch();

        public NetworkStatistic()
        {
            stopwatch.Start();
            lastUdpSends = 0;
        }
        public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
        {
        }

        public void Update(IGameServerConnection gameServerConnection)
        {
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont mainFont, HudRenderInfo RenderInfo, GraphicsDevice GraphicsDevice)
        {
        }

    }
}
