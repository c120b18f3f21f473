/*
 * Provides playback controls: rewind, play/pause and fast-forward buttons cut from one sprite
 * atlas into three cells, plus DeltaTime, which rescales a frame's time step to match. Update
 * merges keyboard input (Space toggles pause, Left/Right hold) with button presses into the REW
 * and FF flags. OnTap switches pause from the play and pause buttons. DeltaTime reads the flags
 * left by the latest Update.
 */
using System;
using System.Linq;
using JalroTo.Client.Logic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.HudElements;

namespace JalroTo.MG.Input
{
    public class PlayerControlsPanel : GroupElement
    {
		#region Private fields
		private SpriteButtonElement buttonPlay;
		private SpriteButtonElement buttonPause;
		private SpriteButtonElement buttonRew;
		private SpriteButtonElement buttonFF;

		Texture2D gameButtonsAtlas;

		bool bPause;
		bool REW, FF;
		#endregion Private fields
		
		/// <summary>
		/// While rewinding, the step is negated and scaled by 24 up to 1: dt 0.016 gives −0.384,
		/// and FF gives 0.384. Pause then multiplies by 0.05, so a paused FF frame is 0.0192, and a
		/// plain paused frame is 0.
		/// </summary>
		public double DeltaTime(double dt)
		{
			// StartREW is kept current while not rewinding, so on the first paused rewind frame
			// less than 0.25 s has passed and dt is 0. A paused rewind then steps at most once per
			// 0.25 s of real time.
			if (!REW)
				StartREW = DateTime.UtcNow;
			if (REW)
			{
				dt = -Math.Min(24 * dt, 1);

				if (bPause && (DateTime.UtcNow - StartREW).TotalSeconds < 0.25)
					dt = 0;
				else
					StartREW = DateTime.UtcNow;
			}
			else if (FF)
				dt = Math.Min(24 * dt, 1);
			else if (bPause)
				dt = 0;

			if (bPause)
				dt *= 0.05;

			return dt;
		}

		DateTime StartREW = DateTime.UtcNow;

        public PlayerControlsPanel(JalroToScreenManager game, HudRenderInfo renderInfo) 
            : base(renderInfo)
        {
			int backBufferHeight = game.GraphicsDevice.PresentationParameters.BackBufferHeight;
			int backBufferWidth = game.GraphicsDevice.PresentationParameters.BackBufferWidth;
			float aspect = (float)backBufferWidth / (float)backBufferHeight;
			// The size is 0.2/aspect, scaled by the share of the back buffer height that 3 inches
			// takes (at most 0.9). Example: 1920×1080 at 160 DPI gives 0.1125 × 0.444 ≈ 0.05, so
			// the panel is 0.15 of WidthDip wide.
			float relSize = (0.2f / aspect);
			float maxRelSize = 3 * RenderInfo.ScreenDensity.DPI / backBufferHeight;
			maxRelSize = MathHelper.Clamp(maxRelSize, 0, 0.9f);
			relSize *= maxRelSize;
			Visible = true;
			Width = 3 * relSize * RenderInfo.WidthDip;
			Height = Width / 4;
			X = 0 + relSize * 0.2f * RenderInfo.WidthDip;
			Y = 0 - Height / 2.0f;


			gameButtonsAtlas = game.Content.Load<Texture2D>(@"Textures/GameButtonsAtlas");
			

			{
				// The panel is split into three equal cells in a row, with rewind on the left,
				// play/pause in the middle and fast-forward on the right.
				float cellHeight = Height;
				float cellWidth = Width / 3.0f;

				buttonRew = new SpriteButtonElement(renderInfo, gameButtonsAtlas,
					new Rectangle(294, 144, 98, 72), new Rectangle(294, 216, 98, 72), new Rectangle(294, 216, 98, 72));
				buttonRew.Name = "buttonRew";
				buttonRew.Width = cellWidth; buttonRew.Height = cellHeight;
				buttonRew.X = 0 * cellWidth;
				buttonRew.Y = 1 * cellHeight;
				AddChild(buttonRew);
				buttonFF = new SpriteButtonElement(renderInfo, gameButtonsAtlas,
					new Rectangle(196, 144, 98, 72), new Rectangle(196, 216, 98, 72), new Rectangle(196, 216, 98, 72));
				buttonFF.Name = "buttonFF";
				buttonFF.Width = cellWidth; buttonFF.Height = cellHeight;
				buttonFF.X = 2 * cellWidth;
				buttonFF.Y = 1 * cellHeight;
				AddChild(buttonFF);

				buttonPlay = new SpriteButtonElement(renderInfo, gameButtonsAtlas,
					new Rectangle(196, 0, 98, 72), new Rectangle(196, 72, 98, 72), new Rectangle(196, 72, 98, 72));
				buttonPlay.Name = "buttonPlay";

				buttonPause = new SpriteButtonElement(renderInfo, gameButtonsAtlas,
					new Rectangle(294, 0, 98, 72), new Rectangle(294, 72, 98, 72), new Rectangle(294, 72, 98, 72));
				buttonPause.Name = "buttonPause";
				
				// Play and pause share the middle cell, and Update keeps exactly one of them
				// visible.
				buttonPlay.Width = buttonPause.Width = cellWidth; buttonPlay.Height = buttonPause.Height = cellHeight;
				buttonPlay.X = buttonPause.X = 1 * cellWidth;
				buttonPlay.Y = buttonPause.Y = 1 * cellHeight; 

				AddChild(buttonPlay);
				AddChild(buttonPause);
				buttonPause.Visible = false;

				buttonRew.Tap += OnTap;
				buttonFF.Tap += OnTap;

				buttonPause.Tap += OnTap;
				buttonPlay.Tap += OnTap;
			}
		}

		/// <summary>
		/// Taps on rewind and fast-forward are only marked processed, since those buttons act
		/// through IsPressed in Update.
		/// </summary>
		private void OnTap(object sender, TapEventArgs e)
		{

			if (sender == buttonPause)
				bPause = true;
			if (sender == buttonPlay)
				bPause = false;
			e.IsProcessed = true;
		}

		public override void Update(GameTime gameTime)
		{
			if (Keyboard.IsPressKey(Keys.Space))
				bPause = !bPause;

			// Everything is cleared on every frame so a hold ends when its input stops.
			// ExternalPressed is set from the keyboard alone, before the touch state is ORed into
			// REW and FF.
			buttonRew.ExternalPressed = buttonFF.ExternalPressed = REW = FF = false;
			REW |= Keyboard.GetState().IsKeyDown(Keys.Left);
			buttonRew.ExternalPressed = REW;
			FF |= Keyboard.GetState().IsKeyDown(Keys.Right);
			buttonFF.ExternalPressed = FF;
			REW |= buttonRew.IsPressed;
			FF |= buttonFF.IsPressed;

			// Play is shown while paused, and pause is shown while running.
			buttonPlay.Visible = bPause;
			buttonPause.Visible = !bPause;
		}
    }
}
