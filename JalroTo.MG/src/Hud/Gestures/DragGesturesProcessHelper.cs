/*
 * Remembers, for each touch id, which element claimed a drag. The element tree is searched only on
 * the start event. Every later move and the final release go straight to the element that claimed
 * the drag, wherever the finger now is.
 */
using System.Collections.Generic;
using JalroTo.MG.Hud.Elements;

namespace JalroTo.MG.Hud.Gestures
{
    public class DragGesturesProcessHelper
    {
        /// <summary>
        /// Maps a touch id to the element that owns its drag. An entry is added only when a start
        /// is processed and removed on Finished.
        /// </summary>
        readonly Dictionary<int, BaseElement> curDrags;
        
        public DragGesturesProcessHelper()
        {
            curDrags = new Dictionary<int,BaseElement>();
        }

        public void ProcessDragGesture(BaseElement rootElement, DragEventArgs dragArgs)
        {
            BaseElement dragElement = null;

            switch (dragArgs.State)
            {
                case TouchState.Start:
                    rootElement.ProcessStartDrag(dragArgs);
                    if (dragArgs.IsProcessed)
                    {
                        // A handler that marks the start as processed without naming an owner
                        // element throws, because there would be nothing to send later moves to.
                        if (dragArgs.CurDraggingElement == null)
                        {
                            throw new System.InvalidOperationException("If process start drag need to set CurDraggingElement");
                        }
                        // The indexer overwrites any stale entry left for a reused touch id.
                        curDrags[dragArgs.TouchId] = dragArgs.CurDraggingElement;
                        // The owner also receives the start event through ProcessDrag, so it sees
                        // Start, InProgress and Finished states in sequence.
                        dragArgs.CurDraggingElement.ProcessDrag(dragArgs);
                    }
                    break;
                case TouchState.InProgress:
                    // Moves and releases for touches whose start no element claimed are ignored.
                    if (curDrags.ContainsKey(dragArgs.TouchId) == true)
                    {
                        dragElement = curDrags[dragArgs.TouchId];
                        dragElement.ProcessDrag(dragArgs);
                    }
                    break;
                case TouchState.Finished:
                    if (curDrags.ContainsKey(dragArgs.TouchId) == true)
                    {
                        dragElement = curDrags[dragArgs.TouchId];
                        dragElement.ProcessDrag(dragArgs);
                        // The entry is removed only after the final ProcessDrag, so the owner sees
                        // the Finished state.
                        curDrags.Remove(dragArgs.TouchId);
                    }
                    break;
            }
        }
    }
}
