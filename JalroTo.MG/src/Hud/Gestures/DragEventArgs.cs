/*
 * Carries one drag gesture's phase and its start and current positions to HUD elements, along with
 * the touch id and game time passed to the base class. A handler that accepts a Start assigns
 * CurDraggingElement before setting IsProcessed, as SpinnakerButton's drag handler does.
 */
using System;
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Elements;

namespace JalroTo.MG.Hud.Gestures
{
    /// <summary>
    /// Drag event with start and current positions; the element that claims a drag start must
    /// identify itself.
    /// </summary>
    public class DragEventArgs : TouchEventArgs
    {
        private readonly TouchState state;
        /// <summary>
        /// Both positions are fixed at construction, so each instance describes a single moment of
        /// the drag.
        /// </summary>
        private readonly Vector2 startPosition;
        private readonly Vector2 curPosition;

        /// <summary>
        /// Stays null until a handler assigns it; the IsProcessed setter checks it only in the
        /// Start state.
        /// </summary>
        public BaseElement CurDraggingElement { get; set; }

        public DragEventArgs(GameTime gameTime, int touchId, TouchState state, Vector2 startPosition, Vector2 curPosition)
            : base(gameTime, touchId)
        {
            this.state = state;
            this.startPosition = startPosition;
            this.curPosition = curPosition;
        }

        public override bool IsProcessed
        {
            get { return base.IsProcessed; }
            set
            {
                // Marking a Start processed without a dragging element throws, so
                // CurDraggingElement must be assigned first.
                if (value && state == TouchState.Start && CurDraggingElement == null)
                    throw new InvalidOperationException("In Start state, please set the CurDraggingElement element first");

                // Setting false, or true in any state but Start, passes straight to the base
                // without a check.
                base.IsProcessed = value;
            }
        }

        public TouchState State
        {
            get { return state; }
        }

        public Vector2 StartPosition
        {
            get { return startPosition; }
        }

        public Vector2 CurPosition
        {
            get { return curPosition; }
        }

        /// <summary>
        /// A null CurDraggingElement is formatted as an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[DragEventArgs: CurDraggingElement={0}, IsProcessed={1}, State={2}, StartPosition={3}, CurPosition={4}]", CurDraggingElement, IsProcessed, State, StartPosition, CurPosition);
        }
    }
}
