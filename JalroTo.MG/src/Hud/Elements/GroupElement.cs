/*
 * Holds a list of child HUD elements and passes activation, per-frame update and drawing down to
 * them. Children are drawn in the order they were added, so later children appear over earlier
 * ones. Tap, pinch and start-drag gestures go to the children in the reverse order, so the topmost
 * child gets the first chance. A gesture reaches the group's own base handling only when no child
 * has marked it processed. The scale matrix is built from this element's own scale multiplied
 * through its chain of parents.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.Logging;
using JalroTo.MG.Hud.Gestures;

namespace JalroTo.MG.Hud.Elements
{
    public class GroupElement : BaseElement
    {
        private static readonly ILogger log = LogManager.GetLogger("GroupElement");

        public GroupElement(HudRenderInfo renderInfo) : base(renderInfo)
        {
        }

        /// <summary>
        /// Appending puts the new child on top for drawing and first in line for gestures. The
        /// parent link lets the child's scale compose with this group's scale. The same child is
        /// returned, so a caller can keep a reference in one expression.
        /// </summary>
        public override BaseElement AddChild(BaseElement newChild)
        {
            children.Add(newChild);
            newChild.SetParent(this);
            return newChild;
        }

        /// <summary>
        /// Each child's parent link is cleared before the list is emptied, so detached children
        /// stop inheriting this group's scale.
        /// </summary>
        public void RemoveAllChildren()
        {
            foreach (BaseElement child in children)
            {
                child.SetParent(null);
            }
            children.Clear();
        }

        public override void Activate()
        {
            foreach (BaseElement child in children)
            {
                child.Activate();
            }
        }

        public override void Draw(DrawElementContext context)
        {
            // A hidden group draws neither its children nor its debug border.
            if (Visible == false)
            {
                return;
            }

            foreach (BaseElement child in children)
            {
                if (child.Visible)
                {
                    child.Draw(context);
                }
            }

            if (DebugBorder)
            {
                DrawDebugInfoHelper.DrawBorders(context.SpriteBatch.GraphicsDevice, RenderInfo.ViewMatrix, RenderInfo.ProjectionMatrix,
                    CalculateWorldMatrix(), 0, 0, Width, Height);
            }
        }

        public override void Update(GameTime gameTime)
        {
            foreach (BaseElement child in children)
            {
                child.Update(gameTime);
            }
        }

        public override bool ProcessTap(TapEventArgs eventArgs)
        {
            // The child's return value is ignored. Routing stops when eventArgs.IsProcessed
            // becomes true, so a child handler must set that flag to consume the tap. Invisible
            // children are skipped.
            foreach (BaseElement child in Enumerable.Reverse(children))
            {
                if (child.Visible)
                {
                    child.ProcessTap(eventArgs);
                    if (eventArgs.IsProcessed)
                    {
                        log.Trace("[{0}] Tap processed by {1}\nDetails:{2}", Name, child, eventArgs);
                        return true;
                    }
                }
            }

            // This only runs when no visible child consumed the tap, so the group's own Tap
            // handlers act as a fallback behind its children.
            if (base.ProcessTap(eventArgs))
            {
                return true;
            }

            return false;
        }

        public override bool ProcessPinch(PinchEventArgs eventArgs)
        {
            foreach (BaseElement child in Enumerable.Reverse(children))
            {
                if (child.Visible)
                {
                    child.ProcessPinch(eventArgs);
                    if (eventArgs.IsProcessed)
                    {
                        return true;
                    }
                }
            }

            if (base.ProcessPinch(eventArgs))
            {
                return true;
            }

            return false;
        }

        public override bool ProcessStartDrag(DragEventArgs eventArgs)
        {
            // The routing is the same as for taps. A child that claims the drag must also set
            // CurDraggingElement, because the drag helper relies on it.
            foreach (BaseElement child in Enumerable.Reverse(children))
            {
                if (child.Visible)
                {
                    child.ProcessStartDrag(eventArgs);
                    if (eventArgs.IsProcessed)
                    {
                        log.Trace("[{0}] StartDrag processed by {1}\nDetails:{2}", Name, eventArgs.CurDraggingElement, eventArgs);
                        return true;
                    }
                }
            }

            if (base.ProcessStartDrag(eventArgs))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scales multiply down the parent chain. For example, VectorScale 2 under a parent whose
        /// chain gives 1.5 yields 3.
        /// </summary>
        public override Matrix CalculateScaleMatrix()
        {
            Matrix localScale = Matrix.CreateScale(VectorScale);

            if (Parent != null)
            {
                return Matrix.Multiply(localScale, Parent.CalculateScaleMatrix());
            }

            return localScale;
        }
    }
}
