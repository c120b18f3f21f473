using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JalroTo.MG.Hud.Gestures;

namespace JalroTo.MG.Hud.Elements
{
    /// <summary>
    /// Root of every HUD element. X, Y, Width and Height are dips in the parent's units, Y up from
    /// the bottom-left corner; gesture points are screen pixels with a top-left origin.
    /// </summary>
    public abstract class BaseElement
    {
        protected readonly HudRenderInfo renderInfo;
        protected List<BaseElement> children = new List<BaseElement>();
        private float vectorScale = 1;

        /// <summary>
        /// Creates a visible element with scale 1 and an unenlarged touch area.
        /// </summary>
        protected BaseElement(HudRenderInfo renderInfo)
        {
            this.renderInfo = renderInfo;
            Visible = true;
            TouchAreaAddCoeff = 1;
        }

        /// <summary>Screen size and density the element is laid out for.</summary>
        public HudRenderInfo RenderInfo
        {
            get { return renderInfo; }
        }

        /// <summary>The group that holds this element, or null for a root.</summary>
        public BaseElement Parent { get; private set; }

        /// <summary>Name shown in log traces.</summary>
        public string Name { get; set; }

        /// <summary>Left edge in the parent's units.</summary>
        public float X { get; set; }

        /// <summary>Bottom edge in the parent's units.</summary>
        public float Y { get; set; }

        /// <summary>Width in the parent's units.</summary>
        public float Width { get; set; }

        /// <summary>Height in the parent's units.</summary>
        public float Height { get; set; }

        /// <summary>A hidden element is neither drawn nor offered gestures by its group.</summary>
        public bool Visible { get; set; }

        /// <summary>Draws the element's borders when set.</summary>
        public bool DebugBorder { get; set; }

        /// <summary>
        /// Factor by which the touch area is enlarged about its centre, e.g. 1.5 makes it half as
        /// large again.
        /// </summary>
        public float TouchAreaAddCoeff { get; set; }

        /// <summary>Scale of the element's own units relative to its parent's.</summary>
        public virtual float VectorScale
        {
            get { return vectorScale; }
            set { vectorScale = value; }
        }

        /// <summary>Raised when a tap lands inside the element; a handler sets IsProcessed.</summary>
        public event EventHandler<TapEventArgs> Tap;

        /// <summary>
        /// Raised when a drag starts inside the element; a handler that takes the drag sets
        /// CurDraggingElement and IsProcessed.
        /// </summary>
        public event EventHandler<DragEventArgs> CanStartDrag;

        /// <summary>Raised for every event of a drag this element took.</summary>
        public event EventHandler<DragEventArgs> Drag;

        /// <summary>Sets the group that holds this element.</summary>
        public void SetParent(BaseElement parent)
        {
            Parent = parent;
        }

        /// <summary>Only a group holds children.</summary>
        public virtual BaseElement AddChild(BaseElement newChild)
        {
            throw new NotSupportedException(GetType().Name + " can't hold children");
        }

        /// <summary>Called when the element's screen becomes active.</summary>
        public virtual void Activate()
        {
        }

        /// <summary>Advances the element by one frame.</summary>
        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>Draws the element.</summary>
        public virtual void Draw(DrawElementContext context)
        {
        }

        /// <summary>Raises Tap when the tap point hits the element; returns whether it was processed.</summary>
        public virtual bool ProcessTap(TapEventArgs eventArgs)
        {
            if (Tap != null && HitTest(eventArgs.TapPoint))
            {
                Tap(this, eventArgs);
            }
            return eventArgs.IsProcessed;
        }

        /// <summary>Pinches are taken by no element itself; returns whether it was processed.</summary>
        public virtual bool ProcessPinch(PinchEventArgs eventArgs)
        {
            return eventArgs.IsProcessed;
        }

