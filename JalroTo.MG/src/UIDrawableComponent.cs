/*
 * Hosts the HUD element tree for a game: it builds render info and a root group, feeds input
 * gestures to the tree, and draws the tree with one SpriteBatch. The constructor creates the
 * gesture recognizers and the sprite batch. LoadContent creates the render info, the root element
 * and the tips font, so it must run before AddChild, Activate, Update or Draw. Each Update first
 * sends recognized mouse and touch gestures into the root, then updates the tree. Visible gates
 * both input and drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Hud.Gestures.Recognize;
using JalroTo.MG.Hud.HudElements;
using JalroTo.MG.Platform;
using System.Diagnostics;

namespace JalroTo.MG
{
    public class UIDrawableComponent
    {
        private readonly Game game;
        protected readonly MouseGestureRecognizer mouseGestureRecognizer;
        protected readonly TouchGestureRecognizer touchGestureRecognizer;
        protected readonly DragGesturesProcessHelper dragGesturesProcessHelper;
        protected IPlatformServices platformServices;
        protected HudRenderInfo hudRenderInfo;
        protected SpriteBatch spriteBatch;
        protected GraphicsDevice graphicsDevice;
        /// <summary>
        /// Null until LoadContent runs; every method that forwards to it depends on that order.
        /// </summary>
        protected GroupElement rootElement;
        protected SpriteFont tipsFont;

        public GroupElement RootElement { get { return rootElement; } }
        public HudRenderInfo HudRenderInfo { get { return hudRenderInfo; } }
        /// <summary>
        /// RenderInfo and HudRenderInfo return the same object.
        /// </summary>
        public HudRenderInfo RenderInfo { get { return hudRenderInfo; } }
        public Game Game { get { return game; } }
        /// <summary>
        /// When false, both Update and Draw return at once, so a hidden component also ignores
        /// input and does not update its elements.
        /// </summary>
        public bool Visible = true;

        public UIDrawableComponent(Game game, IPlatformServices platformServices)
        {
            this.game = game;
            this.platformServices = platformServices;
            // Both recognizers take the screen density, so distance thresholds can scale with it.
            mouseGestureRecognizer = new MouseGestureRecognizer(platformServices.DeviceInfoService.ScreenDensity);
            touchGestureRecognizer = new TouchGestureRecognizer(platformServices.DeviceInfoService.ScreenDensity);
            dragGesturesProcessHelper = new DragGesturesProcessHelper();

            graphicsDevice = game.GraphicsDevice;
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }

        /// <summary>
        /// Builds a new context on each call. TipsFont is null until LoadContent has chosen a font.
        /// </summary>
        public DrawElementContext CreateDrawContext(Stopwatch viewTipsStopwatch = null)
        {
            return new DrawElementContext()
            {
                SpriteBatch = spriteBatch,
                GraphicsDevice = graphicsDevice,
                TipsFont = tipsFont,
                ViewTipsStopWatch = viewTipsStopwatch
            };
        }

        /// <summary>
        /// Pixel sizes come from the back buffer. WidthDip and HeightDip are read only after the
        /// density and pixel sizes have been assigned. The view shifts by half the size, and the
        /// orthographic projection is centered. For a width of 800 dip, x=0 maps to the left edge
        /// and x=800 to the right edge. Depth is clipped to the range -100 to 100.
        /// </summary>
        private HudRenderInfo CreateRenderInfo(ScreenDensity screenDensity, IDeviceInfoService deviceInfoService, GraphicsDevice graphicsDevice)
        {
            var renderInfo = new HudRenderInfo();
            renderInfo.ScreenDensity = screenDensity;
            renderInfo.LayoutType = deviceInfoService.DeviceLayoutType;
            renderInfo.WidthPixels = graphicsDevice.PresentationParameters.BackBufferWidth;
            renderInfo.HeightPixels = graphicsDevice.PresentationParameters.BackBufferHeight;
            renderInfo.ProjectionMatrix = Matrix.CreateOrthographic(renderInfo.WidthDip, renderInfo.HeightDip, -100.0f, 100.0f);
            renderInfo.ViewMatrix = Matrix.CreateTranslation(-renderInfo.WidthDip / 2.0f,
                -renderInfo.HeightDip / 2.0f,
                0.0f);
            renderInfo.ButtonMode = true;
            return renderInfo;
        }

        /// <summary>
        /// Добавляет новый дочерний объект. Объект добавляется в конец.
        /// </summary>
        public void AddChild(BaseElement newChild)
        {
            rootElement.AddChild(newChild);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        public void LoadContent()
        {
            // The render info must exist first, because the root group is sized from its dip width
            // and height.
            hudRenderInfo = CreateRenderInfo(platformServices.DeviceInfoService.ScreenDensity, platformServices.DeviceInfoService, game.GraphicsDevice);
            rootElement = new GroupElement(hudRenderInfo) { Name = "RootGameGroup", Width = hudRenderInfo.WidthDip, Height = hudRenderInfo.HeightDip };
            // A dip width above 568 loads the normal tips font. A width of exactly 568, or less,
            // loads the micro font.
            if (RenderInfo.WidthDip > 568)
            {
                tipsFont = HudFonts.RobotoNormal.GetSpriteFont(game.Content, RenderInfo.ScreenDensity);
            }
            else
            {
                tipsFont = HudFonts.RobotoMicro.GetSpriteFont(game.Content, RenderInfo.ScreenDensity);
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        public void UnloadContent()
        {
        }

        public void Activate()
        {
            rootElement.Activate();
        }

        public void Draw(GameTime gameTime, Stopwatch viewTipsStopwatch = null)
        {
            if (!Visible) return;

            // All elements draw inside this single Begin and End pair with the default SpriteBatch
            // settings. An element that starts its own batch inside Draw would conflict with it.
            spriteBatch.Begin();
            rootElement.Draw(CreateDrawContext(viewTipsStopwatch));
            spriteBatch.End();
        }

        public void Update(GameTime gameTime, Microsoft.Xna.Framework.Input.Touch.TouchCollection touches)
        {
            if (!Visible) return;

            // The mouse result goes to ProcessGesture on every update, recognized or not;
            // ProcessGesture filters it. Touch results follow in the order the recognizer returned
            // them.
            var recognizeRes = mouseGestureRecognizer.Process(gameTime, JalroTo.MG.Input.Mouse.GetState());
            ProcessGesture(recognizeRes);

            var results = touchGestureRecognizer.Process(gameTime, touches);
            foreach (var r in results)
            {
                ProcessGesture(r);
            }

            // The tree updates after gestures are dispatched, so elements see this frame's input
            // during the same Update.
            rootElement.Update(gameTime);
        }

        /// <summary>
        /// Casts the event arguments to the type that matches the gesture kind. Drags go through
        /// the shared drag helper rather than straight to the root. Unrecognized results and other
        /// gesture types are dropped.
        /// </summary>
        private void ProcessGesture(RecognizeGestureResult recognizeRes)
        {
            if (recognizeRes.IsRecognized)
            {
                switch (recognizeRes.GestureType)
                {
                    case GestureType.Tap:
                        rootElement.ProcessTap((TapEventArgs)recognizeRes.TouchEventArgs);
                        break;
                    case GestureType.Drag:
                        dragGesturesProcessHelper.ProcessDragGesture(rootElement, (DragEventArgs)recognizeRes.TouchEventArgs);
                        break;
                    case GestureType.Pinch:
                        rootElement.ProcessPinch((PinchEventArgs)recognizeRes.TouchEventArgs);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
