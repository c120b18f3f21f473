/*
 * A vertical slider whose marker moves along Y between MarkerStartY and MarkerFinishY and maps to
 * a Position from 0 to 1. Dragging moves the marker by the drag's local Y delta and raises
 * PositionChanged. Marker must be set before Position or a drag is used.
 */
using System;
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Elements;
using JalroTo.MG.Hud.Gestures;

namespace JalroTo.MG.Hud.HudElements
{
	public class VerticalSliderElement : GroupElement
	{
		public BaseElement Bar { get; set; }

		public float MarkerFinishY;
		public float MarkerStartY;

		private float position;
        private BaseElement _marker;
		private float startDragMarkerY;

		public VerticalSliderElement(HudRenderInfo renderInfo)
			: base(renderInfo)
		{
			Name = "VeticalSlider";
			CanStartDrag += OnMarkCanStartDrag;
			Drag += OnMarkDrag;
		}

		public float Position
		{
			get { return position; }
			// Clamped to 0..1 and does not raise PositionChanged, unlike a drag. Marker must be set
			// first.
			set
			{
				position = value;
				if (position < 0) position = 0;
				if (position > 1) position = 1;
				Marker.Y = MarkerStartY + position * (MarkerFinishY - MarkerStartY);
			}
		}

		public void SetMarkerPos(float newMarkerPos)
		{
			// Clamping assumes MarkerStartY is below MarkerFinishY. With start 10 and finish 110,
			// a marker Y of 60 gives position 0.5.
			if (newMarkerPos > MarkerFinishY) newMarkerPos = MarkerFinishY;
			if (newMarkerPos < MarkerStartY) newMarkerPos = MarkerStartY;
			Marker.Y = newMarkerPos;
			position = (newMarkerPos - MarkerStartY) / (MarkerFinishY - MarkerStartY);
			OnPositionChanged();
		}

		private void OnMarkCanStartDrag(object sender, DragEventArgs dragArgs)
		{
			// Claims the drag for the sender and marks the event handled.
			dragArgs.CurDraggingElement = (BaseElement) sender;
			dragArgs.IsProcessed = true;
		}

		private void OnMarkDrag(object sender, DragEventArgs dragArgs)
		{
			switch (dragArgs.State)
			{
				// Offsets are measured from the marker's Y at drag start, so the marker does not
				// jump to the touch point. Other states leave the marker where the last move put
				// it.
				case TouchState.Start:
					startDragMarkerY = Marker.Y;
					UpdateMarkDragPos(dragArgs);
					break;
				case TouchState.InProgress:
					UpdateMarkDragPos(dragArgs);
					break;
			}
		}

		private void UpdateMarkDragPos(DragEventArgs dragArgs)
		{
			Vector2 deltaVec = CalculateDragDeltaInLocalCoordinate(dragArgs, CalculateWorldMatrix());
			SetMarkerPos(startDragMarkerY + deltaVec.Y);
		}

		public BaseElement Marker
		{
			get { return _marker; }
			set
			{ 
				_marker = value;
			}
		}

        public event EventHandler PositionChanged;

		private void OnPositionChanged()
		{
			if (PositionChanged != null) PositionChanged(this, EventArgs.Empty);
		}
	}
}
