/*
 * Draws the race HUD text with SpriteBatch: a stack of top lines from Draw, plus freely placed
 * labels for vessel names, vessel and mark info, and the race name. LoadContent has to run first,
 * because every draw method measures or draws with the two fonts it loads. Draw walks from top to
 * bottom, adding a line height after each block it emits, so the debug lines, race-state message,
 * extra message and penalty lines stack without overlapping. The debug block unprojects the mouse
 * into world space to query the world. The state message blinks in the last ten seconds before the
 * start, and after the start while the vessel's next mark is still 0.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JalroTo.MG.Hud;

namespace JalroTo.MG.Render
{
    public class HUDGraphics
    {
        SpriteFont mainFont;
        SpriteFont vesselFont;

        public void LoadContent(ContentManager content, Platform.ScreenDensity screenDensity)
        {
            mainFont = HudFonts.RobotoNormal.GetSpriteFont(content, screenDensity);
            vesselFont = HudFonts.RobotoMicro.GetSpriteFont(content, screenDensity);
        }

        /// <summary>
        /// vessel may be null, in which case the debug and penalty lines are skipped. FullInfoMode
        /// only adds the debug block; the state, extra and penalty lines are drawn either way.
        /// </summary>
        public void Draw (World world, GameTime animationTime, Vessel vessel, string OtherMessage, bool FullInfoMode, Matrix viewMatrix, Matrix projectionMatrix,
            GraphicsDevice graphicsDevice, SpriteBatch spriteBatch)
        {
            float lineY = 10;
            // Line height is the measured height of one glyph plus 6 pixels of spacing; every
            // block below advances lineY by this amount.
            int lineHeight = (int)mainFont.MeasureString("X").Y+6;
            int x = 20;
            Color color = Color.White;
            string text = "";

            // The first line is left free, so the first drawn text starts at 10 + lineHeight.
            lineY += lineHeight;

            // Full info mode
            if (FullInfoMode && vessel != null)
            {
                // Converts the mouse pixel position to the -1..1 range of normalized device
                // coordinates, flipping Y because screen Y grows downward. It then applies the
                // inverse projection and inverse view matrices, starting from depth 0. For
                // example, a mouse at 400,300 on an 800 by 600 back buffer maps to 0,0 before the
                // matrices are applied.
                MouseState mouseState = Mouse.GetState();
                Vector3 mousePos = new Vector3(mouseState.X, mouseState.Y, 0);
                mousePos.X = mousePos.X / graphicsDevice.PresentationParameters.BackBufferWidth;
                mousePos.Y = mousePos.Y / graphicsDevice.PresentationParameters.BackBufferHeight;
                mousePos = mousePos * 2 - new Vector3(1, 1, 0);
                mousePos.Y = -mousePos.Y;
                mousePos = Vector3.Transform (mousePos, Matrix.Invert (projectionMatrix));
                mousePos = Vector3.Transform (mousePos, Matrix.Invert (viewMatrix));

                float safeLeeward = world.GetSafeLeeward(mousePos.X, mousePos.Y, null);

                text = string.Format (CultureInfo.InvariantCulture, " Mouse {0:N0},{1:N0}: safeLeeward={2:N1}", mousePos.X, mousePos.Y, safeLeeward);
                spriteBatch.DrawString(vesselFont, text, new Vector2(x, lineY), color);
                lineY += lineHeight;
                // The format indices are out of argument order: PS prints argument 3, the polar
                // speed, and WFr prints argument 2, the wind force tangent. The attack angle is
                // converted from radians to degrees.
                text = string.Format(CultureInfo.InvariantCulture, " AA={0:N0} WS={1:N1} PS={3:N1} WFr={2:N1} Wave={4:N2} Nfrs={5:N1} Wshad={6:N1}",

                    MathHelper.ToDegrees((float)vessel.DebugAttackAngle),
                    vessel.DebugWindSpeed,
                    vessel.DebugWindForceTangent,
                    vessel.DebugPolarSpeed,
                    vessel.DebugWave,
                    vessel.DebugNormalForce,
                    vessel.DebugWindShadow
                    );
                spriteBatch.DrawString(vesselFont, text, new Vector2(x, lineY), color);
                lineY += lineHeight;
                // Both mark checks use the vessel's next mark and its inside-mark-zone value from
                // the race state.
                var nextMark = world.GetMark(vessel.RaceState.NextMark);
                var movesAroundMark = vessel.IsMoveAroundMark(nextMark, vessel.RaceState.InsideMarkZone);
                var rotatesAroundMark = vessel.IsRotateAroundMark(nextMark, vessel.RaceState.InsideMarkZone);
                // Argument positions 6, 7 and 8 are the course and the proper-course interval and
                // sit inside the brackets ahead of the earlier indices. The two mark checks add "!MAM" or
                // "!RAM" only when they are false.
                text = string.Format(CultureInfo.InvariantCulture, "Mark={0} Tack={1} FreeSails={2:N0} [Course={6:N0} Change={3:N0} Proper={7:N0}, {8:N0}] Tack Time={4:N2} {5} {9} {10}",
                    vessel.RaceState.NextMark,
                    vessel.Tack,
                    vessel.FreeSailsPosition,
                    MathHelper.ToDegrees((float)vessel.CourseChanging),
                    vessel.LastTimeTackChanging,
                    vessel.RaceState.InsideMarkZone != 0 ? "(Inside mark zone)": "",
                    MathHelper.ToDegrees(vessel.GetCourse()),
                    MathHelper.ToDegrees(vessel.ProperCourseInterval.X),
                    MathHelper.ToDegrees(vessel.ProperCourseInterval.Y),
                    movesAroundMark? "" : "!MAM", rotatesAroundMark? "" : "!RAM"
                    );
                // The proper-course check runs only once the race is no longer waiting for racers.
                if (world.RaceState != RaceState.WaitingForRacers && Race.IsAboveProperCourse(vessel, world))
                {
                    text += " (above proper course)";
                }
                spriteBatch.DrawString(vesselFont, text, new Vector2(x, lineY), color);
                lineY += lineHeight;
            }

            Color stateMessageColor = Color.White;

            // State message
            string stateMessage = "";
            bool hideStateMessage = false;
            switch (world.RaceState)
            {
            case RaceState.WaitingForRacers:
                // Remaining prestart time, shown without decimals and only when more than one
                // vessel is in the world.
                double waitingTime = world.PrestartTime - world.WorldTime;
                if (world.GetVessels().Count > 1) {
                        stateMessage = string.Format (CultureInfo.InvariantCulture,
                            "Waiting for racers {0:N0}. Vessels={1}", 
                            waitingTime, world.GetVessels ().Count);
                } else {
                    stateMessage = string.Format (CultureInfo.InvariantCulture, "Waiting for racers.");
                }
                break;
            case RaceState.Prestarted:
                // Under ten seconds to the start, the message is marked for blinking. The count is
                // rounded up to whole seconds by flooring tillStart + 1, so 3.4 shows 4 and an
                // exact 3.0 also shows 4.
                var tillStart = world.StartTime - world.WorldTime;
                if (tillStart < 10) {
                    hideStateMessage = true;
                }
                tillStart = Math.Floor (tillStart + 1);
                stateMessage = string.Format (CultureInfo.InvariantCulture, "{0:N0} seconds to start", tillStart,
                    world.GetVessels ().Count);
                stateMessageColor = Color.Yellow;
                break;
            case RaceState.Started:
                // After the start, a vessel whose next mark is still 0 gets a blinking message. It
                // is a red individual recall when Race.IsFalseStart is true, and a yellow
                // cross-start-line prompt otherwise.
                if (vessel != null && vessel.RaceState.NextMark == 0) {
                    hideStateMessage = true;
                    if (Race.IsFalseStart (vessel, world)) {
                        stateMessage = string.Format (CultureInfo.InvariantCulture, "Individual recall!");
                        stateMessageColor = Color.Red;
                    } else {
                        stateMessage = string.Format (CultureInfo.InvariantCulture, "Cross start line!");
                        stateMessageColor = Color.Yellow;
                    }
                }
                break;
            case RaceState.Ended:
                stateMessage = string.Format (CultureInfo.InvariantCulture, "Finish is closed."); 
                    
                break;
            }

            if (hideStateMessage) {
                // Blinking keys off the fractional part of StartTime - WorldTime, which keeps
                // counting past the start as a negative value. The message is hidden only while
                // that fraction is 0.9 or more: 5.95 hides it and 5.5 shows it, while -2.05 floors
                // to -3, giving 0.95, so it is hidden.
                double secondFraction = world.StartTime - world.WorldTime;
                secondFraction -= Math.Floor(secondFraction);
                if (secondFraction < 0.9) {
                    hideStateMessage = false;
                }
            }

            if (stateMessage != "")
            {
                Vector2 v = mainFont.MeasureString(stateMessage);

                if (!hideStateMessage) {
                    spriteBatch.DrawString (mainFont, stateMessage, 
                        new Vector2 (graphicsDevice.PresentationParameters.BackBufferWidth / 2 - v.X / 2, lineY), stateMessageColor);
                }
                // The line slot is reserved even while the message is hidden, so the lines below
                // do not jump up and down as it blinks.
                lineY += lineHeight;
            }

            text = OtherMessage;
            // An empty extra message draws nothing and takes no line.
            if (text != "")
            {
                Vector2 v = mainFont.MeasureString(text);
                spriteBatch.DrawString(mainFont, text, 
                    new Vector2(graphicsDevice.PresentationParameters.BackBufferWidth/2 - v.X/2, lineY), Color.White);
                lineY += lineHeight;
            }

            // Penalty state
            if (vessel != null)
            {                
                // Each penalty record adds one centred red line naming its rule.
                for (int i = 0; i < vessel.RaceState.Penalties.Count; i++)
                {
                    var rec = vessel.RaceState.Penalties[i];
                    var penaltyText = string.Format(CultureInfo.InvariantCulture, "Penalty! Rule \"{1}\".",
                        rec.WorldTime + rec.Duration - world.WorldTime,
                        rec.Rule);
                    Vector2 v = mainFont.MeasureString(penaltyText);

                    spriteBatch.DrawString(mainFont, penaltyText, 
                        new Vector2(graphicsDevice.PresentationParameters.BackBufferWidth/2 - v.X/2, lineY), Color.Red);
                    lineY += lineHeight;
                }
            }
        }

        /// <summary>
        /// Labels a vessel at its transform's position, offset by 6 along world Y and projected to
        /// the screen. The name is centred horizontally on that point, and a null name draws
        /// nothing.
        /// </summary>
        public void DrawVesselName(
            string name, 
            Matrix position, 
            Vector3 color,
            Matrix viewMatrix, 
            Matrix projectionMatrix,
            GraphicsDevice graphicsDevice,
            SpriteBatch spriteBatch
            )
        {       
            if (name == null)
            {
                return;
            }

            Vector3 v = position.Translation;
            v.Y -= 6;
            Vector2 screenPos = Math3DHelper.GetScreenCoord (v, viewMatrix, projectionMatrix, graphicsDevice);
            Vector2 textSize = vesselFont.MeasureString(name);
            // Only half the text width is kept, so subtracting it centres the text, and Y is
            // zeroed so the text's top edge sits at the projected point. The offset is scaled
            // together with the text, so the centring still holds when the label shrinks.
            textSize.X *= 0.5f;
            textSize.Y = 0;

            // For a projection built by Matrix.CreateOrthographic, M11 is 2 / width, so this
            // recovers the visible width in world units. Labels keep full size up to a width of
            // 200 and shrink beyond it; a width of 400 gives a scale of 0.5.
            float viewWidth = 2 / projectionMatrix.M11;
            float scale = MathHelper.Clamp (200 / viewWidth, 0, 1);
            textSize *= scale;

            // The name colour comes from the color vector, with alpha fixed at 0.5.
            float alpha = 0.5f;
            spriteBatch.DrawString (vesselFont, name, screenPos - textSize, 
                new Color(color.X, color.Y, color.Z, alpha), 
                0, Vector2.Zero, new Vector2 (scale, scale), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws one row of a label stack whose rows rise upward from Y. Row lineIndex has its top
        /// edge lineHeight * (lineIndex + 1) above Y, so row 0 sits just above Y. The name goes at
        /// X and the text 120 pixels to its right, in white.
        /// </summary>
        public void DrawVesselInfo( 
            float X,
            float Y,
            int lineIndex,
            string name, 
            string text,
            Vector3 color,
            Matrix viewMatrix, 
            Matrix projectionMatrix,
            GraphicsDevice graphicsDevice,
            SpriteBatch spriteBatch
            )
        {       
            float userScale = 1;
            // Rows are 80% of a glyph's height, truncated: a 20 pixel glyph gives 16, so row 2
            // starts 48 pixels above Y.
            int lineHeight = (int)(vesselFont.MeasureString("X").Y*0.8f);
            lineHeight = (int)(lineHeight*userScale);
            int x = (int)X;
            int x2 = (int)X+120;

            Y -= lineHeight * (lineIndex + 1);

            float alpha = 0.5f;
            spriteBatch.DrawString (vesselFont, name, new Vector2(x, Y), 
                new Color(color.X, color.Y, color.Z, alpha), 
                0, Vector2.Zero, new Vector2 (userScale, userScale), SpriteEffects.None, 0);
            spriteBatch.DrawString (vesselFont, text, new Vector2(x2, Y), 
                Color.White,
                0, Vector2.Zero, new Vector2 (userScale, userScale), SpriteEffects.None, 0);
        }

        public void DrawMarkInfo( 
            float X,
            float Y,
            int lineIndex,
            string text,
            Vector3 color,
            Matrix viewMatrix, 
            Matrix projectionMatrix,
            GraphicsDevice graphicsDevice,
            SpriteBatch spriteBatch
            )
        {       
            float userScale = 1;
            int lineHeight = (int)(vesselFont.MeasureString("X").Y*0.8f);
            lineHeight = (int)(lineHeight*userScale);

            float width = vesselFont.MeasureString(text).X;
            // Shifts X left by the text width so the text ends at the given X, making it
            // right-aligned.
            X -= width;

            // Rows stack upward the same way as in DrawVesselInfo.
            Y -= lineHeight * (lineIndex + 1);

            float alpha = 0.5f;
            spriteBatch.DrawString (vesselFont, text, new Vector2(X, Y), 
                new Color(color.X, color.Y, color.Z, alpha), 
                0, Vector2.Zero, new Vector2 (userScale, userScale), SpriteEffects.None, 0);
        }

        public void DrawRaceName (string text, GraphicsDevice graphicsDevice, SpriteBatch spriteBatch)
        {
            // Empty text draws nothing, while a null text would throw a NullReferenceException on
            // Length.
            if (text.Length == 0) {
                return;
            }

            const int margin = 10;
            // Right-aligns the name 10 pixels from the back buffer's right edge and draws it at Y
            // 6, which is 4 pixels above the margin.
            int textX = (int)mainFont.MeasureString (text).X + margin;
            textX = graphicsDevice.PresentationParameters.BackBufferWidth - textX;

            Color textColor = Color.White;

            spriteBatch.DrawString (mainFont, text, 
                new Vector2 (textX, margin - 4), textColor);
        }
    }
}
