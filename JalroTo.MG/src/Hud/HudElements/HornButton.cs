/*
 * A horn button that counts as held while it is touched or while the Enter key is down. Touch
 * state comes from Drag events and key state is polled in Update, and ControlState combines them.
 * Draw uses ControlState to pick the cap texture and passes a stopwatch to the tip label. That
 * stopwatch restarts at construction and on every press.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Input;
using Keyboard = JalroTo.MG.Input.Keyboard;

namespace JalroTo.MG.Hud.HudElements
{
	public class HornButton : GroupElement
	{
		#region ReadOnly fields
		private readonly ModelElement bottom;
		private readonly ModelElement buttonModel;
		private readonly Texture2D textureOn;
		private readonly Texture2D textureOff;
		#endregion
		#region Private state
		private bool isTouchHeld, isKeyHeld;
		/// <summary>
		/// DrawTips receives this stopwatch, so restarting it is how a press affects the tip label.
		/// </summary>
		private Stopwatch viewTipsStopwatch = new Stopwatch();
		#endregion Private state

		public HornButton(HudRenderInfo renderInfo, ModelElement bottom, ModelElement buttonModel, Texture2D textureOn, Texture2D textureOff)
			: base(renderInfo)
		{
			viewTipsStopwatch.Restart();
			this.bottom = bottom;
			this.buttonModel = buttonModel;
			this.textureOn = textureOn;
			this.textureOff = textureOff;
			Alpha = 1f;
			buttonModel.Texture = textureOff;
			// Claiming the drag makes this element receive the Drag events that track the touch
			// hold.
			CanStartDrag += OnCanStartDrag;
			Drag += OnDrag;
			AddChild(bottom);
		}

		/// <summary>
		/// A non-short-circuit OR of two bools; it gives the same result as ||.
		/// </summary>
		public bool ControlState { get { return isTouchHeld | isKeyHeld; } }

		public float Alpha { get; set; }

		public override void Draw(DrawElementContext context)
		{
			bottom.Draw(context);
			// Alpha and texture are pushed onto the cap on every draw, while the base keeps the
			// alpha set when it was built.
			buttonModel.Alpha = Alpha;
			// The texture reflects the key state from the last Update, since Draw only reads the
			// stored flags.
			buttonModel.Texture = ControlState ? textureOn : textureOff;
			buttonModel.Draw(context);
			if (DebugBorder)
				DrawDebugInfoHelper.DrawBorders(context.SpriteBatch.GraphicsDevice, RenderInfo.ViewMatrix, RenderInfo.ProjectionMatrix, CalculateWorldMatrix(), 0f, 0f, Width, Height);
			context.DrawTips("HORN", "PRESS 'ENTER'", X + Width / 2f, Y, true, RenderInfo, viewTipsStopwatch);
		}
			

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			var state = Keyboard.GetState();
			// The key state is replaced on every frame, so letting go of Enter clears the hold on
			// the next Update.
			isKeyHeld = state.IsKeyDown(Keys.Enter);
			if (ControlState)
				viewTipsStopwatch.Restart();
		}

		private void OnCanStartDrag(object sender, DragEventArgs dragArgs)
		{
			dragArgs.CurDraggingElement = (BaseElement)sender;	// Real dragging element logic
			dragArgs.IsProcessed = true;
		}

		private void OnDrag(object sender, DragEventArgs e)
		{
			switch (e.State)
			{
				// Only Start and Finished change the hold; moves in between leave it set.
				case TouchState.Start:
					isTouchHeld = true;
					viewTipsStopwatch.Restart();
					break;
				case TouchState.Finished:
					isTouchHeld = false;
					break;
				default:
					break;
			}
			e.IsProcessed = true;
		}

	}
}
