/*
 * Builds the top HUD panel: a background model, clock and race-time text, penalty flag, count and
 * timer, laps text, compass and locator icons, a menu icon, a collapse arrow and an exit button.
 * The whole panel is scaled to fit the screen by trying font sizes from large to small until the
 * scaled width fits. Tapping the panel starts an animation toward the opposite state. Tapping the
 * exit button raises ExitTap. Every assignment of the expansion coefficient is also passed to the
 * arrow.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Platform;

namespace JalroTo.MG.Hud.HudElements
{
    public class TopPanelElement : PanelElement
    {
        /// <summary>
        /// Full panel height in unscaled units. The expanded offset uses this height, while the
        /// collapsed offset uses 35 units.
        /// </summary>
        const int TotalHeight = 82;

        /// <summary>
        /// Ассетная модель шрифта крупнее чем размер нарисованного текста.
        /// Коэфициент показывает соотношение высоты ассетной модели к высоте нарисованного текста для размера нативного размера шрифта
        /// Ex. если указанный шрифт 18 - то ассетная модель будет иметь высоту в 7 раз больше чем нарисованный текст
        /// </summary>
        const float BasisCorrectCoeff = 1f / 14f;

        /// <summary>
        /// Added as a child, so it receives update calls from the group. It is started from
        /// OnPanelTap.
        /// </summary>
        PanelAnimation topPanelAnimation;

        TextElement timeElement;
        ModelElement topPenaltyFlag;
        TextElement penaltyCountText;
        TextElement penaltyElapsedTimeText;
        TextElement lapsInfoText;
        CollapsePanelArrow arrow;
        ModelElement exitBtn;

        public event EventHandler ExitTap;

        public TopPanelElement(ContentManager content, HudRenderInfo renderInfo) : base(renderInfo)
        {
            CreateLayout(content);
            // Assigned again now that the arrow exists, so the override also sets the arrow's
            // transition to 0.
            PanelExpandCoeff = 0; // collapsed
        }

        private void CreateLayout(ContentManager content)
        {
            float vectorScale;
            int fontSize;
            // The font size and the panel scale come from the same search, so the text and the
            // models scale together.
            CalculateVectorScaleAndFontSize(out vectorScale, out fontSize);
            SpriteFont itemDetailsFont = HudFonts.GetFont(HudFonts.FontNameRoboto, fontSize).GetSpriteFont(content, RenderInfo.ScreenDensity);

            VectorScale = vectorScale;
            Width = HudConstrains.PreferredPanelWidth * VectorScale;
            Height = TotalHeight * VectorScale;
            // Centres the scaled panel horizontally on the screen.
            X = (RenderInfo.WidthDip - Width)/2;
            
            // Both offsets are measured from the screen height and scaled with VectorScale.
            float expandedOffset = RenderInfo.HeightDip - VectorScale*TotalHeight;
            float collapsedOffset = RenderInfo.HeightDip - VectorScale * 35;

            SetPanelSizes(collapsedOffset, expandedOffset);

            // Needed after SetPanelSizes to move Y to the collapsed position. The arrow is still
            // null here.
            PanelExpandCoeff = 0; // collapsed
            Tap += OnPanelTap;

            topPanelAnimation = new PanelAnimation(RenderInfo, this);

            Vector3 iconColorVec3 = HudColors.Green.ToVector3();
            Vector3 whiteColorVec3 = HudColors.White.ToVector3();

            // табло
            ModelElement topPanel = new ModelElement(RenderInfo, content.Load<Model>("Models/topPanel"));
            topPanel.BoundingBox = new Aabb2(-0.5f, -0.161074f, 0.5f, 0.161074f);
            // Child positions below, such as SetPos(114, 6), are given against PreferredPanelWidth
            // rather than the scaled Width.
            topPanel.ScaleToWidthAspect(HudConstrains.PreferredPanelWidth);
            topPanel.DiffuseColor = HudColors.Blue.ToVector3();
            topPanel.Alpha = HudColors.Alpha;
            
            // часики
            ModelElement clockImg = new ModelElement(RenderInfo, content.Load<Model>("Models/clock"));
            clockImg.BoundingBox = new Aabb2(-0.5f, -0.5f, 0.5f, 0.5f);
            clockImg.ScaleToHeightAspect(24);
            clockImg.SetPos(114, 6);
            clockImg.DiffuseColor = iconColorVec3;

            // текст с временем
            timeElement = new TextElement(RenderInfo, itemDetailsFont);
            TimeElement.X = 145;
            TimeElement.Y = 28;
            TimeElement.Text = "00:00:00";

            // текст #штрафа
            penaltyCountText = new TextElement(RenderInfo, itemDetailsFont);
            PenaltyCountText.X = 13;
            PenaltyCountText.Y = 28;
            PenaltyCountText.Text = "0";
            PenaltyCountText.TextHorizAlign = TextHorizAlign.Center;

            topPenaltyFlag = new ModelElement(RenderInfo, content.Load<Model>("Models/flag"));
            TopPenaltyFlag.BoundingBox = new Aabb2(-0.5f, -0.383171f, 0.5f, 0.383171f);
            TopPenaltyFlag.ScaleToHeightAspect(24);
            TopPenaltyFlag.SetPos(21, 6f);
            TopPenaltyFlag.DiffuseColor = HudColors.Green.ToVector3();

            // текст тайминга штрафа
            penaltyElapsedTimeText = new TextElement(RenderInfo, itemDetailsFont);
            PenaltyElapsedTimeText.X = 84;
            PenaltyElapsedTimeText.Y = 28;
            PenaltyElapsedTimeText.Text = "99";
            PenaltyElapsedTimeText.Color = Color.Red;
            PenaltyElapsedTimeText.TextHorizAlign = TextHorizAlign.Center;
            
            // кол-во кругов
            lapsInfoText = new TextElement(RenderInfo, itemDetailsFont);
            LapsInfoText.X = 258;
            LapsInfoText.Y = 28;
            LapsInfoText.Text = "3/1";

            // стелочки
            ModelElement compasSet = new ModelElement(RenderInfo, content.Load<Model>("Models/topArrows"));
            compasSet.BoundingBox = new Aabb2(-0.5f, -0.421453f, 0.5f, 0.421453f);
            compasSet.ScaleToHeightAspect(24); // для рисования компасов создаётся точка с +/- 42 дипи длиной
            compasSet.SetPos(224, 6);
            compasSet.DiffuseColor = iconColorVec3;

            // локатор
            ModelElement locatorImg = new ModelElement(RenderInfo, content.Load<Model>("Models/pingIcon"));
            locatorImg.BoundingBox = new Aabb2(-0.5f, -0.392858f, 0.5f, 0.392858f);
            locatorImg.ScaleToHeightAspect(24);
            locatorImg.SetPos(292, 6);
            locatorImg.DiffuseColor = iconColorVec3;

            ModelElement locatorPointer = new ModelElement(RenderInfo, content.Load<Model>("Models/pingIndicator"));
            locatorPointer.BoundingBox = new Aabb2(-0.5f, -0.392858f, 0.5f, 0.392858f);
            locatorPointer.ScaleToHeightAspect(24);
            locatorPointer.SetPos(327, 6);
            locatorPointer.DiffuseColor = whiteColorVec3;


            // кнопка меню
            ModelElement menuImg = new ModelElement(RenderInfo, content.Load<Model>("Models/menuIcon"));
            menuImg.BoundingBox = new Aabb2(-0.5f, -0.476684f, 0.5f, 0.476684f);
            menuImg.ScaleToHeightAspect(24);
            menuImg.SetPos(383, 6);
            menuImg.DiffuseColor = iconColorVec3;
            
            // стрелочка
            arrow = new CollapsePanelArrow(RenderInfo, content);
            
            arrow.ScaleToWidthAspect(29);
            arrow.SetPos(392+20, 4);
            arrow.DiffuseColor =
                HudColors.White.ToVector3();

            // кнопка exit
            exitBtn = new ModelElement(RenderInfo, content.Load<Model>("Models/buttonExit"));
            exitBtn.BoundingBox = new Aabb2(-0.5f, -0.126866f, 0.5f, 0.126866f);
            exitBtn.ScaleToHeightAspect(38);
            // Right-aligns the button 7 units inside PreferredPanelWidth, using unscaled units,
            // not the scaled Width.
            exitBtn.X = HudConstrains.PreferredPanelWidth - exitBtn.Width - 7;
            exitBtn.Y = 36;
            exitBtn.DiffuseColor = HudColors.Green.ToVector3();
            // OnExitTap marks the tap as processed. Because the group routes taps to children
            // first, the panel's own expand/collapse handler then does not run.
            exitBtn.Tap += OnExitTap;

            // The order here sets the draw order: the background first, under everything else. The
            // arrow and exit button come last, so they are drawn on top and are the first children
            // offered a tap.
            AddChild(topPanel);
            AddChild(topPanelAnimation);
            AddChild(PenaltyElapsedTimeText);
            AddChild(clockImg);
            AddChild(TimeElement);
            AddChild(TopPenaltyFlag);
            AddChild(PenaltyCountText);
            AddChild(LapsInfoText);
            AddChild(compasSet);
            AddChild(locatorImg);
            AddChild(locatorPointer);
            AddChild(menuImg);
            AddChild(arrow);
            AddChild(exitBtn);
        }

        private void CalculateVectorScaleAndFontSize(out float vectorScale, out int fontSize)
        {
            float maxAvailableWidth = HudConstrains.GetMaxPanelWidth(RenderInfo);
            float panelWidth = HudConstrains.PreferredPanelWidth;
            // This is the fallback when no size fits. panelWidth then keeps the value computed for
            // the last font tried, and stays PreferredPanelWidth if no font was tried.
            fontSize = 8; // some font

            var fontInfos = HudFonts.GetFontsFromBigToSmall(HudFonts.FontNameRoboto, 14, 8);
            foreach (FontInfo fontInfo in fontInfos)
            {
                // Size 14 gives exactly PreferredPanelWidth, so scale 1. Size 10 gives 10/14,
                // about 0.714 of it. The first, largest size whose width fits the available width
                // wins.
                panelWidth = HudConstrains.PreferredPanelWidth * fontInfo.Size * BasisCorrectCoeff;
                if (panelWidth <= maxAvailableWidth)
                {
                    fontSize = fontInfo.Size;
                    break;
                }
            }

            // When a size fits, this equals fontSize / 14, for example 0.714 for size 10.
            vectorScale = panelWidth/HudConstrains.PreferredPanelWidth;
        }

        private void OnPanelTap(object sender, TapEventArgs e)
        {
            // Every tap on the panel is consumed, including taps made while the panel is
            // animating.
            e.IsProcessed = true;

            switch (State)
            {
                case PanelState.Collapsed:
                    topPanelAnimation.Start(e.GameTime, PanelAnimation.Direction.Expand);
                    break;
                case PanelState.Expanded:
                    topPanelAnimation.Start(e.GameTime, PanelAnimation.Direction.Collapse);
                    break;
                // Taps made mid-animation start nothing, so an animation runs to its end before
                // the direction can change.
                case PanelState.Beetween:
                    break;
            }
        }

        private void OnExitTap(object sender, TapEventArgs e)
        {
            e.IsProcessed = true;

            if (ExitTap != null)
            {
                ExitTap(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only the setter is overridden; reading still uses the base getter.
        /// </summary>
        public override float PanelExpandCoeff
        {
            set
            {
                base.PanelExpandCoeff = value;
                // The base constructor and CreateLayout both assign the coefficient before the
                // arrow is created, so the null check is required there.
                if (arrow != null)
                {
                    // The arrow receives the value as passed in, not the value clamped by the base
                    // class.
                    arrow.Down2UpTransition = value;
                }
            }
        }

        public TextElement TimeElement { get { return timeElement; } }

        public TextElement PenaltyCountText { get { return penaltyCountText; } }

        public TextElement PenaltyElapsedTimeText { get { return penaltyElapsedTimeText; } }

        public TextElement PenaltyRuleText { get { return null; } }

        public TextElement LapsInfoText { get { return lapsInfoText; } }

        public ModelElement TopPenaltyFlag { get { return topPenaltyFlag; } }
    }
}
