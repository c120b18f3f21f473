using System;
using System.Collections.Generic;
using System.Linq;

namespace JalroTo.Client.Logic
{
    class Action
    {
        public double startTime;
        public VesselControlState contols = new VesselControlState(0, false, false, false);
    }


    /// <summary>
    /// The Actor plays a script
    /// </summary>
    class Actor
    {
        public ushort VesselId;
        public List<Action> Actions = new List<Action>();

        public Actor(ushort VesselId)
        {
            this.VesselId = VesselId;
        }

        /// <summary>
        /// Each call appends two actions, a start and a stop, and the second carries the first
        /// one's other controls. Actions must be added in ascending start time because Play only
        /// ever looks at the next one.
        /// </summary>
        public void AddRudderAction(double startTime, double duration, double angle)
        {
            Action actionStartRudder = new Action();
            if (Actions.Count > 0)
            {
                actionStartRudder.contols = Actions.Last().contols;
            }
            actionStartRudder.startTime = startTime;
            // The angle is given in degrees and stored in radians, so 30 becomes about 0.52.
            actionStartRudder.contols.RudderAngle = Microsoft.Xna.Framework.MathHelper.ToRadians((float)angle);

            Actions.Add(actionStartRudder);

            Action actionStopRudder = new Action();
            if (Actions.Count > 0)
            {
                actionStopRudder.contols = Actions.Last().contols;
            }
            // The stop action resets the rudder to 0 at startTime + duration. Other controls are
            // kept as they were.
            actionStopRudder.startTime = startTime + duration;
            actionStopRudder.contols.RudderAngle = 0f;

            Actions.Add(actionStopRudder);
        }

        /// <summary>
        /// The second action switches FreeSails back off after the duration, whatever value the
        /// first one set.
        /// </summary>
        public void AddFreeSailsAction(double startTime, double duration, bool freeSails)
        {
            Action actionStartSails = new Action();
            if (Actions.Count > 0)
            {
                actionStartSails.contols = Actions.Last().contols;
            }
            actionStartSails.startTime = startTime;
            actionStartSails.contols.FreeSails = freeSails;

            Actions.Add(actionStartSails);

            Action actionFadeSails = new Action();
            if (Actions.Count > 0)
            {
                actionFadeSails.contols = Actions.Last().contols;
            }
            actionFadeSails.startTime = startTime + duration;
            actionFadeSails.contols.FreeSails = false;

            Actions.Add(actionFadeSails);
        }

        /// <summary>
        /// This appends a single action with no matching reset, so the spinnaker setting stays
        /// until a later action changes it.
        /// </summary>
        public void AddSpinnakerAction(double startTime, bool setSpinnaker)
        {
            Action actionStartSpin = new Action();
            if (Actions.Count > 0)
            {
                actionStartSpin.contols = Actions.Last().contols;
            }
            actionStartSpin.startTime = startTime;
            actionStartSpin.contols.SetSpinnaker = setSpinnaker;

            Actions.Add(actionStartSpin);
        }
        protected int nextAction = 0;
        /// <summary>
        /// Each call applies at most one due action. Several actions due at the same time take that
        /// many calls, one per frame.
        /// </summary>
        public void Play(World world)
        {
            if (nextAction >= Actions.Count) return;
            // An action is due once world time reaches its start time, and later actions wait
            // behind it.
            if (Actions[nextAction].startTime > world.WorldTime) return;
            Vessel vessel = world.GetVessel(VesselId);
            vessel.SetControls(Actions[nextAction].contols);
            nextAction++;
        }
    }


}
