/*
 * Draws a scrollable lobby table: a header strip with optional icons, rows of string cells with
 * per-column alignment and icons, separator lines and a scrollbar thumb. Element position and size
 * are in dips with Y measured upward, while drawing, hit tests and drag distances use pixels from
 * the top, so each method converts between the two. Scroll is a fractional row offset shared by
 * the wheel handler in Update, the drag handlers and HitRow, and Draw clamps it each frame. Taps
 * become TapHeader or TapCell events through HitColumn and HitRow. Columns, Header and Rows must
 * be filled before Draw runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JalroTo.MG.Hud;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;
using JalroTo.MG.Input;

namespace JalroTo.MG.Screens
{
	public class LobbyTable : BaseElement
	{
		/// <summary>
		/// Divisor for the font size: the font is chosen so that about 2 * PART lines fit the
		/// screen height.
		/// </summary>
		const int PART = 16;

		readonly SpriteFont tableFont, headerFont;

        /// <summary>
        /// Relative column widths, scaled by Draw and HitColumn to fill the element's pixel width;
        /// {1, 3} on 400 px gives 100 and 300 px. At most ten entries, one per column batch.
        /// </summary>
        public float[] Columns;
		float tableHeaderHeight=10,tableRowHeight=10f;
		public Color Color {get;set;}
		public Color HeaderColor {get;set;}

        /// <summary>
        /// Maps a column index to its alignment by sign: negative is left, zero centred, positive
        /// right; columns not in the map are centred.
        /// </summary>
        public Dictionary<int, int> Aligns = new Dictionary<int, int>();
        public string[] Header;
		/// <summary>
		/// Cell text indexed [row, column]; a null cell draws nothing in that column.
		/// </summary>
		public string[,] Rows;
        /// <summary>
        /// Maps a column index to icons indexed by row; a short array or a null entry leaves that
        /// row without an icon.
        /// </summary>
        public Dictionary<int, Icon[]> RowIcons;
        public int HighlightRow;
        public Icon[] HeaderIcons;
		public class Icon
		{
			public Texture2D Texture;
			public Rectangle Rect;
			public Color Color;
            public Icon(Texture2D texture, Rectangle rect, Color color)
			{
				Texture = texture;
				Rect = rect;
				Color = color;
			}
		}

		/// <summary>
		/// Scroll offset in rows; its fractional part pushes the first visible row partly out of
		/// view.
		/// </summary>
		float scroll=0;
		/// <summary>
		/// Scroll value when the current drag began, so each drag step is measured from the start
		/// point instead of accumulating.
		/// </summary>
		float startScrollDrag;
		public LobbyTable( GraphicsDevice graphicsDevice,HudRenderInfo renderInfo, ContentManager Content) : base(renderInfo)
		{
			// Font size is screen height in dips / 32, capped at 16 and rounded down to an even
			// number: HeightDip 450 gives 14.06, then 14; HeightDip 300 gives 9, then 8.
			int needFontSize = (int)Math.Min (renderInfo.HeightDip / (2 * PART), 16);
			needFontSize &= ~1;
			tableFont = HudFonts.GetFont ("Roboto", needFontSize).GetSpriteFont(Content,renderInfo.ScreenDensity);
			headerFont=HudFonts.GetFont("Roboto",needFontSize).GetSpriteFont(Content,renderInfo.ScreenDensity);
			Color = Color.White;
			HeaderColor = Color.Yellow;
			// Header and row heights come from the measured pixel height of "X"; the header gets
			// an extra quarter, which later becomes two paddings of an eighth.
			tableHeaderHeight = headerFont.MeasureString ("X").Y*1.25f;
			tableRowHeight = tableFont.MeasureString ("X").Y;

			// One batch per column, so each column's text can be clipped by its own viewport when
			// that batch ends in Draw; this limits Columns to ten entries.
			columnBatches=new SpriteBatch[10];
			for (int i = 0; i < columnBatches.Length; i++) {
				columnBatches [i] = new SpriteBatch (graphicsDevice);
			}
			spriteBatch = new SpriteBatch (graphicsDevice);		
			effect=new BasicEffect (graphicsDevice);
			effect.VertexColorEnabled = true;

			this.Tap += OnTap;
			this.CanStartDrag += OnCanStartDrag;
			this.Drag += OnDrag;
		}

        VertexPositionColor[] lines;

        public override void Update(GameTime gameTime)
        {
            var ms = JalroTo.MG.Input.Mouse.GetState();
            int wheelDelta = ms.ScrollWheelValue - JalroTo.MG.Input.Mouse.GetLastState().ScrollWheelValue;
            if (wheelDelta != 0)
            {
                // A wheel notch is 120 units and scrolls 2.91 rows, with upward wheel movement
                // lowering scroll: +240 gives 2 notches and scroll falls by 5.82. Draw clamps the
                // result.
                double clicks = wheelDelta / 120d;
                this.Scroll -= (float)clicks*2.91f;
            }
        }
            
		public event EventHandler<TapHeaderEventArgs> TapHeader;
		public event EventHandler<TapCellEventArgs> TapCell;

        public void OnTap(object sender, Hud.Gestures.TapEventArgs e)
        {
			// Converts the pixel tap into dips and flips Y so it is measured upward like the
			// element's X and Y.
			var tapPointDip = e.TapPoint / RenderInfo.ScreenDensity.Density;
			tapPointDip.Y = RenderInfo.HeightDip - tapPointDip.Y;
			float height = tableHeaderHeight/RenderInfo.ScreenDensity.Density;
			// The header strip is the top band of the element, so in upward dips it starts at Y +
			// Height - height.
			Helpers.Rectd rect = new Helpers.Rectd (X, Y + Height - height, Width, height);
			if (rect.Contains (tapPointDip)) {
                // HitColumn and HitRow take the raw pixel coordinates, not the converted dip
                // point.
                int column = HitColumn(e.TapPoint.X);
				TapHeaderEventArgs ev= new TapHeaderEventArgs (e.GameTime, 0, new Vector2(X,Y),column);
				// Without a TapHeader subscriber the tap falls through to the body test below,
				// whose rectangle lies under the header, so nothing is raised.
				if (TapHeader != null) {
					TapHeader(this,ev);
					e.IsProcessed = true;
					return;
				}
			}
			rect = new Helpers.Rectd (X, Y, Width, Height - height);
			if (rect.Contains (tapPointDip)) {
                int column = HitColumn(e.TapPoint.X);
                int row = HitRow(e.TapPoint.Y);
                // HitRow returns -1 outside the data rows, so taps on empty body space raise
                // nothing.
                if (row >= 0)
                {
				    TapCellEventArgs ev= new TapCellEventArgs (e.GameTime, 0, new Vector2(X,Y),column,row);
				    if (TapCell != null) {
					    TapCell(this,ev);
					    e.IsProcessed = true;
				    }
                }
            }
        }
		void OnCanStartDrag(object sender, Hud.Gestures.DragEventArgs e)
		{
			var startPosDip = e.StartPosition / RenderInfo.ScreenDensity.Density;
			startPosDip.Y = RenderInfo.HeightDip - startPosDip.Y;
			// As in OnTap, the pixel header height is divided by density to test the header strip in
			// dip space.
			float height = tableHeaderHeight/RenderInfo.ScreenDensity.Density;
			Helpers.Rectd rect = new Helpers.Rectd (X, Y + Height - height, Width, height);
			// Drags starting on the header are left unclaimed; anywhere else the table takes the
			// drag for scrolling.
			if (rect.Contains (startPosDip)) {
				return;
			}
			e.CurDraggingElement = (BaseElement)sender;
			e.IsProcessed = true;
		}

		void OnDrag(object sender, Hud.Gestures.DragEventArgs e)
		{
			switch (e.State)
			{
				case TouchState.Start:
					startScrollDrag = this.scroll;
					break;
				case TouchState.InProgress:
					// The pixel offset is converted to rows: moving the pointer up by three row
					// heights adds 3 to the starting scroll.
					this.scroll = startScrollDrag+ (e.StartPosition.Y - e.CurPosition.Y) / tableRowHeight;
					break;
				case TouchState.Finished:
					startScrollDrag = this.scroll;
					break;
			}
		}
		SpriteBatch[] columnBatches;
		SpriteBatch spriteBatch;
		BasicEffect effect;
        public override void Draw(Hud.Elements.DrawElementContext context)
		{
			var oldViewport=context.GraphicsDevice.Viewport;
			CalculateWorldMatrix ();
			float w = Width * RenderInfo.ScreenDensity.Density;
			float h = Height * RenderInfo.ScreenDensity.Density;
			float left = (X) * RenderInfo.ScreenDensity.Density;
			// Pixel top of the element, found by flipping its upward dip Y and subtracting its
			// height.
			float top = (RenderInfo.HeightPixels - Y * RenderInfo.ScreenDensity.Density - h);

			float colSum=0;
			// All column batches begin before any drawing; in the default deferred mode their
			// sprites are sent only at End, after each column's viewport is set.
			for (int i = 0; i < Columns.Length; i++) {
				columnBatches [i].Begin ();
				colSum += Columns [i];
			}
			spriteBatch.Begin ();
			float columnScale = w / colSum;
			// Line capacity: one per data row (at least one), plus a vertical separator for each
			// column after the first; the header underline and the row lines share the row part.
			int lineCount = Rows.GetLength (0);
			if (lineCount == 0)
				lineCount++;
			lineCount += Columns.Length - 1;
			int lineToDraw = 0;
			if (lines == null || lines.Length < lineCount * 2)
				lines = new VertexPositionColor[lineCount * 2];

			// draw header
			var color = HeaderColor;
			// The padding above and below the header is one eighth of its height.
			float headerPadding=tableHeaderHeight*0.125f;
            float scale = 1;
			float x = 0;
			float lineY = 0;
			for (int i = 0; i < Columns.Length; i++) {
				float columnWidth = Columns [i] * columnScale;
				var size = headerFont.MeasureString (Header [i]);
				var pos = Vector2.Zero;
				// Centres the header text in its column and snaps X to a whole pixel.
				pos.X = x + columnWidth/2;
				pos.X -= size.X/2;
				pos.Y = lineY + headerPadding + (tableHeaderHeight - size.Y) / 2;
				pos.X = (int)pos.X;

				if (HeaderIcons != null && i < HeaderIcons.Length) {
					var icon=HeaderIcons [i];
					if (icon != null) {
						float iconHeight = tableRowHeight * 0.75f;
						// The icon is 3/4 of a row high and keeps the source rectangle's aspect
						// ratio, so a 32x16 source with 20 px rows gives 30 by 15 px. The text
						// shifts left by half that width, and the icon sits just to its right, an
						// eighth of a row lower.
						float iconWidth = iconHeight * icon.Rect.Width / icon.Rect.Height;
						pos.X -= iconWidth / 2;
						spriteBatch.Draw (icon.Texture, new Rectangle ((int)(pos.X+size.X), (int)(pos.Y + tableRowHeight * 0.25f/2), (int)iconWidth, (int)iconHeight), icon.Rect, icon.Color);
					}
				}

				spriteBatch.DrawString (headerFont, Header [i], pos, HeaderColor, 0, Vector2.Zero, scale, SpriteEffects.None, 1f);
				// draw vertical line
				if (i != 0) {
					// Vertical separators sit at the left edge of every column but the first and
					// span the full element height at 20% strength.
					color = this.Color * 0.2f;
					lines [lineToDraw * 2] = new VertexPositionColor (new Vector3 (x, 0, 0), color);
					lines [lineToDraw * 2 + 1] = new VertexPositionColor (new Vector3 (x, h, 0), color);
					lineToDraw++;
				}
				x += columnWidth;
			}
			lineY += tableHeaderHeight + headerPadding;

			// draw hotizontal line
			color = this.Color * 0.6f;
			// Header underline at 60% strength, drawn after the header height plus one padding.
			lines [lineToDraw * 2] = new VertexPositionColor (new Vector3 (0, lineY, 0), color);
			lines [lineToDraw * 2 + 1] = new VertexPositionColor (new Vector3 (w, lineY, 0), color);
			lineToDraw++;
			lineY += headerPadding;

			// draw rows
			float maxCountRows = (h - tableHeaderHeight-headerPadding*2)/tableRowHeight;
			var curMaxScroll = Rows.GetLength (0) - maxCountRows;
			// Scroll is clamped to [0, rows - visible rows]. Max runs last, so a table shorter
			// than the view always scrolls to 0. With 30 rows and 12.5 visible, the limit is 17.5.
			scroll = Math.Min (scroll, (float)curMaxScroll);
			scroll = Math.Max (0, scroll);
			var scrollStart = (int)Math.Floor ((double)scroll);

			lineY -= (scroll-scrollStart)*tableRowHeight; // Скорректируем положение с учётом скроллинга
			
			for (int i = scrollStart; i < Rows.GetLength(0); i++) {
				// Draws rows from scrollStart through scrollStart + ceil(visible) inclusive, so
				// partly visible bottom rows are drawn and then clipped by the column viewport.
				if (i > scrollStart + Math.Ceiling ((double)maxCountRows))
					break;
				
				x = 0;
				for (int j = 0; j < Columns.Length; j++) {
					float columnWidth = Columns [j] * columnScale;
					string str = Rows [i, j];
					if (str != null) {
						var measure = tableFont.MeasureString (str);
						var pos = Vector2.Zero;
						int align = 0;
						// When Aligns is null, align keeps its default of 0 and the cell is
						// centred.
						if (Aligns != null && !Aligns.TryGetValue (j, out align))
							align = 0;
						if (align < 0) {
							// Left and right alignment keep a margin of a third of the text height
							// from the column edge.
							pos.X = measure.Y / 3;
						} else if (align == 0) {
							pos.X = columnWidth / 2;
							pos.X -= measure.X / 2;
						} else {                        
							pos.X = columnWidth;
							pos.X -= measure.X + measure.Y / 3;
						}                    
						// Y is made relative to the column viewport, which starts below the header
						// and both paddings; X is likewise relative to the column's own left edge.
						pos.Y = lineY - 2*headerPadding - tableHeaderHeight;
						pos.X = (int)pos.X;

                        // Рисуем иконку
                        if (RowIcons != null && RowIcons.ContainsKey(j))
						{                            
							Icon icon = null;
							if (i < RowIcons [j].Length)
								icon = RowIcons [j] [i];
							if (icon != null) {
								// The icon is pulled left by a sixth of the text height, and the
								// text moves right by the icon width minus that same amount.
								float shiftIcon = -measure.Y / 6;
								float iconHeight = tableRowHeight * 0.75f;
								float iconWidth = iconHeight * icon.Rect.Width / icon.Rect.Height;
								columnBatches [j].Draw (icon.Texture, new Rectangle ((int)(pos.X+shiftIcon), (int)(pos.Y + tableRowHeight * 0.25f/2), (int)iconWidth, (int)iconHeight), icon.Rect, icon.Color);
								pos.X += iconWidth - measure.Y / 6;
							}
						}
                        
						Color textColor = this.Color;
                        if (i == HighlightRow)
                            textColor = this.HeaderColor;

						columnBatches [j].DrawString (tableFont, Rows [i, j], pos, textColor, 0, Vector2.Zero, scale, SpriteEffects.None, 1f);
						x += columnWidth;
					}
				}
				lineY += tableRowHeight;

				// draw hotizontal line
				color = this.Color * 0.2f;
				if (lineToDraw < lineCount) {
					// Row separators sit two pixels above the next row's top; the check keeps them
					// within the line buffer.
					lines [lineToDraw * 2] = new VertexPositionColor (new Vector3 (0, lineY - 2, 0), color);
					lines [lineToDraw * 2 + 1] = new VertexPositionColor (new Vector3 (w, lineY - 2, 0), color);
					lineToDraw++;
				}
			}
			x = left;
			for (int i = 0; i < Columns.Length; i++) {
				float columnWidth = Columns [i] * columnScale;
				// Each column batch ends under a viewport that covers only that column below the
				// header, which clips its text to the column. X advances by whole pixels to match
				// the truncated widths.
				context.GraphicsDevice.Viewport = new Viewport ((int)x, (int)(top + tableHeaderHeight + 2 * headerPadding), (int)columnWidth, (int)(h - tableHeaderHeight - 2 * headerPadding));
				columnBatches [i].End ();
				x += (int)columnWidth;
			}
			// The header sprites, the lines and the scrollbar are drawn within the whole element's
			// viewport.
			context.GraphicsDevice.Viewport = new Viewport ((int)left, (int)top, (int)(w), (int)(h));
			spriteBatch.End ();
			effect.World = Matrix.Identity;
			effect.View = Matrix.Identity;
			effect.Projection = Matrix.CreateOrthographicOffCenter (0, w, h, 0, -1, 1);
			effect.DiffuseColor = Color.White.ToVector3 ();
			effect.VertexColorEnabled = true;
			effect.CurrentTechnique.Passes [0].Apply ();
			// Only the lines written this frame are drawn; the array may hold more from earlier frames.
			context.GraphicsDevice.DrawUserPrimitives (PrimitiveType.LineList, lines, 0, lineToDraw);
            color = this.Color;
			float thumbWidth = headerPadding;
			float thumbLeft = w - thumbWidth;
			float thumbRight = w;

			// thumbTop starts as the fraction of rows hidden above and thumbBottom as the fraction
			// hidden below; the scrollbar appears only when some rows are hidden.
			var thumbTop =scroll/Rows.GetLength(0);
			var thumbBottom = 1f-(scroll+maxCountRows)/Rows.GetLength(0);
			if (thumbTop > 0 || thumbBottom > 0) {

				var height = h-(tableHeaderHeight + 2 * headerPadding);
				// The fractions map onto the body below the header. With 30 rows, 12.5 visible and
				// scroll 5, the thumb starts 1/6 down that height and ends 1 - 17.5/30, about 0.42
				// of it, above the bottom.
				thumbTop = tableHeaderHeight + 2 * headerPadding + height * thumbTop;
				thumbBottom = h-height * thumbBottom;

				// Two triangles form the thumb, a strip as wide as the header padding along the right
				// edge.
				scrollbar [0] = new VertexPositionColor (new Vector3 (thumbLeft, thumbTop, 0), color);
				scrollbar [1] = new VertexPositionColor (new Vector3 (thumbRight, thumbTop, 0), color);
				scrollbar [2] = new VertexPositionColor (new Vector3 (thumbRight, thumbBottom, 0), color);
				scrollbar [3] = new VertexPositionColor (new Vector3 (thumbLeft, thumbTop, 0), color);
				scrollbar [4] = new VertexPositionColor (new Vector3 (thumbRight, thumbBottom, 0), color);
				scrollbar [5] = new VertexPositionColor (new Vector3 (thumbLeft, thumbBottom, 0), color);

				effect.World = Matrix.Identity;
				effect.View = Matrix.Identity;
				effect.Projection = Matrix.CreateOrthographicOffCenter (0, w, h, 0, -1, 1);
				effect.DiffuseColor = Color.White.ToVector3 ();
				effect.VertexColorEnabled = true;
				effect.CurrentTechnique.Passes [0].Apply ();
				context.GraphicsDevice.DrawUserPrimitives (PrimitiveType.TriangleList, scrollbar, 0, 2);
			}
			context.GraphicsDevice.Viewport = oldViewport;
			
		}
        /// <summary>
        /// Header height in pixels, not counting the two paddings.
        /// </summary>
        public float TableHeaderHeight { get { return tableHeaderHeight; } }

        VertexPositionColor[] scrollbar= new VertexPositionColor[6];
        Vector2 touchWheelPosition = Vector2.Zero;
		bool touchWheelStarted=false;
		int touchWheelId;

        /// <summary>
        /// Maps a pixel X to a column by walking the scaled widths from the element's left edge; a
        /// point outside every column, or exactly on a boundary, gives column 0.
        /// </summary>
        private int HitColumn(double tapX)
        {
            float w = Width * RenderInfo.ScreenDensity.Density;
            float h = Height * RenderInfo.ScreenDensity.Density;
            float left = (this.X) * RenderInfo.ScreenDensity.Density;
            float top = (RenderInfo.HeightPixels - this.Y * RenderInfo.ScreenDensity.Density - h);

            float colSum = 0;
            for (int i = 0; i < Columns.Length; i++)
            {
                colSum += Columns[i];
            }
            float columnScale = w / colSum;

            float x = left;
            for (int j = 0; j < Columns.Length; j++)
            {
                float columnWidth = Columns[j] * columnScale;
                if(tapX> x && tapX < x+columnWidth)
                    return j;
                x += columnWidth;
            }
            return 0;
        }

        private int HitRow(double tapY)
        {
            float w = Width * RenderInfo.ScreenDensity.Density;
            float h = Height * RenderInfo.ScreenDensity.Density;
            float left = (this.X) * RenderInfo.ScreenDensity.Density;
            float top = (RenderInfo.HeightPixels - this.Y * RenderInfo.ScreenDensity.Density - h);

            // Converts the pixel Y into a row index by adding the scrolled distance and removing
            // the table top, the header and its padding (an eighth of its height above and below).
            tapY += scroll * tableRowHeight; // Учет скроллинга
            tapY -= top + tableHeaderHeight * 1.25f;
            // With top 100, a 20 px header and 16 px rows, the body starts at 125; at scroll 0, a
            // tap at Y 160 gives floor(35 / 16) = row 2.
            int row = (int)Math.Floor(tapY / tableRowHeight);
            if (row <0 || row >= Rows.GetLength(0))
                row = -1;
            return row;            
        }

		/// <summary>
		/// The setter does not clamp; Draw clamps the value on the next frame.
		/// </summary>
		public float Scroll
		{
			get{ return scroll;}
			set{ scroll = value;}
		}

    }
}
