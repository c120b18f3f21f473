/*
 * Computes the scene's view and projection matrices and handles zoom input. zoom is the width of
 * an orthographic view in world units, kept within MinZoom and MaxZoom. It changes through a
 * vertical drag over the wheel area, pinch, the Up and Down keys, the on-screen buttons in button
 * mode, or the mouse wheel when that preference is set. Update applies this input and then
 * rebuilds both matrices from zoom, slope, rotate and Center, so readers see the state of the last
 * Update. LoadContent must run before Update or Draw, because it creates the buttons and loads the
 * wheel model.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Hud.HudElements;
using JalroTo.MG.Input;
using JalroTo.MG.Platform;
using GroupElement=JalroTo.MG.Hud.Elements.GroupElement;
using MouseInput=JalroTo.MG.Input.Mouse;

namespace JalroTo.MG.Navigation
{
	public class Camera : GroupElement
	{		
		public const float MinZoom = 10;
		public const float MaxZoom = 1000;
		Matrix projectionMatrix;
		Matrix viewMatrix;
		/// <summary>
		/// Input handlers clamp their own writes to this field; other writes are clamped only when
		/// they go through the Zoom property.
		/// </summary>
		public float zoom;

		public float startZoom;
		public float startZoomPinch;

		// angle of the camera
		public float slope;
		
		// horizontal rotation of the camera
		public float rotate;
		
		Model modelWheel;
		private Rectd rectWheel;
		readonly IPlatformServices platformServices;

		private bool ButtonMode
		{
			get { return renderInfo.ButtonMode; }
		}

		// information for touching controls
		bool touchWheelStarted;
		Vector2 touchWheelPosition = Vector2.Zero;
		int touchWheelId;
		Game game;
		SpriteButtonElement buttonZoomOut;
		SpriteButtonElement buttonZoomIn;
		private GroupElement pinchArea;
		private Texture2D gameButtonsAtlas;

		public Camera(Game game, HudRenderInfo renderInfo, IPlatformServices platformServices) : base(renderInfo)
		{
		    this.game = game;
			zoom = 160;
			slope = 0;
		    this.platformServices = platformServices;
		}

		public void LoadContent(ContentManager content)
		{
			modelWheel = content.Load<Model>("Models/wheel");
            
			// Lays out the wheel in screen fractions. It is as wide as 0.2 of the screen height
			// and as tall as the full height, then scaled so its height is 3 inches at the screen
			// DPI, capped at 90% of the height. Example: DPI 160 and height 1080 give a scale of
			// about 0.44.
			int backbufferHeight = game.GraphicsDevice.PresentationParameters.BackBufferHeight;
			int backbufferWidth = game.GraphicsDevice.PresentationParameters.BackBufferWidth;
			float ratio = (float)backbufferWidth / (float)backbufferHeight;

			double wheelDiameterInches = 3; // this is size on device's screen

			double relHeight = wheelDiameterInches * RenderInfo.ScreenDensity.DPI / backbufferHeight;
			double maxRelSize = MathHelper.Clamp((float)relHeight, 0, 0.9f);

			double relSize = 0.2 / ratio;			
			rectWheel = new Rectd(relSize*0.2, 0, relSize, 1);

			// Shifting by -1 before the scale and by +1 after it keeps the edge at y = 1 fixed, so
			// the smaller rectangle stays anchored there.
			rectWheel.Offset(0, -1);
			rectWheel.Scale(maxRelSize, maxRelSize);
			rectWheel.Offset(0, 1);

			X = (float) rectWheel.X * renderInfo.WidthDip;
            Y = (1 - (float) rectWheel.Bottom) * RenderInfo.HeightDip;
            
            Width = (float) rectWheel.Width * renderInfo.WidthDip;
			Height = (float) rectWheel.Height * renderInfo.HeightDip;
					
			CanStartDrag += OnCanStartDrag;
			Drag += OnDrag;
			
			gameButtonsAtlas = game.Content.Load<Texture2D>("Textures/GameButtonsAtlas");

			// The zoom-in button sits at mid-height and the zoom-out button is stacked directly
			// above it. Both are as wide as this element, and their height follows the texture
			// aspect.
			float buttonY = Height/2f;

		    buttonZoomIn = new SpriteButtonElement(renderInfo, gameButtonsAtlas, new Rectangle(0, 144, 98, 72),
		                                           new Rectangle(0, 216, 98, 72), new Rectangle(0, 216, 98, 72));
			buttonZoomIn.Name = "buttonZoomIn";
		    buttonZoomIn.Width = Width;
		    buttonZoomIn.Height = Width*buttonZoomIn.TexAspect;
		    buttonZoomIn.X = 0;
		    buttonZoomIn.Y = buttonY;
		    buttonZoomIn.UseLocalBatch = true; 
		
			buttonZoomIn.Tap += OnTapAnyButton;

		    AddChild(buttonZoomIn);
		    
			buttonZoomOut = new SpriteButtonElement(renderInfo, gameButtonsAtlas, new Rectangle(98, 144, 98, 72),
		                                            new Rectangle(98, 216, 98, 72), new Rectangle(98, 216, 98, 72));
			buttonZoomOut.Name = "buttonZoomOut";
			buttonZoomOut.Width = Width;
		    buttonZoomOut.Height = Width*buttonZoomOut.TexAspect;
		    buttonZoomOut.X = 0;
		    buttonZoomOut.Y = buttonY - buttonZoomIn.Height;
			buttonZoomOut.UseLocalBatch = true;
			buttonZoomOut.Tap += OnTapAnyButton;
		    AddChild(buttonZoomOut);
			
			// Moves the two buttons apart by half of the summed width-minus-height differences,
			// split evenly between them.
			float dy = (buttonZoomIn.Width - buttonZoomIn.Height)/2 + (buttonZoomOut.Width - buttonZoomOut.Height)/2;
			buttonZoomIn.Y += dy/2;
			buttonZoomOut.Y -= dy/2;
		}

		void OnTapAnyButton(object sender, TapEventArgs e)
		{
			// Only marks the tap as handled; the zoom itself comes from polling IsPressed in
			// Update.
			e.IsProcessed = true;
		}

		void OnPinch(object sender, PinchEventArgs e)
		{
			switch (e.TouchState)
			{
				case TouchState.Start:
					// Scale is applied to the zoom captured at pinch start, so it acts as a total
					// ratio rather than a step per event.
					startZoomPinch = zoom;
					break;
				case TouchState.InProgress:
					zoom = startZoomPinch * e.Scale ;
					zoom = MathHelper.Clamp(zoom, MinZoom, MaxZoom);
					break;
				case TouchState.Finished:
					break;
			}
			e.IsProcessed = true;
		}

		void OnCanStartDrag(object sender, DragEventArgs dragArgs)
		{
			// In button mode drags are not claimed, so the wheel drag works only without buttons.
			if (!ButtonMode)
			{
				dragArgs.CurDraggingElement = (BaseElement) sender;
				dragArgs.IsProcessed = true;
			}
		}
		
        void OnDrag(object sender, DragEventArgs e)
		{
    		if (!ButtonMode)
            {
        		switch (e.State)
                {
                    case TouchState.Start:
                        startZoom = zoom;
                        break;
                    case TouchState.InProgress:
                        // The vertical drag, as a fraction of the screen height, scales the zoom
                        // captured at drag start exponentially. A drag of +0.25 of the height
                        // multiplies the zoom by e ≈ 2.72, and the same distance the other way
                        // divides it by e.
                        float dragDist = (e.CurPosition.Y - e.StartPosition.Y)/RenderInfo.HeightPixels;
                        zoom = startZoom*(float) Math.Exp(4*dragDist);
            		    zoom = MathHelper.Clamp(zoom, MinZoom, MaxZoom);
                        break;
                }		
            }
    		
    		e.IsProcessed = true;
		}

		public override void Update(GameTime gameTime)
		{
			buttonZoomIn.Visible = buttonZoomOut.Visible = ButtonMode;
			
			base.Update(gameTime);
		    bool zoomUpdated = false;

		    // Cleared every frame and set again only while the matching key is held, so each
		    // button follows its key.
		    buttonZoomIn.ExternalPressed = false;
            buttonZoomOut.ExternalPressed = false;
		    // Each frame with Up held multiplies zoom by e^-0.04 ≈ 0.961, which narrows the view,
		    // and Down multiplies it by about 1.041. With both keys held the two cancel apart from
		    // clamping. The on-screen buttons are read only when no key has changed zoom.
		    double zoomStep = 0.04;
            KeyboardState keybState = Input.Keyboard.GetState();
		    if (keybState.IsKeyDown(Keys.Up))
		    {
		        zoom *= (float)Math.Exp(-zoomStep);
                zoom = MathHelper.Clamp(zoom, MinZoom, MaxZoom);
                buttonZoomIn.ExternalPressed = true;
                zoomUpdated = true;
            }
            if (keybState.IsKeyDown(Keys.Down))
            {
                zoom *= (float)Math.Exp(zoomStep);
                zoom = MathHelper.Clamp(zoom, MinZoom, MaxZoom);
                buttonZoomOut.ExternalPressed = true;
                zoomUpdated = true;
            }

            if (!zoomUpdated && ButtonMode)
            {
                if (buttonZoomIn.IsPressed)
                {
                    zoom *= (float)Math.Exp(-zoomStep);
                    zoom = MathHelper.Clamp(zoom, MinZoom, MaxZoom);
                    zoomUpdated = true;
                }
                if (buttonZoomOut.IsPressed)
                {
                    zoom *= (float)Math.Exp(zoomStep);
                    zoom = MathHelper.Clamp(zoom, MinZoom, MaxZoom);
                    zoomUpdated = true;
                }
            }

            if (platformServices.PreferenceService.MouseWheelMode == enMouseWheelMode.MWM_ZOOM)
            {
                MouseState ms = MouseInput.GetState();
                int wheelDelta = ms.ScrollWheelValue - MouseInput.GetLastState().ScrollWheelValue;
                if (wheelDelta != 0 && MouseInput.Active)
                {
                    // A positive wheel delta zooms in: +120 gives a step of -1 and multiplies zoom
                    // by e^-0.25 ≈ 0.78.
                    double zoomStepMw = -wheelDelta/120.0;
                    zoom *= (float) Math.Exp(zoomStepMw/4.0);
                    zoom = MathHelper.Clamp(zoom, MinZoom, MaxZoom);
                }
            }
			
			// The orthographic width is zoom and the height is zoom divided by the aspect ratio,
			// so zoom sets the visible world width.
			float ratio = RenderInfo.WidthDip / RenderInfo.HeightDip;
			projectionMatrix =
			    Matrix.CreateOrthographic(zoom * 1f, zoom * 1f / ratio, 0.1f, 200f);

			
			// use keyboard to control the rotation and position of the camera
			KeyboardState ks = Input.Keyboard.GetState();
            if (ks.IsKeyDown(Keys.OemPlus))
			{
				// slope changes by 30 units per second and is clamped to [-190, 0]; rotate changes
				// by 1 radian per second with no clamp.
				slope -= (float) gameTime.ElapsedGameTime.TotalSeconds * 30;
			}
			if (Input.Keyboard.GetState().IsKeyDown(Keys.OemMinus))
			{
				slope += (float)gameTime.ElapsedGameTime.TotalSeconds * 30;
			}
            slope = MathHelper.Clamp(slope, -190, 0);
                
            KeyboardState ksA = Input.Keyboard.GetState();
                
            if (ksA.IsKeyDown(Keys.O))
			{
				rotate -= (float) gameTime.ElapsedGameTime.TotalSeconds * 1;
			}
			if (Input.Keyboard.GetState().IsKeyDown(Keys.P))
			{
				rotate += (float)gameTime.ElapsedGameTime.TotalSeconds * 1;
			}

			Matrix rotMat = Matrix.CreateRotationZ(rotate);
			Vector3 x = Vector3.UnitX;

			Vector3 y = Vector3.UnitY;
            
			// The eye sits 50 units above Center and slope units along Y, and this offset is
			// rotated with the view about Z. Normalized, it becomes the camera's Z axis, and Y is
			// stretched by 1/sp.Z. Slope 0 gives (0,0,1) and no stretch; slope -50 gives Z ≈ 0.707
			// and Y scaled by about 1.41.
			Vector3 sp = new Vector3(0, slope, 50);

			x = Vector3.TransformNormal(x, rotMat);
			y = Vector3.TransformNormal(y, rotMat);
			sp = Vector3.TransformNormal(sp, rotMat);
			
			Vector3 pos = Center + sp;
			sp.Normalize();
			y *= (1/sp.Z);

			
			// Create a viewmatrix for this camera


		    viewMatrix = Matrix.Identity;
			// Rows 1 to 3 hold the rotated X axis, the stretched Y axis and the view direction,
			// and row 4 holds the eye position.
			viewMatrix.M11 = x.X;
			viewMatrix.M12 = x.Y;
			viewMatrix.M13 = x.Z;

			viewMatrix.M21 = y.X;
			viewMatrix.M22 = y.Y;
			viewMatrix.M23 = y.Z;

			viewMatrix.M31 = sp.X;
			viewMatrix.M32 = sp.Y;
			viewMatrix.M33 = sp.Z;

			viewMatrix.M41 = pos.X;
			viewMatrix.M42 = pos.Y;
			viewMatrix.M43 = pos.Z;

			// View Matrix is the opposite of the cameras' transform matrix
			viewMatrix = Matrix.Invert(viewMatrix);
		}

		public override void Draw(DrawElementContext context)
		{
			base.Draw(context);
			// When the camera is hidden, tips and wheel are skipped. In button mode the tips are
			// drawn but the wheel is not.
			if (!Visible)
			{
			    return;
			}
		
			context.DrawTips("ZOOM IN", "HOLD 'UP'", X + Width / 2f, Y + buttonZoomIn.Y + buttonZoomOut.Height, false,
                             RenderInfo, null);

		    context.DrawTips("ZOOM OUT", "HOLD 'DOWN'", X + Width / 2f, Y + buttonZoomOut.Y, true, RenderInfo, null);			
			
		    if (ButtonMode)
		    {
		        return;
		    }
			GraphicsDevice device = context.GraphicsDevice;
			Color wheelColor = new Color(10, 50, 90);
			// The wheel turns about X by ln(Zoom) radians, so each doubling of zoom turns it by
			// about 0.69 rad; zoom 10 gives 2.30 rad and 1000 gives 6.91 rad.
			double wheelAngle = Math.Log(Zoom);
			// The viewport is switched to the wheel rectangle in back-buffer pixels and restored
			// at the end, so later drawing uses the previous viewport.
			Viewport tempViewport = device.Viewport;

			Viewport viewport = new Viewport(
				(int) (device.PresentationParameters.BackBufferWidth*rectWheel.X),
				(int) (device.PresentationParameters.BackBufferHeight*rectWheel.Y),
				(int) (device.PresentationParameters.BackBufferWidth*rectWheel.Width),
				(int) (device.PresentationParameters.BackBufferHeight*rectWheel.Height));
			device.Viewport = viewport;
			Matrix matWorldModel = Matrix.CreateRotationX((float) wheelAngle);
            Matrix matProjection = Matrix.CreateOrthographic(1, 1, -100.0f, 100.0f);

			foreach (ModelMesh mesh in modelWheel.Meshes)
			{
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.View = Matrix.Identity;
					effect.Projection = matProjection;
					effect.World = matWorldModel;
					effect.DiffuseColor = wheelColor.ToVector3();
					effect.Alpha = 0.6f;
				}
				mesh.Draw();
			}



            device.Viewport = tempViewport;
		}

		/// <summary>
		/// Unlike direct writes to the field, setting the property clamps the value to [MinZoom,
		/// MaxZoom].
		/// </summary>
		public float Zoom
		{
			get
			{
				return zoom;
			}
			set
			{
				zoom = value;
				zoom = MathHelper.Clamp(zoom, MinZoom, MaxZoom);
			}
		}

		public Matrix ProjectionMatrix
		{
			get { return projectionMatrix; }
		}

		public Matrix ViewMatrix
		{
			get { return viewMatrix; }
		}

		public Vector3 Center { get; set; }

        
		/// <summary>
		/// Tests against the matrices built by the last Update.
		/// </summary>
		public bool IsPointInCamera(Vector3 pt)
		{
			return Math3DHelper.ClipPointByCamera(pt, viewMatrix, projectionMatrix);
		}
	}
}
