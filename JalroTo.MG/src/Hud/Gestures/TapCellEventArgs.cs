/*
 * Touch event arguments for a tap that landed on a grid cell: the game time and touch id go to the
 * base class, and the tap point, column and row are kept read-only here.
 */
using Microsoft.Xna.Framework;

namespace JalroTo.MG.Hud.Gestures
{
    public class TapCellEventArgs : TouchEventArgs
    {
        private readonly Vector2 tapPoint;
        private readonly int column;
        private readonly int row;

		public TapCellEventArgs(GameTime gameTime, int touchId, Vector2 tapPoint, int column, int row)
			: base(gameTime, touchId)
		{
            this.tapPoint = tapPoint;
			this.column = column;
			this.row = row;
		}

		public Vector2 TapPoint
		{
            get { return tapPoint; }
		}
		public int TapColumn
		{
			get { return column; }
		}
		public int TapRow
		{
			get { return row; }
		}
	}
}
