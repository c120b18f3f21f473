/*
 * Builds and replays a timed script of control changes for one vessel. Each Add method appends
 * entries whose controls are first taken from the last entry in the list and then have one setting
 * changed. Play is meant to be called repeatedly with the world. Each call applies at most the
 * next entry, once world time has reached its start time, and nextAction keeps the place between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalroTo.Client.Logic
{
    /// <summary>
    /// One script entry: the control state to hand to the vessel once world time reaches startTime.
    /// </summary>
    class Action
    {
        public double startTime;
        public VesselControlState controls = new VesselControlState(0, false, false, false);
    }


    /// <summary>
    /// The Actor plays a script
    /// </summary>
    class Actor
    {
        public ushort VesselId;
        public List<Action> Actions = new List<Action>();

        public Actor(ushort vesselId)
        {
            this.VesselId = vesselId;
        }

        /// <summary>
        /// Adds a pair of entries. At startTime the rudder takes angle, given in degrees and stored
        /// in radians; at startTime + duration it returns to 0. Example: (10, 5, 30) gives rudder
        /// 0.5236 at 10 and 0 at 15.
        /// </summary>
        public void AddRudderAction(double startTime, double duration, double angle)
        {
            Action actionStartRudder = new Action();
            if (Actions.Count > 0)
            {
                actionStartRudder.controls = Actions.Last().controls;
            }
            actionStartRudder.startTime = startTime;
            actionStartRudder.controls.RudderAngle = Microsoft.Xna.Framework.MathHelper.ToRadians((float)angle);

            Actions.Add(actionStartRudder);

            Action actionStopRudder = new Action();
            if (Actions.Count > 0)
            {
                actionStopRudder.controls = Actions.Last().controls;
            }
            actionStopRudder.startTime = startTime + duration;
            actionStopRudder.controls.RudderAngle = 0f;

            Actions.Add(actionStopRudder);
        }

        /// <summary>
        /// Same pairing for sails: FreeSails takes freeSails at startTime and false at startTime +
        /// duration.
        /// </summary>
        public void AddFreeSailsAction(double startTime, double duration, bool freeSails)
        {
            Action actionStartSails = new Action();
            if (Actions.Count > 0)
            {
                actionStartSails.controls = Actions.Last().controls;
            }
            actionStartSails.startTime = startTime;
            actionStartSails.controls.FreeSails = freeSails;

            Actions.Add(actionStartSails);

            Action actionFadeSails = new Action();
            if (Actions.Count > 0)
            {
                actionFadeSails.controls = Actions.Last().controls;
            }
            actionFadeSails.startTime = startTime + duration;
            actionFadeSails.controls.FreeSails = false;

            Actions.Add(actionFadeSails);
        }

        /// <summary>
        /// Adds one entry only, so the spinnaker setting stays until a later entry changes it.
        /// </summary>
        public void AddSpinnakerAction(double startTime, bool setSpinnaker)
        {
            Action actionStartSpin = new Action();
            if (Actions.Count > 0)
            {
                actionStartSpin.controls = Actions.Last().controls;
            }
            actionStartSpin.startTime = startTime;
            actionStartSpin.controls.SetSpinnaker = setSpinnaker;

            Actions.Add(actionStartSpin);
        }
        /// <summary>
        /// Only ever increases, so an applied entry is never applied again.
        /// </summary>
        protected int nextAction = 0;
        public void Play(World world)
        {
            if (nextAction >= Actions.Count) return;
            // Entries are taken in list order, not sorted by startTime. An entry added earlier but
            // starting later holds back every entry after it.
            if (Actions[nextAction].startTime > world.WorldTime) return;
            Vessel vessel = world.GetVessel(VesselId);
            vessel.SetControls(Actions[nextAction].controls);
            nextAction++;
        }
    }


}
