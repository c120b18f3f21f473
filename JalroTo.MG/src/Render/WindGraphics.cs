/*
 * Draws a wind map over a textured background: first a large background quad, then a coloured
 * square and a direction arrow for each cell of a grid laid over the visible part of the Z=0
 * plane. LoadContent must run before Draw, because it creates the texture, effects, blend state
 * and depth states that Draw reuses every frame. Draw finds where the camera looks on Z=0 and
 * doubles the cell size until the cell count fits maxCount. It then samples the WindGrid at each
 * cell centre and fills preallocated vertex and index arrays for at most 512 cells. All squares go
 * out in one indexed draw call, and all arrows in a second.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.MG.Helpers;
using System;
using System.Linq;

namespace JalroTo.MG.Render
{
    class WindGraphics
    {

        Quad BackgroundQuad = new Quad(0.5f);

        /// <summary>
        /// Assigned in LoadContent; Draw reads its Resource every frame, so calling Draw first
        /// would dereference a null field.
        /// </summary>
        UpdateableResource<Texture2D> BackgroundTexture; 

        BasicEffect BackgroundEffect;

        BlendState windSquareBlendState;

        BasicEffect windSquareEffect;

        BasicEffect windArrowEffect;

        DepthStencilState dssDepthEnable;
        DepthStencilState dssDepthDisable;

        /// <summary>
        /// Strength ramp from white at zero wind to (47,106,165) at full wind; Draw blends linearly
        /// between neighbouring entries.
        /// </summary>
        Color[] ColorTable = new Color[] 
        {
            new Color(  255,255,255 ),
            new Color(  236,241,246 ),
            new Color(  221,231,240 ),
            new Color(  197,214,231 ),
            new Color(  165,192,218 ),
            new Color(  132,169,207 ),
            new Color(  103,148,194 ),
            new Color(  75,128,181 ),
            new Color(  62,118,174 ),
            new Color(  47,106,165 ),
        };

        /// <summary>
        /// Only read in Draw; when false, the squares are drawn with whatever blend state the
        /// device already holds.
        /// </summary>
        bool multiply = true;

        /// <summary>
        /// Caps the cells stored per frame and sizes all four arrays below; the largest index
        /// written is 511*7+6 = 3583, which fits in a short.
        /// </summary>
        const int windSquareMaxCount = 512;

        /// <summary>
        /// Four corners per cell, rewritten each Draw; entries beyond the current count keep stale
        /// data but fall outside the drawn range.
        /// </summary>
        VertexPositionColor[] windSquareVerts = new VertexPositionColor[windSquareMaxCount * 4];

        // 3 is 2 triangles
        short[] windSquareInds = new short[windSquareMaxCount * 3 * 2];

        /// <summary>
        /// Seven vertices per arrow: four for the shaft rectangle and three for the head.
        /// </summary>
        VertexPositionTexture[] windArrowVerts = new VertexPositionTexture[windSquareMaxCount * 7];

        // 3 * 5: 3 indices for 5 triangles
        short[] windArrowInds = new short[windSquareMaxCount * 3 * 5];

        /// <summary>
        /// Both calls cast the manager to ContentManagerWithCache, so passing any other
        /// ContentManager throws InvalidCastException.
        /// </summary>
        public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
        {
            BackgroundTexture = ((ContentManagerWithCache)content).LoadUpdateable<Texture2D>("Textures/background");
            BackgroundTexture.UpdateManually(((ContentManagerWithCache)content).LoadImageFile("Textures/background.bmp", graphicsDevice));


            BackgroundEffect = new BasicEffect(graphicsDevice);
            BackgroundEffect.Alpha = 1f;

            windSquareEffect = new BasicEffect(graphicsDevice);
            windSquareEffect.VertexColorEnabled = true;
            windSquareEffect.Alpha = 0.75f;

            windSquareBlendState = new BlendState();
            windSquareBlendState.ColorBlendFunction = BlendFunction.Add;
            // Multiplies what lies beneath by the square's colour, weighted by the effect's
            // alpha: the premultiplied source times the destination, plus the destination
            // times one minus alpha.
            windSquareBlendState.ColorSourceBlend = Blend.DestinationColor;
            windSquareBlendState.ColorDestinationBlend = Blend.InverseSourceAlpha;
            windSquareBlendState.AlphaBlendFunction = BlendFunction.Add;
            windSquareBlendState.AlphaSourceBlend = Blend.BlendFactor;
            windSquareBlendState.AlphaDestinationBlend = Blend.Zero;

            windArrowEffect = new BasicEffect(graphicsDevice);
            windArrowEffect.Alpha = 0.5f;

            // Draw uses the enabling state for the background and the disabling one for squares
            // and arrows, so the overlay is never depth-tested against the background.
            dssDepthEnable = new DepthStencilState();
            dssDepthEnable.DepthBufferEnable = true;
            dssDepthEnable.DepthBufferWriteEnable = true;
            dssDepthDisable = new DepthStencilState();
            dssDepthDisable.DepthBufferEnable = false;
            dssDepthDisable.DepthBufferWriteEnable = false;


        }

        /// <summary>
        /// maxCount limits the product of columns and rows when the cell size is chosen. The loops
        /// below still visit one extra column and row, and the 512-cell cap applies on top of that.
        /// </summary>
        public void Draw(WindGrid windGrid, int maxCount, Matrix viewMatrix, Matrix projectionMatrix, GraphicsDevice graphicsDevice)
        {



            graphicsDevice.DepthStencilState = dssDepthEnable;

            // With XNA's row-vector order, the quad is scaled first and then moved 100 units along
            // Y.
            Matrix bgTransform = Matrix.Identity;
            bgTransform *= Matrix.CreateScale(1000f);
            bgTransform *= Matrix.CreateTranslation(0, 100, 0);

            BackgroundEffect.World = bgTransform;
            BackgroundEffect.View = viewMatrix;
            BackgroundEffect.Projection = projectionMatrix;
            BackgroundEffect.Texture = BackgroundTexture.Resource;
            BackgroundEffect.TextureEnabled = true;
            BackgroundEffect.CurrentTechnique.Passes[0].Apply();

            BackgroundQuad.Draw(graphicsDevice);


            // Inverting the view gives the camera's world transform, so its translation is the
            // camera position.
            Matrix invView = Matrix.Invert(viewMatrix);
            var pos = invView.Translation;
            // Rows two and three of the inverse view are the camera's up and backward axes.
            Vector3 up = new Vector3(invView.M21, invView.M22, invView.M23);
            Vector3 backward = new Vector3(invView.M31, invView.M32, invView.M33);

            // intersect the ray with the Z=0 plane
            pos = pos - backward * (pos.Z / backward.Z);

            // For an orthographic projection, M11 is 2/width and M22 is 2/height, so these recover
            // the view size in world units.
            float viewWidth = 2.0f / projectionMatrix.M11;
            float viewHeight = 2.0f / projectionMatrix.M22;
            // Scales the height by the length of the camera's up axis, the inverse view's second
            // row.
            viewHeight = viewHeight * up.Length();

            // determine what's the grid scale to use:

            float squareScreenSize = 16; // on screen squares

            int viewSquareWidth = (int)Math.Ceiling(viewWidth / squareScreenSize);
            int viewSquareHeight = (int)Math.Ceiling(viewHeight / squareScreenSize);

            // Example: with a view 800 wide and 600 high and maxCount 500, size 16 gives 50*38 =
            // 1900 cells and size 32 gives 25*19 = 475, so the loop stops at 32.
            while (viewSquareWidth * viewSquareHeight > maxCount)
            {
                squareScreenSize *= 2;
                viewSquareWidth = (int)Math.Ceiling(viewWidth / squareScreenSize);
                viewSquareHeight = (int)Math.Ceiling(viewHeight / squareScreenSize);
            }

            // Index of the cell holding the view's lower-left corner. With pos.X = 100, width 800
            // and size 32, (100-400)/32 = -9.375 floors to -10.
            int viewBaseSquareX = (int)Math.Floor((pos.X - viewWidth / 2) / squareScreenSize);
            int viewBaseSquareY = (int)Math.Floor((pos.Y - viewHeight / 2) / squareScreenSize);

            Matrix transform = Matrix.Identity;

            float sizex = squareScreenSize;
            float sizey = squareScreenSize;

            graphicsDevice.DepthStencilState = dssDepthDisable;

            short currWindSquareCount = 0;

            // The inclusive bounds cover the partly visible cell at each edge. Once 512 cells are
            // stored, every later cell is skipped.
            for (int x = viewBaseSquareX; x <= viewBaseSquareX + viewSquareWidth; x++)
            {
                for (int y = viewBaseSquareY; y <= viewBaseSquareY + viewSquareHeight; y++)
                {
                    // Centre of cell (x, y). Cell -10 at size 32 has its centre at X = -304.
                    Vector3 worldPos = new Vector3((x + 0.5f) * sizex, (y + 0.5f) * sizey, 0f);
                    transform = Matrix.Identity;
                    Vector2 windVec = windGrid.GetWindAtPoint(worldPos.X, worldPos.Y);
                    // Relative strength; the clamp below keeps winds above WindPowerMax at the
                    // last table colour.
                    float power = windVec.Length() / (float)windGrid.WindPowerMax;

                    power = MathHelper.Clamp(power, 0, 1);

                    Vector2 windVecTrunc = windVec;
                    float roundCoef = 2;
                    // Rounds each component to the nearest 0.5 and then subtracts 0.25. For
                    // example, 1.3 becomes (3-0.5)/2 = 1.25, and 0 becomes -0.25.
                    windVecTrunc.X = ((float)Math.Floor(windVec.X * roundCoef + 0.5f) - 0.5f) / roundCoef;
                    windVecTrunc.Y = ((float)Math.Floor(windVec.Y * roundCoef + 0.5f) - 0.5f) / roundCoef;
                    float powerTrunc = windVecTrunc.Length() / (float)windGrid.WindPowerMax;

                    powerTrunc = MathHelper.Clamp(powerTrunc, 0, 1);

                    // Every truncated component is an odd multiple of 0.25 and never zero, so the
                    // vector always has a length to normalize by.
                    windVecTrunc.Normalize();

                    // A 2D rotation that maps local +X onto the truncated wind direction. The
                    // arrow is built along +X, so it points with the wind.
                    transform.M11 = windVecTrunc.X;
                    transform.M12 = windVecTrunc.Y;
                    transform.M21 = -windVecTrunc.Y;
                    transform.M22 = windVecTrunc.X;

                    if (currWindSquareCount < windSquareMaxCount)
                    {
                        Matrix mat = Matrix.Identity;
                        // Scales the unit square to one cell and moves it to the cell centre.
                        mat *= Matrix.CreateScale(sizex, sizey, 1f);
                        mat *= Matrix.CreateTranslation(worldPos);

                        float colorPosition = power * (ColorTable.Length - 1);
                        // Capped at Length-2 so colorIndex+1 stays in range. At power 1,
                        // colorPosition is 9, colorIndex becomes 8 and interpCoef becomes 1, which
                        // gives the last colour exactly. At power 0.55, colorPosition is 4.95,
                        // giving 95% of entry 5.
                        var colorIndex = (int)Math.Min(Math.Floor(colorPosition), ColorTable.Length - 2);
                        var interpCoef = colorPosition - colorIndex;

                        Vector3 col1 = ColorTable[colorIndex].ToVector3();
                        Vector3 col2 = ColorTable[colorIndex + 1].ToVector3();
                        Vector3 col = col1 * (1 - interpCoef) + col2 * interpCoef;

                        // Each component stays between 0 and 1, because it is a convex blend of
                        // two ToVector3 colours.
                        var squareColor = new Color(col);

                        // Corners at plus or minus half a unit; after scaling, the square exactly
                        // fills its cell.
                        float sqsize = 0.5f;

                        windSquareVerts[currWindSquareCount * 4].Position = Vector3.Transform(new Vector3(-sqsize, -sqsize, 0), mat);
                        windSquareVerts[currWindSquareCount * 4].Color = squareColor;
                        windSquareVerts[currWindSquareCount * 4 + 1].Position = Vector3.Transform(new Vector3(sqsize, -sqsize, 0), mat);
                        windSquareVerts[currWindSquareCount * 4 + 1].Color = squareColor;
                        windSquareVerts[currWindSquareCount * 4 + 2].Position = Vector3.Transform(new Vector3(sqsize, sqsize, 0), mat);
                        windSquareVerts[currWindSquareCount * 4 + 2].Color = squareColor;
                        windSquareVerts[currWindSquareCount * 4 + 3].Position = Vector3.Transform(new Vector3(-sqsize, sqsize, 0), mat);
                        windSquareVerts[currWindSquareCount * 4 + 3].Color = squareColor;

                        // Two triangles share the 0-2 diagonal of the quad, giving both the same
                        // winding.
                        windSquareInds[currWindSquareCount * 3 * 2 + 0] = (short)(currWindSquareCount * 4 + 0);
                        windSquareInds[currWindSquareCount * 3 * 2 + 1] = (short)(currWindSquareCount * 4 + 1);
                        windSquareInds[currWindSquareCount * 3 * 2 + 2] = (short)(currWindSquareCount * 4 + 2);
                        windSquareInds[currWindSquareCount * 3 * 2 + 3] = (short)(currWindSquareCount * 4 + 0);
                        windSquareInds[currWindSquareCount * 3 * 2 + 4] = (short)(currWindSquareCount * 4 + 2);
                        windSquareInds[currWindSquareCount * 3 * 2 + 5] = (short)(currWindSquareCount * 4 + 3);

                        // ARROW

                        mat = transform;
                        mat *= Matrix.CreateScale(sizex, sizey, 1f);
                        mat *= Matrix.CreateTranslation(worldPos);

                        // These sizes are fractions of a cell. At powerTrunc 1 the shaft spans
                        // -0.43 to 0.43 with half-thickness 0.02, and the head reaches 0.53.
                        float windLenMax = 0.43f;
                        float windLenMinHalf = 0.02f;
                        float windTriangSize = 0.1f;
                        float windTriangSizeSide = 0.047f;

                        windArrowVerts[currWindSquareCount * 7 + 0].Position = Vector3.Transform(
                            new Vector3(-windLenMax * powerTrunc, -windLenMinHalf, 0), mat);

                        windArrowVerts[currWindSquareCount * 7 + 1].Position = Vector3.Transform(
                            new Vector3(-windLenMax * powerTrunc, windLenMinHalf, 0), mat);

                        windArrowVerts[currWindSquareCount * 7 + 2].Position = Vector3.Transform(
                            new Vector3(windLenMax * powerTrunc, windLenMinHalf, 0), mat);

                        windArrowVerts[currWindSquareCount * 7 + 3].Position = Vector3.Transform(
                            new Vector3(windLenMax * powerTrunc, -windLenMinHalf, 0), mat);

                        // Head base corners sit at the shaft's end, 0.047 either side of the axis,
                        // and the tip lies 0.1 beyond.
                        windArrowVerts[currWindSquareCount * 7 + 4].Position = Vector3.Transform(
                            new Vector3((windLenMax * powerTrunc + 0 * windTriangSizeSide), -windTriangSizeSide, 0), mat);

                        windArrowVerts[currWindSquareCount * 7 + 5].Position = Vector3.Transform(
                            new Vector3((windLenMax * powerTrunc + windTriangSize / 1), 0 * windTriangSizeSide, 0), mat);

                        windArrowVerts[currWindSquareCount * 7 + 6].Position = Vector3.Transform(
                            new Vector3((windLenMax * powerTrunc + 0 * windTriangSizeSide), windTriangSizeSide, 0), mat);

                        int ind = 0;
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 0);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 1);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 2);

                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 0);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 2);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 3);

                        // The head triangle 4-5-6 is filled by three triangles: slivers 3-4-5 and
                        // 2-6-5 and the middle 2-3-5 over the shaft's end.
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 3);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 4);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 5);

                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 2);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 6);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 5);

                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 2);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 3);
                        windArrowInds[currWindSquareCount * 3 * 5 + (ind++)] = (short)(currWindSquareCount * 7 + 5);

                        currWindSquareCount++;
                    }
                }
            }


            // The multiply blend darkens the background under each square instead of covering it.
            if (multiply)
                graphicsDevice.BlendState = windSquareBlendState;

            windSquareEffect.World = Matrix.Identity;
            windSquareEffect.View = viewMatrix;
            windSquareEffect.Projection = projectionMatrix;

            windSquareEffect.CurrentTechnique.Passes[0].Apply();
            // Only the cells filled this frame are drawn: four vertices and two triangles per
            // cell.
            graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, windSquareVerts, 0, currWindSquareCount * 4, windSquareInds, 0, currWindSquareCount * 2);

            // The arrows have no vertex colour or texture enabled, so they use the effect's
            // default diffuse colour at alpha 0.5.
            graphicsDevice.BlendState = BlendState.AlphaBlend;
            windArrowEffect.World = Matrix.Identity;
            windArrowEffect.View = viewMatrix;
            windArrowEffect.Projection = projectionMatrix;
            windArrowEffect.CurrentTechnique.Passes[0].Apply();
            // Draw returns with the depth test disabled and AlphaBlend set on the device, so any
            // later drawing inherits these states unless it sets its own.
            graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, windArrowVerts, 0, currWindSquareCount * 7, windArrowInds, 0, currWindSquareCount * 5);


        }

    }
}
