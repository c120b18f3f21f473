/*
 * Screen whose LoadContent, UnloadContent and Update are empty. Initialize stores the screen
 * manager and creates a UIDrawableComponent. Draw clears the device to the lobby background color
 * and then draws that component. Activate and OnExit always return true.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.MG.Hud;
using JalroTo.MG.Platform;

namespace JalroTo.MG.Screens
{
    public class LoginScreen : IScreen
    {
        private readonly IPlatformServices platformServices;

        private JalroToScreenManager game;
        private UIDrawableComponent uiComponent;

        public LoginScreen(IPlatformServices platformServices)
        {
            this.platformServices = platformServices;
        }

        public void Initialize(JalroToScreenManager game)
        {
            this.game = game;
            uiComponent = new UIDrawableComponent(game, platformServices);
        }

        public void LoadContent()
        {
            
        }

        public void UnloadContent()
        {
            
        }

        public bool Activate()
        {
            return true;
        }

        public void Update(GameTime gameTime, TouchCollection touches)
        {
            
        }

        public void Draw(GameTime gameTime)
        {
            // Draw needs Initialize to have run, since game and uiComponent are assigned only
            // there.
            game.GraphicsDevice.Clear(HudColors.LobbyBackground);
            uiComponent.Draw(gameTime, null);
        }

        public bool OnExit()
        {
            return true;
        }
    }
}
