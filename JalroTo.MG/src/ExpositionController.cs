/*
 * Runs an automatic viewing cycle that moves from the sailor lobby to the race list to a live race
 * and back, and supplies a camera that frames the leading boats. Update advances a timed state
 * machine from frame time and the server connection, calling the screen manager to switch views.
 * When Update enters a race it clears the cached vessel ranking, so the next GetCamera call
 * rebuilds it at once. GetCamera and IsViewSplashScreen share wall-clock timestamps for a periodic
 * splash window. REPLAY_RACE turns off the splash window, the live blink and the reset on
 * disconnection.
 */
using JalroTo.Client.Logic;
using JalroTo.Client.Transport;
using JalroTo.Transport;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JalroTo.Logging;
using JalroTo.Polars;

namespace JalroTo.MG
{
    public class ExpositionController
    {
        /// <summary>
        /// Seconds spent in each phase before Update moves on, measured against the summed dt
        /// values rather than wall-clock time.
        /// </summary>
        const double viewSailorsTime = 5.0;
        const double viewRacesTime = 3.5;
        const double viewRaceTime = 120.0;

        /// <summary>
        /// Wall-clock periods: the camera ranking is rebuilt every 5 s, a splash window opens after
        /// more than 15 s and lasts 2 s.
        /// </summary>
        const double zoomChangeTimeout = 5.0;
        const double adViewTimeout = 15.0;
        const double adViewDuration = 2.0;

        public enum State
        {
            VIEW_LIST_SAILORS,
            VIEW_LIST_RACES,
            VIEW_RACE,
            REPLAY_RACE
        };

        /// <summary>
        /// Both stamps start at construction, so IsViewSplashScreen returns true for the first 2 s
        /// after the controller is created.
        /// </summary>
        DateTime lastTimeChangingZoom = DateTime.UtcNow;
        DateTime lastTimeViewAD = DateTime.UtcNow;

        State state;
        double time;
        /// <summary>
        /// Vessels in ranking order, cached by GetCamera; null forces a rebuild on the next call.
        /// </summary>
        List<ClientVesselState> distVessels;
        /// <summary>
        /// Counts ranking rebuilds so that controls are hidden on every fifth one.
        /// </summary>
        int hideControlsCounter;

        public ExpositionController(State state = State.VIEW_LIST_SAILORS)
        {
            this.state = state;
            this.time = 0.0;
        }

