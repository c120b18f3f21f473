/*
 * Lifecycle contract for one screen: Initialize binds it to the screen manager, content loads and
 * unloads, and Update receives each frame's touches alongside Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace JalroTo.MG
{
    /// <summary>
    /// Интерфейс для экрана.
    /// </summary>
    public interface IScreen
    {
        void Initialize(JalroToScreenManager game);

        void LoadContent();

        void UnloadContent();

        bool Activate();

        void Draw(GameTime gameTime);

        void Update(GameTime gameTime, TouchCollection touches);

        bool OnExit();
    }
}