        /// <summary>Raises CanStartDrag when the drag starts on the element; returns whether it was taken.</summary>
        public virtual bool ProcessStartDrag(DragEventArgs eventArgs)
        {
            if (CanStartDrag != null && HitTest(eventArgs.StartPosition))
            {
                CanStartDrag(this, eventArgs);
            }
            return eventArgs.IsProcessed;
        }

        /// <summary>Raises Drag for a drag this element took; no hit test.</summary>
        public void ProcessDrag(DragEventArgs eventArgs)
        {
            if (Drag != null)
            {
                Drag(this, eventArgs);
            }
        }

        /// <summary>Own scale composed with the parents' where the element's drawing follows them.</summary>
        public virtual Matrix CalculateScaleMatrix()
        {
            return Matrix.CreateScale(VectorScale);
        }

        /// <summary>
        /// Local units to screen dips: the scale, then the move to X, Y taken through the parent's
        /// world matrix.
        /// </summary>
        public Matrix CalculateWorldMatrix()
        {
            Vector3 position = new Vector3(X, Y, 0);
            if (Parent != null)
            {
                position = Vector3.Transform(position, Parent.CalculateWorldMatrix());
            }
            return CalculateScaleMatrix() * Matrix.CreateTranslation(position);
        }

        /// <summary>The element's rectangle in screen pixels, top-left origin.</summary>
        public Rectangle CalculateScreenRect()
        {
            return CalculateScreenRect(CalculateWorldMatrix());
        }

        /// <summary>
        /// The element's rectangle in screen pixels, top-left origin. Width and Height are in the
        /// parent's units, so they are divided by the element's own scale first.
        /// </summary>
        protected virtual Rectangle CalculateScreenRect(Matrix worldMatrix)
        {
            var bottomLeft = TransformLocalPointToScreen(Vector2.Zero, worldMatrix);
            var topRight = TransformLocalPointToScreen(new Vector2(Width, Height) / VectorScale, worldMatrix);

            int width = (int)(topRight.X - bottomLeft.X);
            int height = (int)(topRight.Y - bottomLeft.Y);
            return new Rectangle((int)bottomLeft.X, renderInfo.HeightPixels - (int)bottomLeft.Y - height, width, height);
        }

        /// <summary>A local point in screen pixels, Y up from the bottom.</summary>
        protected Vector2 TransformLocalPointToScreen(Vector2 localPoint, Matrix worldMatrix)
        {
            return Vector2.Transform(localPoint, worldMatrix) * renderInfo.ScreenDensity.Density;
        }

        /// <summary>The local origin in screen pixels, Y up from the bottom.</summary>
        protected Vector2 CalculateScreenXYPoint(Matrix worldMatrix)
        {
            return TransformLocalPointToScreen(Vector2.Zero, worldMatrix);
        }

        /// <summary>The drag's movement so far in the local units of worldMatrix, Y up.</summary>
        protected Vector2 CalculateDragDeltaInLocalCoordinate(DragEventArgs eventArgs, Matrix worldMatrix)
        {
            Vector2 delta = eventArgs.CurPosition - eventArgs.StartPosition;
            delta.Y = -delta.Y;
            delta /= renderInfo.ScreenDensity.Density;
            return new Vector2(delta.X / worldMatrix.M11, delta.Y / worldMatrix.M22);
        }

        /// <summary>Whether a screen pixel point lies in the screen rectangle enlarged by TouchAreaAddCoeff.</summary>
        private bool HitTest(Vector2 point)
        {
            Rectangle rect = CalculateScreenRect();
            float halfWidth = rect.Width * TouchAreaAddCoeff / 2;
            float halfHeight = rect.Height * TouchAreaAddCoeff / 2;
            Vector2 center = new Vector2(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
            return Math.Abs(point.X - center.X) <= halfWidth && Math.Abs(point.Y - center.Y) <= halfHeight;
        }

        public override string ToString()
        {
            return Name ?? GetType().Name;
        }
    }
}