        /// <summary>
        /// Advances the cycle by dt seconds and does nothing while there is no connection. Losing
        /// the network resets to the sailor list with the timer cleared, except in replay, which
        /// has no case below and only accumulates time.
        /// </summary>
        public void Update(double dt, JalroToScreenManager screens)
        {
            IGameServerConnection connection = screens.GameServerConnection;
            if (connection == null) return;

            if (connection.State.NetworkStatus != NetworkStatus.Connected && state != State.REPLAY_RACE)
            {
                state = State.VIEW_LIST_SAILORS;
                time = 0.0;
                return;
            }

            time += dt;
            switch (state)
            {
                case State.VIEW_LIST_SAILORS:
                    {
                        if (time > viewSailorsTime)
                        {
                            // The race-list phase shows lobby view 1, and every return to the
                            // sailor phase uses view 0.
                            screens.ViewLobby(1);
                            state = State.VIEW_LIST_RACES;
                            time = 0.0;
                        }
                        break;
                    }
                case State.VIEW_LIST_RACES:
                    {
                        if (time > viewRacesTime)
                        {

                            // Race id 0 is skipped and also means that nothing was chosen. A
                            // waiting race with at least two players wins at once; otherwise the
                            // running race with the most players is kept, and the earlier one wins
                            // a tie. Example: [running with 3, running with 5, waiting with 2]
                            // picks the waiting race; without it the race with 5 is picked.
                            int selectedRace = 0;

                            int numActive = 0;

                            foreach (TransportRaceInfo info in connection.State.Races)
                            {
                                if (info.RaceId != 0)
                                {
                                    if (info.RaceState == "waiting" && info.Players.Length >= 2)
                                    {
                                        selectedRace = info.RaceId;
                                        break;
                                    }
                                    if (info.RaceState == "race")
                                    {
                                        if (info.Players.Length > numActive)
                                        {
                                            numActive = info.Players.Length;
                                            selectedRace = info.RaceId;
                                        }
                                    }
                                }
                            }

                            if (selectedRace != 0)
                            {
                                // Clearing the cache makes the next GetCamera rank the new race's
                                // vessels at once instead of up to 5 s later.
                                distVessels = null;
                                screens.ViewRace(selectedRace);
                                state = State.VIEW_RACE;
                            }
                            else
                            {
                                state = State.VIEW_LIST_SAILORS;
                                screens.ViewLobby(0);
                            }
                            time = 0.0;
                        }
                        break;
                    }
                case State.VIEW_RACE:
                    {
                        // Goes back to the sailor list as soon as the connection stops listening,
                        // otherwise after 120 s of viewing.
                        if (connection.State.ListeningStatus == ListeningStatus.NotListening)
                        {
                            state = State.VIEW_LIST_SAILORS;
                            screens.ViewLobby(0);
                            time = 0.0;
                            break;
                        }

                        if (time > viewRaceTime)
                        {
                            state = State.VIEW_LIST_SAILORS;
                            screens.ViewLobby(0);
                            time = 0.0;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Gives a blinking live flag that is false for the first tenth of each second, e.g. 12.05
        /// gives false and 12.5 gives true. Floor keeps the fraction in [0, 1) for negative input
        /// too.
        /// </summary>
        public bool IsViewLIVE(double totalSeconds)
        {
            if (state == State.REPLAY_RACE)
            {
                return false;
            }

            bool viewLIVE = true;
            double fraction = totalSeconds;
            fraction -= Math.Floor(fraction);
            if(fraction < 0.1)
                viewLIVE = false;
            return viewLIVE;
        }

        /// <summary>
        /// Fills the ref arguments and returns true; with no vessels it returns false and leaves
        /// them unchanged. center is recomputed on every call from the current positions of the
        /// cached top three vessels. The ranking, viewVessel, zoom and hideControls change only
        /// when the cache is rebuilt, which happens when it is null or more than 5 s after the last
        /// rebuild.
        /// </summary>
        public bool GetCamera(ClientWorldState worldState, ref Vector3 center, ref float zoom, ref bool hideControls, ref int viewVessel)
        {
            if (worldState.VesselCount == 0) return false;

            // Renews the splash stamp once more than 15 s have passed. The stamp advances only
            // while this method runs with vessels present.
            TimeSpan sinceLastAd = DateTime.UtcNow - lastTimeViewAD;
            if (sinceLastAd.TotalSeconds > adViewTimeout) 
            {
                lastTimeViewAD = DateTime.UtcNow;
            }

            bool updateVessels = false;
            
            if (distVessels == null || (DateTime.UtcNow - lastTimeChangingZoom).TotalSeconds > zoomChangeTimeout)
            {
                lastTimeChangingZoom = DateTime.UtcNow;
                updateVessels = true;
                
                distVessels = new List<ClientVesselState>();
                foreach (ClientVesselState vesselState in worldState)
                {
                    distVessels.Add(vesselState);
                }

                // Puts the leaders first. In a started race vessels are ordered by
                // DistanceToFinish.Compare, and vessels not in the race get 10000 added to their
                // distance. Otherwise vessels are ordered by points, highest first, and vessels
                // not in the race lose 10000 points.
                distVessels.Sort((state1, state2) =>
                                     {
                                         if (worldState.World.RaceState == RaceState.Started)
                                         {
                                             DistanceToFinish dist1 = worldState.World.GetVesselDistanceToFinish(state1.Vessel);
                                             DistanceToFinish dist2 = worldState.World.GetVesselDistanceToFinish(state2.Vessel);

                                             if (!state1.Vessel.IsInRace)
                                             {
                                                 dist1.Distance += 10000;
                                             }
                                             if (!state2.Vessel.IsInRace)
                                             {
                                                 dist2.Distance += 10000;
                                             }
                                             return DistanceToFinish.Compare(dist1, dist2);
                                         }
                                         else
                                         {
                                             float points1 = state1.Points;
                                             float points2 = state2.Points;
                                             if (!state1.Vessel.IsInRace)
                                             {
                                                 points1 -= 10000;
                                             }
                                             if (!state2.Vessel.IsInRace)
                                             {
                                                 points2 -= 10000;
                                             }
                                             // The negated sign gives descending order: points 8
                                             // against 5 yields -1, so the 8-point vessel sorts
                                             // first.
                                             return -Math.Sign(points1 - points2);
                                         }
                                     });

                if (state != State.REPLAY_RACE)
                {
                    // Counter values 0, 5, 10 and so on give true, so controls are hidden on the
                    // first rebuild and on every fifth one after it. In replay hideControls keeps
                    // the value passed in.
                    hideControls = hideControlsCounter%5 == 0;
                    hideControlsCounter++;
                }
            }

            // Starts as an inverted box with Min at +1e32 and Max at -1e32, so the first position
            // replaces both bounds. Only X and Y grow; Z stays 0.
            Microsoft.Xna.Framework.BoundingBox bounds = new Microsoft.Xna.Framework.BoundingBox(new Vector3(1.0E+32F, 1.0E+32F, 0), -new Vector3(1.0E+32F, 1.0E+32F, 0));
            int count = 0;
            foreach (ClientVesselState vesselState in distVessels)
            {
                Vector3 v = vesselState.Vessel.GetPosition();
                // Only the first three ranked vessels are framed.
                if (count >= 3)
                {
                    break;
                }
                bounds.Max.X = Math.Max(v.X, bounds.Max.X);
                bounds.Max.Y = Math.Max(v.Y, bounds.Max.Y);
                bounds.Min.X = Math.Min(v.X, bounds.Min.X);
                bounds.Min.Y = Math.Min(v.Y, bounds.Min.Y);
                count++;
            }

            // Before the start, the midpoint of the first mark's two positions is added to the box
            // so that it stays in view.
            if (worldState.World.RaceState == RaceState.Prestarted)
            {
                Mark firstMark = worldState.World.GetMark(0);
                Vector3 markCenter = (firstMark.Position + firstMark.PositionSecondary)*0.5f;
                bounds.Max.X = Math.Max(markCenter.X, bounds.Max.X);
                bounds.Max.Y = Math.Max(markCenter.Y, bounds.Max.Y);
                bounds.Min.X = Math.Min(markCenter.X, bounds.Min.X);
                bounds.Min.Y = Math.Min(markCenter.Y, bounds.Min.Y);
            }

            center = (bounds.Min + bounds.Max)*0.5f ;
            if (updateVessels)
            {
                // Picks the vessel among the same top three that is closest to the frame center;
                // <= lets a later vessel win a tie. viewVessel stays -1 only if the list is empty.
                float minDist = 1.0E+32F;
                viewVessel = -1;
                count = 0;
                foreach (ClientVesselState vesselState in distVessels)
                {
                    if (count >= 3)
                    {
                        break;
                    }
                    count++;
                    var dist = (vesselState.Vessel.GetPosition() - center).Length();
                    if (dist <= minDist)
                    {
                        minDist = dist;
                        viewVessel = vesselState.Vessel.Id;
                    }
                }
            }
            
            if (updateVessels)
            {

                // The box diagonal, with Y weighted by 1.5, is doubled, raised to at least 100 and
                // then rounded up to a power of 1.5, so zoom changes in steps. Example: a length
                // of 60 gives 120; log base 1.5 is about 11.8, the ceiling is 12 and zoom is
                // 1.5^12 ≈ 129.7. A single vessel gives 100, which also becomes 129.7.
                Vector3 ext = bounds.Min - bounds.Max;
                ext.Y = ext.Y*1.5f;
                float viewSize = ext.Length();

                viewSize = viewSize * 2f;
                viewSize = Math.Max(viewSize, 100);
                double powerCoeff = Math.Log(viewSize)/Math.Log(1.5);
                powerCoeff = Math.Ceiling(powerCoeff);
                viewSize = (float) Math.Exp(powerCoeff*Math.Log(1.5));
                zoom = viewSize;
            }
            return true;
        }

        /// <summary>
        /// Returns true once the race has ended, or while it is started with at most one vessel.
        /// </summary>
        public bool IsNeedGameExit(ClientWorldState worldState)
        {
            if (worldState.World.RaceState == RaceState.Ended)
                return true;
            if (worldState.World.RaceState == RaceState.Started && worldState.VesselCount <= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for 2 s after the stamp that GetCamera renews every 15 s.
        /// </summary>
        public bool IsViewSplashScreen()
        {
            if (state == State.REPLAY_RACE)
            {
                return false;
            }
            
            DateTime curTime = DateTime.UtcNow;
            if (curTime < lastTimeViewAD + TimeSpan.FromSeconds(adViewDuration))
            {
                return true;
            }
            return false;
        }
    }
}
