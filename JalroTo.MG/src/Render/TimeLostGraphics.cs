/*
 * Plots connection diagnostics on the HUD through three Plot instances: the transport delay per
 * frame, the number of game events that arrived since the previous frame, and the rudder mismatch
 * values fed in through AddRudderMismatch. LoadContent creates the plots and must come before
 * Activate, AddRudderMismatch or Draw. Activate resets the stored counters and activates each
 * plot. Each Draw call adds one sample to the first two plots and then draws all three.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using JalroTo.Client.Transport;
using JalroTo.MG.Helpers;
using JalroTo.MG.Hud;
using JalroTo.Transport;

namespace JalroTo.MG.Render
{
    public class TimeLostGraphics
    {
        Plot plot;
        Plot plotEvents;
        Plot plotRudderMismatch;

        /// <summary>
        /// Values from the previous Draw, kept to detect new world state records and to turn the
        /// running event count into a per-frame difference.
        /// </summary>
        int lastWorldStateRecs;
        int lastEventCount;

        public void LoadContent (ContentManager content, GraphicsDevice graphicsDevice)
        {
            plot = new Plot (1024, -0.3, 0.3);
            plotEvents = new Plot (1024, 10, -10);
            plotRudderMismatch = new Plot (1024, -0.2, 1);
            plot.LoadContent (content, graphicsDevice);
            plotEvents.LoadContent (content, graphicsDevice);
            plotRudderMismatch.LoadContent (content, graphicsDevice);
        }

        public void Activate()
        {
            lastWorldStateRecs = 0;
            lastEventCount = 0;
            plot.Activate();
            plotEvents.Activate();
            plotRudderMismatch.Activate();
        }

        public void AddRudderMismatch (float srcRudder, float dstRudder)
        {
            // Plots the absolute difference, so only the size of the mismatch shows and never its
            // sign.
            plotRudderMismatch.AddValue (Math.Abs(srcRudder-dstRudder), Color.LightGreen);            
        }

        public void Draw (IGameServerConnection connect, HudRenderInfo RenderInfo, GraphicsDevice graphicsDevice)
        {
            // With no connection, nothing is sampled or drawn.
            if (connect == null) {
                return;
            }
            var transportDelay = connect.State.TransportDelay;
            Color c = Color.White;
            // The delay sample is drawn red on frames where the world state record count changed
            // since the last Draw, and white otherwise.
            if (connect.State.WorldStateRecs != lastWorldStateRecs) {
                c = Color.Red;
            }
            lastWorldStateRecs = connect.State.WorldStateRecs;
            plot.AddValue (transportDelay, c);         

            // A missing world state counts as 0 events. If the count falls, for example from 12 to
            // 0, the plotted difference is negative (-12).
            int evCount = connect.State.WorldState != null ? connect.State.WorldState.GameEventsCount : 0;
            plotEvents.AddValue (evCount - lastEventCount, Color.LightGreen);      
            lastEventCount = evCount;

            plot.Draw (RenderInfo, graphicsDevice);
            plotEvents.Draw (RenderInfo, graphicsDevice);
            plotRudderMismatch.Draw (RenderInfo, graphicsDevice);
        }
    }
}
