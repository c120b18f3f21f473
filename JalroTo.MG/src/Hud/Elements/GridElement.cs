/*
 * Lays out child elements as a table with fixed-width columns and one shared row height. SetupGrid
 * must run first and clears any earlier rows; AddRow then places one item per column and adds each
 * as a child.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalroTo.MG.Hud.Elements
{
	public class GridElement : GroupElement
	{
		public struct ColumnInfo
		{
			public float Width;

			public ColumnInfo (float width)
			{
				Width = width;
			}
		}
		
		public enum GridCoordAlign
		{
			TopLeft,VertCenterLeft
		}
		
		private float rowHeight;
		private ColumnInfo[] columnInfos;
		private List<BaseElement[]> rows;
		private GridCoordAlign alignOptions;
		
		public GridElement (HudRenderInfo renderInfo)
			: base(renderInfo)
		{
		}
		
		public void SetupGrid(float rowHeight, GridCoordAlign alignOptions, params ColumnInfo[] columnsInfo)
		{
			this.rowHeight = rowHeight;
			this.columnInfos = columnsInfo;
			this.rows = new List<BaseElement[]>();
			this.alignOptions = alignOptions;
		}
		
		/// <summary>
		/// Positions items left to right by summing column widths. With widths 100 and 50, row
		/// height 20 and two rows already added, the items go to X 0 and 100 at Y 40, or at Y 50
		/// with VertCenterLeft.
		/// </summary>
		public void AddRow(params BaseElement[] rowItems)
		{
			if (columnInfos == null)
				throw new InvalidOperationException("Need to call SetupGrid first");
			if (rowItems.Length != ColumnsCount)
				throw new InvalidOperationException("Invalid items count");
			float curX = 0;
			for (int i = 0; i < rowItems.Length; ++i)
			{
				rowItems[i].X = curX;
				rowItems[i].Y = RowsCount * rowHeight;
				rowItems[i].Width = columnInfos[i].Width;
				rowItems[i].Height = rowHeight;
				if (alignOptions == GridCoordAlign.VertCenterLeft)
				{
					rowItems[i].Y += rowHeight / 2.0f;
				}
				curX += columnInfos[i].Width;
				AddChild (rowItems[i]);
			}
			rows.Add (rowItems);
		}
		
		public float AllColumnsWidth
		{
			get{ return columnInfos.Sum(x=>x.Width); }
		}
		
		public int ColumnsCount 
		{ 
			get { return columnInfos.Length; } 
		}
		
		public int RowsCount 
		{ 
			get { return rows.Count; }
		}
		
		/// <summary>
		/// Returns the array given to SetupGrid itself, not a copy.
		/// </summary>
		public ColumnInfo[] ColumnInfos
		{
			get { return columnInfos; }
		}
		
		public float RowHeight
		{
			get { return rowHeight; }
		}
	}
}
