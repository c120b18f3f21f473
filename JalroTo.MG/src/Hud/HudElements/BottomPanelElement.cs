/*
 * Builds a fixed-layout HUD strip that shows wind speed, wind angle and vessel speed as three
 * icon-and-text pairs over a tinted panel model. The constructor calls CreateLayout. CreateLayout
 * first picks a font size and a matching scale in CalculateVectorScaleAndFontSize, then sizes the
 * panel and passes its collapsed and expanded offsets to the base PanelElement. It then adds a
 * PanelAnimation, the models and the texts as children. OnPanelTap starts that animation toward
 * the opposite state, and callers reach the three text elements through read-only properties to
 * replace their placeholder values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Platform;
using JetBrains.Annotations;
using Aabb2 = JalroTo.MG.Helpers.Aabb2;

namespace JalroTo.MG.Hud.HudElements
{
    public class BottomPanelElement : PanelElement
    {
        // Sizes of main panel
        private const float BasisCorrectCoeff = 1 / 14f;
        /// <summary>
        /// The panel is laid out on a 340 by 343 basis, and the child offsets below fall inside it.
        /// Width and Height are these values multiplied by VectorScale.
        /// </summary>
        private const int TotalHeight = 343;
        private const int ExpandedHeight = 150;
        private const int CollapsedHeight = 30;
        private const int PanelWidth = 340;

        private TextElement windSpeedText;
        private TextElement windAngleText;
        private TextElement vesselSpeedText;

        [NotNull]
        private PanelAnimation panelAnimation;

        public BottomPanelElement([NotNull] ContentManager content, HudRenderInfo hudRenderInfo) 
            : base(hudRenderInfo)
        {
            CreateLayout(content);
            PanelExpandCoeff = 0;
        }

        private void CreateLayout([NotNull] ContentManager content)
        {
            Vector3 hudItemsColor = HudColors.Green.ToVector3();
// ReSharper disable once UnusedVariable
            Vector3 whiteTextColor = new Color(255, 255, 255).ToVector3();

            // Counting main panel sizes
            float scale;
            int fontSize;
            // The scale and the font size come from one pass, so the text and the vector art
            // shrink together on narrow screens.
            CalculateVectorScaleAndFontSize(out scale, out fontSize);
            
            VectorScale = scale;
            Width = PanelWidth * VectorScale;
            Height = TotalHeight * VectorScale;

            // Each offset is the basis height minus the part left showing: 343 − 193 = 150
            // (ExpandedHeight) and 343 − 313 = 30 (CollapsedHeight). Both are multiplied by
            // VectorScale, giving −96.5 and −156.5 at scale 0.5.
            float expandedY = VectorScale * -193;
            float collapsedY = VectorScale * -313;            
            
            SetPanelSizes(collapsedY, expandedY);
            // Centres the panel horizontally in dip units, using the already scaled Width.
            this.X = (RenderInfo.WidthDip - Width)/2;

            PanelExpandCoeff = 0;

            // Both rows sit in the top 30 units of the 343 basis (above 313), which is the strip
            // left showing when collapsed.
            float rowFirstTextY = 315; // Y coordinate of first row texts
            float rowSecondTextY = 337; // Y coordinate of second row texts
            
            // Wind text scales
            var fontDesc = HudFonts.GetFont(HudFonts.FontNameRoboto, fontSize);
            // A single sprite font, resolved for the current screen density, is shared by all
            // three text elements.
            var scaledFont = fontDesc.GetSpriteFont(content, RenderInfo.ScreenDensity);

            panelAnimation = new PanelAnimation(RenderInfo, this);

            #region First row images

            // Panel bitmap
            var panelBitmap = new ModelElement(RenderInfo, content.Load<Model>("Models/bottomPanel"));
            panelBitmap.BoundingBox = new Aabb2(-0.5f, -0.384787f, 0.5f, 0.384787f);
            // Width and height are scaled separately, so the model is stretched to fill the whole
            // 340 by 343 basis instead of keeping its own aspect ratio.
            panelBitmap.ScaleOnlyWidth(PanelWidth);
            panelBitmap.ScaleOnlyHeight(TotalHeight);
            panelBitmap.DiffuseColor = HudColors.Blue.ToVector3();
            panelBitmap.Alpha = HudColors.Alpha;

            // Wind speed image
            var windSpeedImg = new ModelElement(RenderInfo, content.Load<Model>("Models/windSpeed"));
            windSpeedImg.BoundingBox = new Aabb2(-0.5f, -0.316733f, 0.5f, 0.316733f);
            windSpeedImg.Y = rowFirstTextY;
            windSpeedImg.X = 18;
            // Each icon is scaled to 24 units high with its aspect kept, so icons of different
            // widths line up on one row.
            windSpeedImg.ScaleToHeightAspect(24);
            windSpeedImg.DiffuseColor = hudItemsColor;

            // 18.3 kts
            windSpeedText = new TextElement(RenderInfo, scaledFont);
            WindSpeedText.Text = "18.3 kts";
            WindSpeedText.Y = rowSecondTextY;
            WindSpeedText.X = 60;
            WindSpeedText.Name = "text";

            var windAngleImg = new ModelElement(RenderInfo, content.Load<Model>("Models/angle"));
            windAngleImg.BoundingBox = new Aabb2(-0.5f, -0.426137f, 0.5f, 0.426137f);
            windAngleImg.Y = rowFirstTextY;
            windAngleImg.X = 146;
            windAngleImg.ScaleToHeightAspect(24);
            windAngleImg.DiffuseColor = hudItemsColor;

            // 115
            windAngleText = new TextElement(RenderInfo, scaledFont);
            WindAngleText.Text = "115";
            WindAngleText.Y = rowSecondTextY;
            WindAngleText.X = 182;

            // Ship speed image
            var vesselSpeedImg = new ModelElement(RenderInfo, content.Load<Model>("Models/vesselSpeed"));
            vesselSpeedImg.BoundingBox = new Aabb2(-0.5f, -0.384721f, 0.5f, 0.384721f);
            vesselSpeedImg.Y = rowFirstTextY;
            vesselSpeedImg.X = 234;
            vesselSpeedImg.ScaleToHeightAspect(24);
            vesselSpeedImg.DiffuseColor = hudItemsColor;

            // 18.3 kts
            vesselSpeedText = new TextElement(RenderInfo, scaledFont);
            VesselSpeedText.Text = "18.3 kts";
            VesselSpeedText.Y = rowSecondTextY;
            VesselSpeedText.X = 272;

            #endregion

            AddChild(panelAnimation);
          
            AddChild(panelBitmap);
            AddChild(windSpeedImg);
            AddChild(WindSpeedText);
            AddChild(windAngleImg);
            AddChild(WindAngleText);
            AddChild(vesselSpeedImg);
            AddChild(VesselSpeedText);
        }

        /// <summary>
        /// Tries fonts from size 14 downward and keeps the first whose panel width,
        /// PreferredPanelWidth × size / 14, fits the maximum width HudConstrains allows. If none
        /// fits, fontSize stays 8 while the width stays the one computed for the last font tried.
        /// </summary>
        private void CalculateVectorScaleAndFontSize(out float vectorScale, out int fontSize)
        {
            // Counting in the dip size to save proportions at any density
            float mainPanelMaxAvailableWidth = HudConstrains.GetMaxPanelWidth(RenderInfo);

            float mainPanelWidth = HudConstrains.PreferredPanelWidth;
            fontSize = 8;
            foreach (FontInfo font in HudFonts.GetFontsFromBigToSmall(HudFonts.FontNameRoboto, 14, 8))
            {
                mainPanelWidth = HudConstrains.PreferredPanelWidth * font.Size * BasisCorrectCoeff;

                if (mainPanelWidth <= mainPanelMaxAvailableWidth)
                {
                    fontSize = font.Size;
                    break;
                }
            }

            // The scale is the chosen width relative to the preferred one, which works out to size
            // / 14. For example, size 10 gives 10 / 14 ≈ 0.714, and size 14 gives 1.
            vectorScale = mainPanelWidth / HudConstrains.PreferredPanelWidth;
        }

        private void OnPanelTap(object sender, Gestures.TapEventArgs e)
        {
            e.IsProcessed = true;

            // Only the two settled states start the animation. Any other PanelState value leaves
            // the tap marked processed but starts nothing.
            switch (this.State)
            {
                case PanelState.Collapsed:
                    panelAnimation.Start(e.GameTime, PanelAnimation.Direction.Expand);
                    break;

                case PanelState.Expanded:
                    panelAnimation.Start(e.GameTime, PanelAnimation.Direction.Collapse);
                    break;
            }
        }

        #region Public properties
        /// <summary>
        /// The three text elements are created in CreateLayout and are null before the constructor
        /// finishes. Callers set their Text to show live values.
        /// </summary>
        public TextElement WindSpeedText
        {
            get { return windSpeedText; }
        }

        public TextElement WindAngleText
        {
            get { return windAngleText; }
        }

        public TextElement VesselSpeedText
        {
            get { return vesselSpeedText; }
        }

        #endregion
    }
}
