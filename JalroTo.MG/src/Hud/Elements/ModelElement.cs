/*
 * Places a 3D model in the HUD as a flat element. The model's own extent (BoundingBox), times
 * per-axis coefficients and VectorScale, gives the element's Width and Height, and every setter
 * that changes one of those factors recomputes them. Draw rotates the model, shifts it by half its
 * box, applies the element's world transform, and writes that matrix with view, projection,
 * texture, colour and alpha into each mesh's BasicEffect before drawing it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Helpers;

namespace JalroTo.MG.Hud.Elements
{
    public class ModelElement : BaseElement
    {
        private readonly Model model;
        /// <summary>
        /// Оригинальный габарит модели - чтобы мы знали как стретчить
        /// ЭТО НЕ горизонтальные координаты на экране!
        /// </summary>
        private Aabb2 boundingBox;
        /// <summary>
        /// Per-axis stretch of the model box. It is kept in step with Width and Height either
        /// through the properties below or by a direct CalculateWidthAndHeight call.
        /// </summary>
        private float scaleModelCoeffX;
        private float scaleModelCoeffY;

        public Vector3 DiffuseColor { get; set; }

        public float Alpha { get; set; }
        public float Rotation { get; set; }

        public Texture2D Texture { get; set; }

        public ModelElement(HudRenderInfo hudRenderInfo, Model model)
            : base(hudRenderInfo)
        {
            this.model = model;
            // These go through the properties, so each assignment recomputes Width and Height.
            // DiffuseColor is not set here and stays Vector3.Zero.
            this.BoundingBox = Aabb2.Square;
            this.ScaleModelCoeffX = 1;
            this.ScaleModelCoeffY = 1;
            this.Alpha = 1;
        }


        public override Matrix CalculateScaleMatrix()
        {
            // Combines this element's scale with its parents' scales up the Parent chain; Z stays
            // 1. Example: VectorScale 2 and X coefficient 3 under a parent with X scale 0.5 give
            // an X scale of 3.
            var scaleMatrix = Matrix.CreateScale(this.VectorScale * this.ScaleModelCoeffX, this.VectorScale * this.ScaleModelCoeffY, 1);

            if (this.Parent != null)
            {
                scaleMatrix = Matrix.Multiply(scaleMatrix, Parent.CalculateScaleMatrix());
            }

            return scaleMatrix;
        }

        protected override Rectangle CalculateScreenRect(Matrix worldMatrix)
        {
            // Этот метод вычисляет габариты в сукранах.

            var localBottomLeft = Vector2.Zero;
            // Corners are taken at (0,0) and (Width,Height) of the box, not at Min and Max. This
            // matches the half-box shift that Draw applies.
            var localTopRight = new Vector2(boundingBox.Width, boundingBox.Height);

            var bottomLeft = this.TransformLocalPointToScreen(localBottomLeft, worldMatrix);
            var topRight = this.TransformLocalPointToScreen(localTopRight, worldMatrix);

            int x = (int)bottomLeft.X;
            int width = (int)(topRight.X - bottomLeft.X);
            int height = (int)(topRight.Y - bottomLeft.Y);

            // The rectangle's y counts down from the top while the transformed points count up
            // from the bottom. Example: HeightPixels 1000, bottom at 100 and height 50 give y 850.
            int y = renderInfo.HeightPixels - (int)bottomLeft.Y - height;

            return new Rectangle(x, y, width, height);
        }


        /// <summary>
        /// Фильтр для отрисовки модели. Если не нужно, чтобы какой-то кусок рисовался - вернуть false
        /// </summary>
        protected virtual bool FilterMesh(ModelMesh mesh)
        {
            return true;
        }

        public override void Draw(DrawElementContext context)
        {
            // For a box centred on the origin, this moves the lower-left corner onto the element
            // origin. Example: a box from -0.5 to 0.5 wide ends up spanning 0 to 1.
            Matrix centerTrans = Matrix.CreateTranslation(boundingBox.Width/2, boundingBox.Height/2, 0);
            Matrix worldMatrix = CalculateWorldMatrix();

            // Крутить вокруг начала координат! Это важно!
            Matrix rotMatrix = Matrix.CreateRotationZ(-this.Rotation);

            // Rotate first, then shift, because XNA applies row-vector products left to right.
            // This way the model turns about its own origin, not about its corner.
            Matrix submatrix = Matrix.Multiply(rotMatrix, centerTrans);

            // Потом - глобально двигать.
            Matrix finalMatrix = Matrix.Multiply(submatrix, worldMatrix);

            foreach (ModelMesh mesh in this.model.Meshes)
            {
                if (this.FilterMesh(mesh))
                {
                    // foreach casts each effect to BasicEffect, so a mesh that uses another effect
                    // type throws here.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        // Effect settings stay on the effect between draws. Texture, matrices,
                        // colour and alpha are therefore written on every draw, overwriting
                        // whatever an earlier draw left.
                        if (this.Texture != null)
                        {
                            effect.TextureEnabled = true;
                            effect.Texture = this.Texture;
                        }
                        else
                        {
                            effect.TextureEnabled = false;
                            effect.Texture = null;
                        }

                        effect.View = renderInfo.ViewMatrix;
                        effect.Projection = renderInfo.ProjectionMatrix;
                        effect.World = finalMatrix;
                        effect.DiffuseColor = this.DiffuseColor;
                        
                        effect.Alpha = Alpha;
                    }

                    mesh.Draw();
                }
            }

            // Для сладкой дебажой жизни
            if(DebugBorder)
            {
                // The outline uses the world matrix without the rotation or the half-box shift. It
                // is drawn from the element origin over the unrotated box.
                DrawDebugInfoHelper.DrawBorders(
                    context.SpriteBatch.GraphicsDevice, RenderInfo.ViewMatrix,
                    RenderInfo.ProjectionMatrix, CalculateWorldMatrix(), 0, 0,
                    this.boundingBox.Width, this.boundingBox.Height);
            }
        }

        /// <summary>
        /// Ставит границы модельки в указанные метры в экранных координатах от левого нижнего угла
        /// </summary>
        public void SetPos(float left, float bottom)
        {
            this.X = left;
            this.Y = bottom;
        }

        public void ScaleToWidthAspect(float width)
        {
            // Keeps proportions by copying the X coefficient to Y. Example: a box 2 wide scaled to
            // 4 gives both coefficients 2. A zero-width box gives an infinite coefficient.
            this.scaleModelCoeffX = width / this.boundingBox.Width;
            this.scaleModelCoeffY = this.ScaleModelCoeffX;
            this.CalculateWidthAndHeight();
        }

        public void ScaleToHeightAspect(float height)
        {
            scaleModelCoeffY = height / boundingBox.Height;
            scaleModelCoeffX = this.ScaleModelCoeffY;
            CalculateWidthAndHeight();
        }

        public void ScaleOnlyHeight(float height)
        {
            // Only the Y coefficient changes, so the model stretches vertically and keeps its
            // current X scale.
            scaleModelCoeffY = height / boundingBox.Height;
            CalculateWidthAndHeight();
        }

        public void ScaleOnlyWidth(float width)
        {
            scaleModelCoeffX = width / boundingBox.Width;
            CalculateWidthAndHeight();
        }

        /// <summary>
        /// Оригинальный габарит модели - чтобы мы знали как стретчить.
        /// </summary>
        public Aabb2 BoundingBox
        {
            get
            {
                return boundingBox;
            }

            set
            {
                boundingBox = value;
                CalculateWidthAndHeight();
            }
        }

        public float ScaleModelCoeffX
        {
            get
            {
                return scaleModelCoeffX;
            }

            set
            {
                scaleModelCoeffX = value;
                CalculateWidthAndHeight();
            }
        }

        public float ScaleModelCoeffY
        {
            get
            {
                return scaleModelCoeffY;
            }

            set
            {
                scaleModelCoeffY = value;
                CalculateWidthAndHeight();
            }
        }

        /// <summary>
        /// Only the setter is overridden, so that a new scale also refreshes Width and Height; the
        /// getter is the base one.
        /// </summary>
        public override float VectorScale
        {
            set
            {
                base.VectorScale = value;
                CalculateWidthAndHeight();
            }
        }

        private void CalculateWidthAndHeight()
        {
            // Example: a box 1 by 0.5 with coefficients 4 and 2 and VectorScale 1.5 gives Width 6
            // and Height 1.5.
            this.Width = this.boundingBox.Width * this.scaleModelCoeffX * VectorScale;
            this.Height = this.boundingBox.Height * this.scaleModelCoeffY * VectorScale;
        }
    }
}
