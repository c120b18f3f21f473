/*
 * Shows a centred race results table: a header, a column icon row, one text row per player, and
 * Exit and Watch buttons. A presenter first calls IFinishPanelView.Init, which runs SetupLayout.
 * SetupLayout discards all children, picks the largest font whose table fits the screen height,
 * and rebuilds the panel model, the grid, the icons and the buttons from that font's measured row
 * height. Assigning RaceResultPositions then fills the rows and moves a highlight bar onto the
 * player's row. Taps on the buttons, and the Space key, are turned into the ExitTap and WatchTap
 * events, but only while the panel is visible.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JalroTo.Logging;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Platform;
using JetBrains.Annotations;
using Aabb2 = JalroTo.MG.Helpers.Aabb2;

namespace JalroTo.MG.Hud.HudElements
{
    /// <summary>
    /// Shows the results of race
    /// </summary>
    public class FinishPanel : GroupElement, IFinishPanelView
    {
        [NotNull]
        private readonly ContentManager content;        
        /// <summary>
        /// The header text stays null until Init, so RaceName has no effect before then.
        /// </summary>
        private TextElement headerText;

        /// <summary>
        /// Holds the last assigned results for the getter. They are not re-applied when Init
        /// rebuilds the rows.
        /// </summary>
        private RaceResultPositionUiDto[] actualRacePositionsData;

        #region Layout consts
        private const int ColumnsCount = 4;

        // To make true proportions without this coeff, absolutely, something is wrong.
        private const float BasisCorrectCoeff = 4f / 5f;

        private GridElement grid;
        /// <summary>
        /// Each entry is one row's four cells: position, name, time and status. Index 0 refers to
        /// the row added to the grid last.
        /// </summary>
        private TextElement[][] rows;
        private const float RowHeightCoeff = 1f;
        
        // Layout measures
        private const float PanelScaleWidthCoeff = 21;
        private const float TopMargin = 35;
        private const float BottomMargin = 35;

        private const float HeaderCoeff = 2.7f;
        private const float HeaderTextCoeff = 1.1f;
        private const float FooterCoeff = 2.6f;

        private const float Col1Coeff = 2;
        private const float Col2Coeff = 9;
        private const float Col3Coeff = 4.7f;
        private const float Col4Coeff = 1.6f;

        private const float PedestalWidthCoeff = 1.52f;
        private const float NameWidthCoeff = 2.82f;
        private const float ClockWidthCoeff = 1.23f;

        private const float ButtonHeightCoeff = 1.9f;
        private const float ButtonHorizPadding = 1.5f;

        private ModelElement exitBtn;
        private ModelElement watchBtn;
        private ModelElement playerHighlightRectangle;

        #endregion

        /// <summary>
        /// The panel starts hidden and has no children until Init builds the layout.
        /// </summary>
        public FinishPanel(HudRenderInfo renderInfo, [NotNull] ContentManager content)
            : base(renderInfo)
        {
            this.content = content;
            Visible = false;
        }

        /// <summary>
        /// Rebuilds the whole panel for the given player count. It can run again, because it
        /// removes the old children first and re-creates every element, including the buttons and
        /// the rows.
        /// </summary>
        private void SetupLayout(int playersCount)
        {
            RemoveAllChildren();
            rows = new TextElement[playersCount][];

            // Counting plate sizes:

            float rowHeight;     // height of one row with content
            float headerHeight;  // height of round header with "Race results" heading, in Dip
            float footerHeight;  // height of round footer with "Back" buttons, in Dip    
            float textHeightBasis;  // height of text from which we calculate sizes for content layout

            FontInfo tableFont;  // Font for text in positions table
            CalculateResultTableSizes(content, playersCount, out tableFont, out rowHeight,
                out headerHeight, out footerHeight, out textHeightBasis);
            // All widths and paddings below derive from this reduced basis. For example, a 20 dip
            // text height becomes 16.
            textHeightBasis *= BasisCorrectCoeff;

            var spriteFontData = tableFont.GetSpriteFont(content, RenderInfo.ScreenDensity);

            // Rectangle shell
            float rowsHeight = rowHeight * playersCount;  // height of all text rows

            // The header and footer heights use the unreduced text height, while the panel's width
            // uses the reduced basis.
            float panelHeight = headerHeight + rowsHeight + footerHeight;  // Height of plate

            var panel = new ModelElement(RenderInfo, content.Load<Model>("Models/finishPanel"));
            panel.BoundingBox = new Aabb2(-0.5f, -0.473621f, 0.5f, 0.473621f);
            panel.ScaleOnlyHeight(panelHeight);
            // For example, a basis of 16 gives a plate 16 × 21 = 336 dip wide.
            panel.ScaleOnlyWidth(textHeightBasis * PanelScaleWidthCoeff);
            panel.DiffuseColor = HudColors.Blue.ToVector3();
            panel.Alpha = HudColors.Alpha;

            this.Width = panel.Width;   // whole menu size
            this.Height = panel.Height;
            this.X = (RenderInfo.WidthDip - this.Width) / 2;
            // With TopMargin equal to BottomMargin, the offset is zero and the plate is centred
            // vertically.
            this.Y = (RenderInfo.HeightDip - this.Height) / 2 + TopMargin - BottomMargin;

            // Core
            grid = new GridElement(RenderInfo);
            grid.Height = rowsHeight;
            grid.SetupGrid(rowHeight, GridElement.GridCoordAlign.VertCenterLeft,
                new GridElement.ColumnInfo(textHeightBasis * Col1Coeff),
                new GridElement.ColumnInfo(textHeightBasis * Col2Coeff),
                new GridElement.ColumnInfo(textHeightBasis * Col3Coeff),
                new GridElement.ColumnInfo(textHeightBasis * Col4Coeff));

            // The grid is centred horizontally. With a basis of 16 the columns total 17.3 × 16 =
            // 276.8, so grid.X = (336 − 276.8) / 2 = 29.6.
            grid.Width = grid.AllColumnsWidth;
            grid.Y = footerHeight;
            grid.X = (this.Width - grid.Width) / 2;

            playerHighlightRectangle = new ModelElement(RenderInfo,
                content.Load<Model>("Models/rectangle"));
            playerHighlightRectangle.BoundingBox = new Aabb2(-0.5f, -0.5f, 0.5f, 0.5f);
            // The bar is the grid width plus half the side space, so it reaches halfway into each
            // margin: 276.8 + 29.6 = 306.4 wide, with X = (336 − 306.4) / 2 = 14.8.
            playerHighlightRectangle.ScaleOnlyWidth(grid.Width + (Width - grid.Width) / 2);
            playerHighlightRectangle.ScaleOnlyHeight(rowHeight);
            playerHighlightRectangle.X = (Width - playerHighlightRectangle.Width) / 2;
            playerHighlightRectangle.Alpha = HudColors.Alpha;
            playerHighlightRectangle.DiffuseColor = HudColors.Blue.ToVector3();
            playerHighlightRectangle.Visible = false;

            // Header text
            int headerFontSize =
                FontsSizeTable.Default.GetNearestSize(
                    textHeightBasis * HeaderTextCoeff);
            // The header size is the table size nearest to 1.1 times the basis, so the header
            // scales with the table font.
            var headerFont = new FontInfo(HudFonts.FontNameRobotoBold, headerFontSize);

            headerText = new TextElement(RenderInfo, headerFont.GetSpriteFont(content, RenderInfo.ScreenDensity));
            headerText.Text = "Race results";
            headerText.TextHorizAlign = TextHorizAlign.Center;
            headerText.TextVertAlign = TextVertAlign.Center;
            headerText.X = Width / 2;
            // Places the heading a third of the header height below the plate's Height edge. The
            // column icons below are positioned from Height − headerHeight.
            headerText.Y = Height - headerHeight / 3;

            // Pedestal
            var pedestal = new ModelElement(RenderInfo, content.Load<Model>("Models/pedestal"));
            pedestal.BoundingBox = new Aabb2(-0.5f, -0.411004f, 0.5f, 0.411004f);
            pedestal.ScaleToWidthAspect(textHeightBasis * PedestalWidthCoeff);
            // Centres the pedestal in the first column and then moves it left by half its own
            // width.
            pedestal.X = grid.X + (grid.ColumnInfos[0].Width - pedestal.Width) / 2 - pedestal.Width / 2;
            pedestal.Y = Height - headerHeight + pedestal.Height * 0.2f;
            pedestal.DiffuseColor = HudColors.Green.ToVector3();

            // First place text image
            var placeTextImage = new ModelElement(RenderInfo, content.Load<Model>("Models/nameText"));
            placeTextImage.BoundingBox = new Aabb2(-0.5f, -0.176608f, 0.5f, 0.176608f);
            placeTextImage.ScaleToWidthAspect(textHeightBasis * NameWidthCoeff);
            placeTextImage.X = grid.X + grid.ColumnInfos[0].Width + (grid.ColumnInfos[1].Width - placeTextImage.Width) / 2;
            placeTextImage.Y = Height - headerHeight + placeTextImage.Height * 0.35f;
            placeTextImage.DiffuseColor = HudColors.Green.ToVector3();

            // Time image
            var timeImage = new ModelElement(RenderInfo, content.Load<Model>("Models/clock"));
            timeImage.BoundingBox = new Aabb2(-0.5f, -0.499998f, 0.5f, 0.499998f);
            timeImage.ScaleToWidthAspect(textHeightBasis * ClockWidthCoeff);
            timeImage.X = grid.X + grid.ColumnInfos[0].Width + grid.ColumnInfos[1].Width +
                          (grid.ColumnInfos[2].Width - timeImage.Width) / 2 -
                          grid.ColumnInfos[2].Width * 0.14f; // icon isn't in the middle of texture
            timeImage.Y = Height - headerHeight + timeImage.Height * 0.2f;
            timeImage.DiffuseColor = HudColors.Green.ToVector3();

            // The handler is detached before a new button is created, so a button from an earlier
            // layout stops calling this panel's handler.
            if (exitBtn != null)
            {
                exitBtn.Tap -= OnExitTap;
            }

            exitBtn = new ModelElement(RenderInfo, content.Load<Model>("Models/buttonExit"));
            exitBtn.Name = nameof(exitBtn);
            exitBtn.BoundingBox = new Aabb2(-0.5f, -0.126866f, 0.5f, 0.126866f);
            exitBtn.ScaleToHeightAspect(textHeightBasis * ButtonHeightCoeff);
            exitBtn.X = textHeightBasis * ButtonHorizPadding;
            exitBtn.Y = (footerHeight - exitBtn.Height) / 2;
            exitBtn.DiffuseColor = HudColors.Green.ToVector3();
            exitBtn.Tap += OnExitTap;

            if (watchBtn != null)
            {
                watchBtn.Tap -= OnWatchTap;
            }

            watchBtn = new ModelElement(RenderInfo, content.Load<Model>("Models/buttonWatch"));
            watchBtn.BoundingBox = new Aabb2(-0.5f, -0.126866f, 0.5f, 0.126866f);
            watchBtn.ScaleToHeightAspect(textHeightBasis * ButtonHeightCoeff);
            watchBtn.X = Width - watchBtn.Width - textHeightBasis * ButtonHorizPadding;
            // Both buttons share the same bounding box and height coefficient, so exitBtn.Height
            // equals watchBtn.Height here.
            watchBtn.Y = (footerHeight - exitBtn.Height) / 2;
            watchBtn.DiffuseColor = HudColors.Green.ToVector3();
            watchBtn.Tap += OnWatchTap;

            AddChild(panel);
            AddChild(playerHighlightRectangle);
            AddChild(headerText);
            AddChild(pedestal);
            AddChild(placeTextImage);
            AddChild(timeImage);
            AddChild(grid);
            AddChild(exitBtn);
            AddChild(watchBtn);

            // The i-th row created is stored at playersCount − 1 − i. With 4 players, the first
            // row added to the grid becomes rows[3] and the last becomes rows[0].
            for (var i = 0; i < playersCount; i++)
            {
                // Adding rows in obscurely ascending order for correct z-order sorting
                var dataRowElements = CreateRow(content, tableFont.Size);
                rows[playersCount - i - 1] = dataRowElements.Cast<TextElement>().ToArray();
                grid.AddRow(dataRowElements);
            }
        }

        // Raised when Exit button has been tapped
        public event EventHandler ExitTap;

        // Raised when Watch button has been tapped
        public event EventHandler WatchTap;

        /// <summary>
        /// Taps on a hidden panel are ignored and left unprocessed. Otherwise the tap is marked
        /// processed before the event is raised.
        /// </summary>
        private void OnWatchTap(object sender, Gestures.TapEventArgs e)
        {
            if(!Visible)
                return;

            e.IsProcessed = true;
            WatchTap?.Invoke(this, EventArgs.Empty);
        }

        private void OnExitTap(object sender, Gestures.TapEventArgs e)
        {
            if (!Visible)
                return;

            e.IsProcessed = true;
            ExitTap?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each row has four cells filled with "---" placeholders. Only the first cell, the
        /// position, uses the bold font.
        /// </summary>
        private BaseElement[] CreateRow(ContentManager content, int fontSize)
        {
            SpriteFont textFont = HudFonts.GetFont(HudFonts.FontNameRoboto, fontSize).GetSpriteFont(content, RenderInfo.ScreenDensity);
            SpriteFont highlightFont = HudFonts.GetFont(HudFonts.FontNameRobotoBold, fontSize).GetSpriteFont(content, RenderInfo.ScreenDensity);
            return new BaseElement[] {
                CreateCellElement("---", highlightFont),
                CreateCellElement("---", textFont), 
                CreateCellElement("---", textFont), 
                CreateCellElement("---", textFont)};
        }

        private TextElement CreateCellElement(string text, SpriteFont spriteFont)
        {
            return new TextElement(RenderInfo, spriteFont)
            {
                Text = text,
                TextHorizAlign = TextHorizAlign.Left,
                TextVertAlign = TextVertAlign.Center,
            };
        }

        /// <summary>
        /// Tries Roboto sizes from 16 down to 8 and returns the first one whose header, rows and
        /// footer total less than the screen height minus both margins.
        /// </summary>
        private void CalculateResultTableSizes(ContentManager content, int playersCount, out FontInfo fontInfo, out float rowHeight,
            out float headerHeight, out float footerHeight, out float textHeightBasis)
        {
            float mainPanelAvailableHeight = RenderInfo.HeightDip - TopMargin - BottomMargin;            

            FontInfo curFontDesc = null;

            // Counting in the dip size to save proportions at any density
            foreach (FontInfo font in HudFonts.GetFontsFromBigToSmall(HudFonts.FontNameRoboto, 16, 8))
            {
                curFontDesc = font;
                float heightWhole = CalculateHeightsWithFont(content, font, playersCount,
                    out rowHeight, out headerHeight, out footerHeight, out textHeightBasis);
                if (heightWhole < mainPanelAvailableHeight)
                {
                    fontInfo = font;
                    return;
                }
            }

            // If no font fits, the last one tried is used anyway and the sizes are computed again.
            // The recomputation also satisfies C#'s rule that out parameters be assigned even when
            // the loop runs zero times.
            fontInfo = curFontDesc;
            CalculateHeightsWithFont(content, curFontDesc, playersCount,
                out rowHeight, 
                out headerHeight, 
                out footerHeight, 
                out textHeightBasis);
            return;
        }

        /// <summary>
        /// Measures the height of "1" in the given font, converts it to dip, and derives every
        /// height from it. For example, a 20 dip row with 8 players gives a header of 54, rows of
        /// 160 and a footer of 52, for 266 in total. The returned basis is that 20.
        /// </summary>
        private float CalculateHeightsWithFont(ContentManager content, FontInfo curFontDesc, int rowsCount, 
            out float rowHeight, out float headerHeight, out float footerHeight, out float textHeightBasis)
        {
            var density = RenderInfo.ScreenDensity;
            SpriteFont tableFont = curFontDesc.GetSpriteFont(content, density);
            float rowHeightFontDots = tableFont.MeasureString("1").Y;
            float rowHeightDipInternal = RenderInfo.Pixel2Dip(rowHeightFontDots);
            rowHeight = rowHeightDipInternal * RowHeightCoeff;
            float rowsHeight = rowsCount * rowHeight;
            headerHeight = rowHeightDipInternal * HeaderCoeff;
            footerHeight = rowHeightDipInternal*FooterCoeff;
            float wholeHeight = headerHeight + rowsHeight + footerHeight;
            textHeightBasis = rowHeightDipInternal;
            return wholeHeight;
        }

        /// <summary>
        /// Space triggers the same path as tapping Exit, with a synthetic tap. OnExitTap still
        /// ignores it while the panel is hidden.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (Input.Keyboard.IsPressKey(Keys.Space))
            {
                this.OnExitTap(null, new Hud.Gestures.TapEventArgs(null, 0, Vector2.Zero));

            }         
            
        }

        /// <summary>
        /// Copies each result into the row with the same index. Entries beyond the rows built by
        /// Init are ignored, and rows without an entry keep their previous text.
        /// </summary>
        private void UpdateRowsWithData([NotNull] RaceResultPositionUiDto[] positionsData)
        {
            int highlightRectanglePosition = -1;

            for (int i = 0; i < positionsData.Length; i++)
            {
                if (i < rows.Length)
                {
                    var row = rows[i];
                    var positionData = positionsData[i];

                    row[0].Text = positionData.Position.ToString();
                    row[1].Text = positionData.Name;
                    // The time is written first and may then be overwritten by the reason handling
                    // below.
                    row[2].Text = HudFormatHelper.FormatRaceTime(positionData.RaceTime);

                    // An IN_RACE reason blanks both the time and status columns. FINISH shows no
                    // status. Any other reason prints the enum name.
                    switch (positionData.Reason)
                    {
                        case EndRaceReason.IN_RACE:
                            row[2].Text = "---";
                            row[3].Text = "---";
                            break; 

                        case EndRaceReason.FINISH:
                            row[3].Text = "";
                            break;

                        default:
                            row[3].Text = positionData.Reason.ToString();
                            break;
                    }

                    // If several entries are flagged as the player, the last one decides where the
                    // bar goes.
                    if (positionData.IsPlayer)
                    {
                        highlightRectanglePosition = i;
                    }
                }
            }

            // Without a player entry, the bar keeps its previous position and visibility.
            if (highlightRectanglePosition != -1)
            {
                // The bar's Y is grid.Y plus the entry's index times the grid row height, so it
                // follows the same index as rows.
                playerHighlightRectangle.Y = grid.Y + highlightRectanglePosition*grid.RowHeight;
                playerHighlightRectangle.Visible = true;
            }
        }

        #region IFinishPanelView

        /// <summary>
        /// Init must come before RaceResultPositions is assigned, because UpdateRowsWithData reads
        /// the rows, grid and highlight bar that SetupLayout creates.
        /// </summary>
        void IFinishPanelView.Init(int playersCount)
        {
            SetupLayout(playersCount);
        }

        /// <summary>
        /// A null value shows "Race results". Any other value is followed by " results".
        /// </summary>
        public string RaceName
        {
            set { if (headerText != null) headerText.Text = $"{value ?? "Race"} results"; }
        }

        RaceResultPositionUiDto[] IFinishPanelView.RaceResultPositions
        {
            set
            {
                actualRacePositionsData = value;
                UpdateRowsWithData(actualRacePositionsData);
            }
            get { return actualRacePositionsData; }
        }
        #endregion
    }
}
