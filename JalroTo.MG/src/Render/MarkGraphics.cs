/*
 * Draws race marks in a 3D MonoGame scene: the mark models, a line between the ends of a gate
 * whose rule role is not normal, see-through zone shapes, animated arrows showing how to pass,
 * arrows pointing from a box around the vessel toward marks outside it, and two lines at 45
 * degrees to the local wind. LoadContent must run first, because it loads the models, picks the
 * meshes and builds the line effect and vertex arrays that every draw reuses. A GATE gets each
 * element at both Position and PositionSecondary; a singleMark uses Position only, with
 * PositionSecondary giving a direction. The mesh effects are shared state, so each draw reassigns
 * their matrices before drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace JalroTo.MG.Render
{
	class MarkGraphics
    {
        private Model modelMark;
        private Model modelPassMark;
        /// <summary>
        /// Set in LoadContent: meshMark and meshMarkZone are picked by name from the mark model,
        /// and meshPassMark is taken from the arrow model.
        /// </summary>
        private ModelMesh meshMark;
        private ModelMesh meshMarkZone;
        private ModelMesh meshPassMark;

        private BasicEffect lineEffect;
        private VertexPositionColor[] lineVertices;
        /// <summary>
        /// Reused on every DrawLayline call: two segments from the mark outward, one red and one
        /// green.
        /// </summary>
        private VertexPositionColor[] laylinesVertices = new VertexPositionColor[4];

        public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
        {
            modelMark = content.Load<Model>("Models/mark");
            modelPassMark = content.Load<Model>("Models/arrowPassMark");
            foreach (ModelMesh mesh in modelPassMark.Meshes)
            {
                // Keeps the last mesh the loop visits; for a model with one mesh, that mesh is the
                // arrow.
                meshPassMark = mesh;
            }
            foreach (ModelMesh mesh in modelMark.Meshes)
            {
                // A name that is not found leaves its field null.
                if (mesh.Name == "mark")
                    meshMark = mesh;
                else if (mesh.Name == "zone")
                    meshMarkZone = mesh;
            }

            // Colours come from the vertices, not from lighting; this effect is shared by the gate
            // line and the wind lines.
            lineEffect = new BasicEffect(graphicsDevice);
            lineEffect.VertexColorEnabled = true;
            lineVertices = new VertexPositionColor[2];
        }

        public void Draw(Mark mark, Color color, GameTime animationTime, Matrix viewMatrix, Matrix projectionMatrix, GraphicsDevice graphicsDevice, SpriteBatch spriteBatch)
        {
            Vector3 lightDir = new Vector3(-1.5f, 0.3f, -1);
            // Fixed light direction, normalised so BasicEffect lighting gets a unit vector.
            lightDir.Normalize();

            //3D
            float diffuse = 0.3f;
            // Emissive colour does not depend on the light, so 0.7 of the mark colour shows on
            // every face and the diffuse 0.3 only adds shading on lit sides.
            float emissive = 0.7f;

            // Lighting and colour are set once here; only World changes between the two gate ends
            // below.
            foreach (BasicEffect effect in meshMark.Effects)
            {
                effect.View = viewMatrix;
                effect.Projection = projectionMatrix;
                effect.DiffuseColor = color.ToVector3() * diffuse;
                effect.LightingEnabled = true;
                effect.EmissiveColor = color.ToVector3() * emissive;

                effect.DirectionalLight0.Enabled = true;
                effect.DirectionalLight0.Direction = lightDir;
                effect.DirectionalLight0.SpecularColor = Color.Black.ToVector3();
                effect.DirectionalLight0.DiffuseColor = Color.White.ToVector3();
                effect.Alpha = 1;
            }

            // Translation only: the mark model is placed at the mark position with no rotation or
            // scale.
            Matrix matrMark = Matrix.Identity;
            matrMark.Translation = mark.Position;
            foreach (BasicEffect effect in meshMark.Effects)
            {
                effect.World = matrMark;
            }
            meshMark.Draw();

            if (mark.Type == Mark.enType.GATE)
            {
                matrMark = Matrix.Identity;
                matrMark.Translation = mark.PositionSecondary;
                foreach (BasicEffect effect in meshMark.Effects)
                {
                    effect.World = matrMark;
                }
                meshMark.Draw();
                // A gate whose rule role is not NORMAL also gets a line in the mark colour joining
                // its two ends.
                if (mark.RuleRole != Mark.enRuleRole.NORMAL)
                {
                    lineVertices[0].Position = mark.Position;
                    lineVertices[0].Color = color;
                    lineVertices[1].Position = mark.PositionSecondary;
                    lineVertices[1].Color = color;
                    lineEffect.World = Matrix.Identity;
                    lineEffect.View = viewMatrix;
                    lineEffect.Projection = projectionMatrix;
                    // The pass must be applied before DrawUserPrimitives so the line uses
                    // lineEffect and its matrices instead of the state left by the last mesh draw.
                    lineEffect.CurrentTechnique.Passes[0].Apply();
                    // One primitive from two vertices gives a single segment.
                    graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, lineVertices, 0, 1);
                }

            }
        }

        /// <summary>
        /// Draws zone shapes scaled to radiusOfZone, then animated pass arrows. InsideMarkZone 1
        /// turns the zone at Position yellow and 2 turns the one at PositionSecondary yellow; any
        /// other value leaves both white. A radius of 0 or less skips the zones, but the arrows are
        /// still drawn.
        /// </summary>
        public void DrawPass(Mark mark, double radiusOfZone, Color color, int InsideMarkZone, GameTime animationTime, Matrix viewMatrix, Matrix projectionMatrix, GraphicsDevice graphicsDevice)
        {
            if (mark == null)
                return;

            if (meshPassMark == null)
                return;

            if (radiusOfZone > 0)
            {
                Matrix matrMarkZone = Matrix.Identity;
                // Uniform scale by the radius and then the translation, so the model's unit zone
                // becomes radius-sized around the mark; with radius 5, one model unit spans 5
                // world units.
                matrMarkZone = Matrix.CreateScale((float)(radiusOfZone));
                matrMarkZone.Translation = mark.Position;

                Color zoneColor = Color.White;
                if (InsideMarkZone == 1)
                    zoneColor = Color.Yellow;

                foreach (BasicEffect effect in meshMarkZone.Effects)
                {
                    effect.World = matrMarkZone;
                    effect.View = viewMatrix;
                    effect.Projection = projectionMatrix;
                    effect.DiffuseColor = zoneColor.ToVector3();
                    effect.LightingEnabled = false;
                    // Unlit and 10% opaque, so the zone tints the scene without hiding what lies
                    // behind it.
                    effect.Alpha = 0.1f;
                }
                meshMarkZone.Draw();

                if (mark.Type == Mark.enType.GATE)
                {
                    zoneColor = Color.White;
                    if (InsideMarkZone == 2)
                        zoneColor = Color.Yellow;

                    matrMarkZone = Matrix.CreateScale((float)(radiusOfZone));
                    matrMarkZone.Translation = mark.PositionSecondary;
                    foreach (BasicEffect effect in meshMarkZone.Effects)
                    {
                        effect.World = matrMarkZone;
                        effect.View = viewMatrix;
                        effect.Projection = projectionMatrix;
                        effect.DiffuseColor = zoneColor.ToVector3();
                        effect.LightingEnabled = false;
                        effect.Alpha = 0.1f;
                    }
                    meshMarkZone.Draw();
                }
            }

            switch (mark.Type)
            {
                case Mark.enType.GATE:
                    if (mark.RuleRole == Mark.enRuleRole.NORMAL)
                    {
                        //around
                        Vector3 dir = mark.PositionSecondary - mark.Position;
                        dir = new Vector3(-dir.Y, dir.X, dir.Z);
                        DrawAroundPass(mark.Position, dir, animationTime, color, viewMatrix, projectionMatrix, false);
                        DrawAroundPass(mark.PositionSecondary, dir, animationTime, color, viewMatrix, projectionMatrix, true);
                    }
                    else
                    {
                        // Other roles get arrows crossing the gate at its midpoint, moving across
                        // the line that joins the two ends.
                        DrawCrossPass((mark.Position + mark.PositionSecondary) * 0.5f,
                                      mark.Position - mark.PositionSecondary,
                                      animationTime, color, viewMatrix, projectionMatrix);

                    }
                    break;
                case Mark.enType.singleMark:
                    // A single mark gets arrows around Position, centred on the direction toward
                    // PositionSecondary; they run clockwise when LeftDistanceMark is false.
                    DrawAroundPass(mark.Position, 
                        mark.PositionSecondary - mark.Position,
                        animationTime, color, viewMatrix, projectionMatrix, !mark.LeftDistanceMark);

                    break;
            }
        }

        public void DrawMarkCourse(Mark mark, Vessel vessel, Color color, GameTime animationTime, float widthX, float widthY, Matrix viewMatrix, Matrix projectionMatrix)
        {
            if (mark == null)
                return;

            if (vessel == null)
                return;

            if (meshPassMark == null)
                return;

            switch (mark.Type)
            {
                case Mark.enType.GATE:
                    DrawMarkCourse(mark.Position, vessel, color, animationTime, widthX, widthY, viewMatrix, projectionMatrix);
                    DrawMarkCourse(mark.PositionSecondary, vessel, color, animationTime, widthX, widthY, viewMatrix, projectionMatrix);
                    break;
                case Mark.enType.singleMark:
                    DrawMarkCourse(mark.Position, vessel, color, animationTime, widthX, widthY, viewMatrix, projectionMatrix);
                    break;
            }
        }

        /// <summary>
        /// Draws an arrow on the border of a widthX by widthY box centred on the vessel, pointing
        /// toward the mark, and only when the mark lies outside that box. The arrow is widthX/15 in
        /// size.
        /// </summary>
        void DrawMarkCourse(Vector3 markPos, Vessel vessel, Color color, GameTime animationTime, float widthX, float widthY, Matrix viewMatrix, Matrix projectionMatrix)
        {
            float size = widthX / 15.0f;
            float alpha = 1.0f;
            Vector3 dir = markPos - vessel.Position.Translation; dir.Normalize();
            Vector3 vectRotated = new Vector3(-dir.Y, dir.X, dir.Z);
            Matrix matrPasMark = Matrix.Identity;
            // In XNA's row-vector layout, local X is mapped to dir and local Y to its
            // perpendicular, so the arrow points at the mark within the XY plane.
            matrPasMark.M11 = dir.X;
            matrPasMark.M12 = dir.Y;
            matrPasMark.M21 = vectRotated.X;
            matrPasMark.M22 = vectRotated.Y;
            matrPasMark *= Matrix.CreateScale(size);

            // Offset from the vessel to the mark. When the mark sits on the vessel this is zero,
            // neither limit is passed, and nothing is drawn.
            Vector3 pos = markPos - vessel.Position.Translation;
            widthX = widthX / 2;
            widthY = widthY / 2;

            bool bDraw = false;
            // The offset is clamped to the half-height first, and then the already scaled offset
            // is clamped to the half-width, so the result sits inside both limits. With widths 60
            // and 40 (halves 30 and 20), an offset of (90,10) passes only the X check and becomes
            // (30,3.33).
            if (Math.Abs(pos.Y) > widthY)
            {
                pos *= widthY / Math.Abs(pos.Y);
                bDraw = true;
            }

            if (Math.Abs(pos.X) > widthX)
            {
                pos *= widthX / Math.Abs(pos.X);
                bDraw = true;
            }

            if (bDraw)
            {
                // vessel.Position is a matrix; its Translation is the vessel's location.
                matrPasMark.Translation = vessel.Position.Translation + pos;

                foreach (BasicEffect effect in meshPassMark.Effects)
                {
                    effect.View = viewMatrix;
                    effect.Projection = projectionMatrix;
                    effect.World = matrPasMark;
                    effect.Alpha = alpha;
                    effect.DiffuseColor = color.ToVector3();
                }
                meshPassMark.Draw();
            }
        }

        public void DrawLayline(Mark mark, WindGrid wind,  GameTime animationTime, Matrix viewMatrix, Matrix projectionMatrix, GraphicsDevice graphicsDevice)
        {
            if (mark == null)
                return;

            switch (mark.Type)
            {
                case Mark.enType.GATE:
                    DrawLayline(mark.Position, wind, animationTime, viewMatrix, projectionMatrix, graphicsDevice);
                    DrawLayline(mark.PositionSecondary, wind, animationTime, viewMatrix, projectionMatrix, graphicsDevice);
                    break;
                case Mark.enType.singleMark:
                    DrawLayline(mark.Position, wind, animationTime, viewMatrix, projectionMatrix, graphicsDevice);
                    break;
            }
        }

        /// <summary>
        /// Draws two 15-unit lines from the mark: the local wind direction turned +45 degrees about
        /// Z is drawn red, and turned -45 degrees it is drawn green.
        /// </summary>
        void DrawLayline(Vector3 markPos, WindGrid wind, GameTime animationTime, Matrix viewMatrix, Matrix projectionMatrix, GraphicsDevice graphicsDevice)
        {
            float angle = MathHelper.ToRadians(45);
            float length = 15;
            Vector2 windDirection = wind.GetWindAtPoint(markPos.X, markPos.Y);
            Vector3 windDirectionV = new Vector3(windDirection.X, windDirection.Y, 0);
            windDirectionV.Normalize();
            Vector3 firstTackEnd = length * Vector3.TransformNormal(windDirectionV, Matrix.CreateRotationZ(angle));
            Vector3 secondTackEnd = length * Vector3.TransformNormal(windDirectionV, Matrix.CreateRotationZ(-angle));
            laylinesVertices[0] = new VertexPositionColor(markPos, Color.Red);
            laylinesVertices[1] = new VertexPositionColor(markPos + firstTackEnd, Color.Red);
            laylinesVertices[2] = new VertexPositionColor(markPos, Color.Green);
            laylinesVertices[3] = new VertexPositionColor(markPos + secondTackEnd, Color.Green);
            lineEffect.World = Matrix.Identity;
            lineEffect.View = viewMatrix;
            lineEffect.Projection = projectionMatrix;
            lineEffect.CurrentTechnique.Passes[0].Apply();
            // Two primitives from four vertices; LineList makes them two separate segments.
            graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, laylinesVertices, 0, 2);
        }

        /// <summary>
        /// Two arrows slide back and forth across the centre along the perpendicular of dir, each
        /// sweep taking 4 seconds, with the arrows half a period apart.
        /// </summary>
        void DrawCrossPass(Vector3 center, Vector3 dir, GameTime animationTime, Color color, Matrix viewMatrix, Matrix projectionMatrix)
        {
            dir.Normalize();
            // The direction of travel; it is also set as the arrow's local X below, so each arrow
            // points the way it moves.
            Vector3 vectRotated = new Vector3(dir.Y, -dir.X, dir.Z);
            double rad_passTime_cross = 4;
            double rad_Dist_cross = 10;
            double rad_width_cross = 8;

            //cross
            int ctr_pass_arrow_cross = 2;

            Matrix matrPasMark = Matrix.Identity;
            matrPasMark.M11 = vectRotated.X;
            matrPasMark.M12 = vectRotated.Y;
            matrPasMark.M21 = dir.X;
            matrPasMark.M22 = dir.Y;
            matrPasMark *= Matrix.CreateScale((float)(rad_width_cross));
            for (int i = 0; i < ctr_pass_arrow_cross; i++)
            {
                double curPass = animationTime.TotalGameTime.TotalSeconds / rad_passTime_cross;
                curPass += (double)(i) / ctr_pass_arrow_cross;
                // Brings the phase into [-0.5, 0.5). At t = 1 s, arrow 0 has 0.25 - 0.5 = -0.25
                // and arrow 1 has 0.75 - 0.5 = 0.25.
                curPass -= Math.Floor(curPass) + 0.5;

                double alpha = 1 - Math.Abs(curPass * 2);
                // Opacity is 1 at the centre and 0 at both ends, with the square root keeping it
                // high for longer. At phase ±0.25 it is sqrt(0.5), about 0.71.
                alpha = Math.Pow(alpha, 0.5);

                // Moves the arrow up to 5 units each side of the centre; a phase of -0.25 gives
                // -2.5. The translation is set after the scale, so it is not scaled.
                matrPasMark.Translation = center + vectRotated * (float)((curPass) * rad_Dist_cross);

                foreach (BasicEffect effect in meshPassMark.Effects)
                {
                    effect.View = viewMatrix;
                    effect.Projection = projectionMatrix;
                    effect.World = matrPasMark;
                    effect.Alpha = (float)alpha;
                    effect.DiffuseColor = color.ToVector3();
                }
                meshPassMark.Draw();
            }
        }

        /// <summary>
        /// Three arrows sweep a 90-degree arc of radius 16 around center, centred on dir, each
        /// sweep taking 4 seconds, with the arrows a third of a period apart. clockwise runs the
        /// sweep backward in time and turns the arrows 180 degrees so they face the way they move.
        /// </summary>
        void DrawAroundPass(Vector3 center, Vector3 dir, GameTime animationTime, Color color, Matrix viewMatrix, Matrix projectionMatrix, bool clockwise = false)
        {
            dir.Normalize();
            Vector3 vectRotated = new Vector3(-dir.Y, dir.X, dir.Z);

            double rad_Dist = 16;
            double rad_passTime = 4;

            double rad_angle = Math.PI / 2;
            double rad_width = 8;

            //around
            int ctr_pass_arrow = 3;
            for (int i = 0; i < ctr_pass_arrow; i++)
            {
                double curPass = animationTime.TotalGameTime.TotalSeconds / rad_passTime;
                if (clockwise)
                    curPass = -curPass;

                curPass += (double)(i) / ctr_pass_arrow;
                curPass -= Math.Floor(curPass) + 0.5;

                double alpha = 1 - Math.Abs(curPass * 2);
                alpha = Math.Pow(alpha, 0.5);

                // Sets the phase to [0,1); subtracting 0.5 in the rotation below brings the angle
                // back to [-45, 45) degrees.
                curPass = curPass + 0.5;
                Matrix localMatrPasMark = Matrix.Identity;
                localMatrPasMark.M11 = vectRotated.X;
                localMatrPasMark.M12 = vectRotated.Y;
                localMatrPasMark.M21 = dir.X;
                localMatrPasMark.M22 = dir.Y;

                if (clockwise)
                {
                    localMatrPasMark.M11 = -localMatrPasMark.M11;
                    localMatrPasMark.M12 = -localMatrPasMark.M12;
                    localMatrPasMark.M21 = -localMatrPasMark.M21;
                    localMatrPasMark.M22 = -localMatrPasMark.M22;
                }

                // The offset of 16/8 = 2 local units is set before the rotation and the scale, so
                // the rotation swings it around center and the scale of 8 turns it into 16 world
                // units.
                localMatrPasMark.Translation = dir * (float)(rad_Dist / rad_width);

                localMatrPasMark *= Matrix.CreateRotationZ((float)(rad_angle * (curPass - 0.5)));
                localMatrPasMark *= Matrix.CreateScale((float)(rad_width));
                // center is added last, so it is neither rotated nor scaled.
                localMatrPasMark.Translation += center;

                foreach (BasicEffect effect in meshPassMark.Effects)
                {
                    effect.View = viewMatrix;
                    effect.Projection = projectionMatrix;
                    effect.World = localMatrPasMark;
                    effect.Alpha = (float)alpha;
                    effect.DiffuseColor = color.ToVector3();
                }
                meshPassMark.Draw();
            }
        }

        /// <summary>
        /// Projects a world point to back-buffer pixels: view and projection transforms, a divide
        /// by W, then NDC x in [-1,1] is mapped to [0,width] and y is flipped so that +1 is at the
        /// top. NDC (0,0) maps to the screen centre and (1,1) to (width, 0).
        /// </summary>
        Vector2 GetScreenCoord(Vector3 pt, Matrix ViewMatrix, Matrix ProjectionMatrix, GraphicsDevice graphicsDevice)
        {
            Vector4 projected = new Vector4(pt.X, pt.Y, pt.Z, 1);
            projected = Vector4.Transform(projected, ViewMatrix);

            projected = Vector4.Transform(projected , ProjectionMatrix);

            projected *= 1.0f / projected.W;
            projected *= 0.5f;
            projected.X = +projected.X + 0.5f;
            projected.Y = -projected.Y + 0.5f;
            return new Vector2(projected.X * graphicsDevice.PresentationParameters.BackBufferWidth, projected.Y * graphicsDevice.PresentationParameters.BackBufferHeight);
        }
	}
}
