/*
 * Simulates one sailing boat and the race geometry around it. Update is the per-step core: it
 * reads wind from the WindGrid, scales it by the world's wind shadow and safe-leeward factors,
 * turns it into a driving force through the polars, subtracts drag, and integrates speed, turn
 * rate, heel, heading and position into the Position matrix. The rudder, sails, spinnaker and horn
 * are set by SetControls on the local side or by Sync from received state, and the rudder drifts
 * back to centre every step. UpdateTrack and UpdateWindShadow run separately to keep the wake and
 * a trail of wind-shadow points behind the boat. The remaining members derive race-rule values
 * from this state and the world's marks: recent course change, proper course interval, mark
 * rounding tests and a safe-leeward circle.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Microsoft.Xna.Framework;

namespace JalroTo
{   
    /// <summary>
    /// Copies made with the copy constructor share settings, polars and the events handler with
    /// their source, but get their own lists, waves and race state through CopyTo.
    /// </summary>
    public class Vessel
    {
        /// <summary>
        /// Readonly, so the copy constructor takes it from the source boat. It is passed with every
        /// event sent to the handler.
        /// </summary>
        public readonly UInt16 Id;

        /// <summary>
        /// The first row (M11, M12) is the unit heading in the XY plane and the second row (M21,
        /// M22) is its left perpendicular (-y, x). Translation is the boat's location. Update
        /// rewrites only these entries.
        /// </summary>
        public Matrix Position = Matrix.Identity;
        /// <summary>
        /// Position as it was before the last Update. It is set even when the boat is not racing.
        /// </summary>
        public Matrix PositionPrevious = Matrix.Identity;
        /// <summary>
        /// Signed speed along the heading. A negative value means the boat is moving astern, which
        /// doubles hull drag and clears Tack.
        /// </summary>
        public double Velocity = 0;
        public double AngularVelocity = 0;
        /// <summary>
        /// 0 means lowered and 1 means fully set. It moves at 1/SpinnakerHoistTime per second
        /// toward the state setSpinnaker requests.
        /// </summary>
        double spinnakerPosition = 0;
        /// <summary>
        /// Written by Update (always 0 or 1 there) or taken from Sync. Crossing 0.5 in either
        /// direction raises the free-sails event.
        /// </summary>
        double freeSailsPosition = 0;
        public float PositionDeltaTime = 0;
        /// <summary>
        /// Update normalises this to the unit direction the wind blows toward. WindForceAtPoint
        /// keeps its length after shadow scaling.
        /// </summary>
        public Vector2 WindAtPoint = Vector2.UnitY;
        public double WindForceAtPoint = 0;
        /// <summary>
        /// Signed angle in radians, range -π..π, between the heading and the direction the wind
        /// comes from. Its size is 0 for head to wind and π for dead downwind. It stays 0 when the
        /// wind speed is 0.1 or less.
        /// </summary>
        public double AngleToWind = 0;
        // 0 - no tack, -1 - port tack, 1 - starboard tack;
        public int Tack = 0;
        /// <summary>
        /// Starts far in the past so that no tack change looks recent. It becomes WorldTime
        /// whenever Tack changes to a new non-zero side.
        /// </summary>
        public double LastTimeTackChanging = -10000;
        public double LastTimePenaltyCompletion = -10000;
        /// <summary>
        /// HeelingAngle eases toward a target in CalcHeeling. HeelingAngularVelocity is only copied
        /// and reset in this class.
        /// </summary>
        public double HeelingAngle = 0;
        public double HeelingAngularVelocity = 0;
        /// <summary>
        /// Oldest course in the track minus the current course, in radians wrapped to -π..π.
        /// UpdateCourseTrack writes it.
        /// </summary>
        public double CourseChanging = 0;
        public List<Vector3> CollisionPoints = new List<Vector3>();
        /// <summary>
        /// Deep-cloned by CopyTo. Its IsInRace flag gates Update and UpdateCourseTrack.
        /// </summary>
        public VesselRaceState RaceState = new VesselRaceState();
        /// <summary>
        /// X is the lower heading and Y the upper heading, both in radians, using the compass-style
        /// convention of GetCourse (0 along +Y).
        /// </summary>
        public Vector2 ProperCourseInterval;

        //debug
        public double DebugWindForceTangent = 0;
        /// <summary>
        /// Diagnostic values written during Update. CopyTo copies them, but the physics never reads
        /// them back.
        /// </summary>
        public double DebugAttackAngle = 0;
        public double DebugWindSpeed = 0;
        public double DebugPolarSpeed = 0;
        public double DebugWave = 0;
        public double DebugNormalForce = 0;
        public double DebugWindShadow = 0;

        
        /// <summary>
        /// SetControls clamps it to -1..1. Every Update moves it back toward 0 by
        /// RudderReturnVelocity per second, so a held rudder has to keep being sent.
        /// </summary>
        double rudderAngle = 0;
        /// <summary>
        /// Requested control states. freeSailsPosition and spinnakerPosition hold the actual
        /// positions that follow them.
        /// </summary>
        bool freeSails = false;
        bool setSpinnaker = true;
        bool hornControl = false;

        /// <summary>
        /// True between the start-winch and stop-winch events, so each hoist or lowering reports
        /// exactly one start and one stop.
        /// </summary>
        bool isSpinnakerInMove;

        /// <summary>
        /// One heading sample (GetDirectionAngle) with its world time. Samples older than
        /// RaceRule16timeout are dropped.
        /// </summary>
        protected struct CourseTrackItem
        {
            public float Course;
            public float WorldTime;
        };
        protected List<CourseTrackItem> CourseTrack = new List<CourseTrackItem>();

        /// <summary>
        /// One point of the wind-shadow trail. X and Y drift with the wind scaled by Factor. DX and
        /// DY form a vector across the wind whose length is the shadow width. Time is the point's
        /// age in seconds. BlowUpBorder is a signed side strength.
        /// </summary>
        public struct WindShadowItem
        {
            public float X, Y;
            public float DX, DY;
            public float Time;
            public float Factor;       
            public float BlowUpBorder;
        };        
        /// <summary>
        /// Ordered oldest first. The last entry is the live head at the boat and is overwritten on
        /// every UpdateWindShadow call. The list length is bounded by WindShadowCacheSize.
        /// </summary>
        protected List<WindShadowItem> windShadow = new List<WindShadowItem>();

        // 'track' behind the the boat
        protected BoatWave[] boatWaves;

        /// <summary>
        /// May be null. Every On* helper checks it before forwarding.
        /// </summary>
        private readonly IVesselEventsHandler eventsHandler;
        private readonly Settings settings;
        private readonly IPolars polars;

        /// <summary>
        /// The readonly and shared references are set first, and CopyTo then copies the mutable
        /// state.
        /// </summary>
        public Vessel(Vessel src)
        {
            Id = src.Id;
            settings = src.settings;
            polars = src.polars;
            eventsHandler = src.eventsHandler;
            src.CopyTo(this);
        }

        /// <summary>
        /// Creates a single BoatWave placed at half of the model's stern offset.
        /// </summary>
        public Vessel(UInt16 id, Settings settings, IPolars polars, IVesselEventsHandler eventsHandler = null)
        {
            Id = id;
            this.settings = settings;
            this.polars = polars;
            this.eventsHandler = eventsHandler;

            VesselModelDeclaration model = World.VesselModelDeclaration;

            boatWaves = new BoatWave[1];
            boatWaves[0] = new BoatWave(0, 0, model.HullStern / 2, 0);            
        }

        /// <summary>
        /// Copies value fields directly. It copies the two lists item by item (their struct items
        /// are independent) and clones the waves and race state, so updating the clone leaves this
        /// boat unchanged. PositionPrevious, PositionDeltaTime, ProperCourseInterval and
        /// CollisionPoints are not copied.
        /// </summary>
        public void CopyTo(Vessel clone)
        {
            clone.Position = Position;
            clone.Velocity = Velocity;
            clone.AngularVelocity = AngularVelocity;
            clone.spinnakerPosition = spinnakerPosition;
            clone.freeSailsPosition = freeSailsPosition;
            clone.WindAtPoint = WindAtPoint;
            clone.WindForceAtPoint = WindForceAtPoint;
            clone.AngleToWind = AngleToWind;
            clone.Tack = Tack;
            clone.CourseChanging = CourseChanging;
            clone.LastTimeTackChanging = LastTimeTackChanging;
            clone.LastTimePenaltyCompletion = LastTimePenaltyCompletion;
            clone.HeelingAngle = HeelingAngle;
            clone.HeelingAngularVelocity = HeelingAngularVelocity;
            clone.DebugWindForceTangent = DebugWindForceTangent;
            clone.DebugAttackAngle = DebugAttackAngle;
            clone.DebugWindSpeed = DebugWindSpeed;
            clone.DebugPolarSpeed = DebugPolarSpeed;
            clone.DebugWave = DebugWave;
            clone.DebugNormalForce = DebugNormalForce;
            clone.DebugWindShadow = DebugWindShadow;
            clone.rudderAngle = rudderAngle;
            clone.freeSails = freeSails;
            clone.setSpinnaker = setSpinnaker;
            clone.hornControl = hornControl;
            clone.isSpinnakerInMove = isSpinnakerInMove;
            clone.RaceState = this.RaceState.Clone() as VesselRaceState;
            
            clone.CourseTrack = new List<CourseTrackItem>();
            foreach (CourseTrackItem item in CourseTrack)
            {
                clone.CourseTrack.Add(item);
            }
            clone.windShadow = new List<WindShadowItem>();
            foreach (WindShadowItem item in windShadow)
            {
                clone.windShadow.Add(item);
            }
            
            clone.boatWaves = new BoatWave[boatWaves.Length];
            for (int i = 0; i < boatWaves.Length; i++)
            {
                clone.boatWaves[i] = boatWaves[i].Clone() as BoatWave;
            }
        }

        /// <summary>
        /// Restores the physical state and clears the wind shadow. It leaves freeSails,
        /// setSpinnaker, the horn, race state, course track and waves as they are. With
        /// setSpinnaker still true, the next Update starts hoisting the spinnaker again from 0.
        /// </summary>
        public void Reset()
        {
            Position = Matrix.Identity;
            Velocity = 0;
            AngularVelocity = 0;
            spinnakerPosition = 0;
            freeSailsPosition = 0;
            WindAtPoint = Vector2.UnitY;
            WindForceAtPoint = 0;
            AngleToWind = 0;
            Tack = 0;
            LastTimeTackChanging = -100000;
            LastTimePenaltyCompletion = -100000;
            HeelingAngle = 0;
            HeelingAngularVelocity = 0;
            rudderAngle = 0;
            windShadow.Clear();
        }

        /// <summary>
        /// The heading from GetDirection scaled by Velocity, the step Update moves the boat by
        /// per second.
        /// </summary>
        public Vector3 GetVelocityVector()
        {
            // Uses only the heading row, so z is always 0.
            Vector3 vel = new Vector3(Position.M11, Position.M12, 0);
            vel *= (float)Velocity;

            return vel;
        }

        /// <summary>
        /// Mathematical angle from +X, counter-clockwise. A heading of (0,1) gives π/2.
        /// </summary>
        public float GetDirectionAngle()
        {
            return (float)Math.Atan2(Position.M12, Position.M11);
        }

        public Vector3 GetDirection()
        {
            return new Vector3(Position.M11, Position.M12, Position.M13);
        }

        public Vector3 GetPosition()
        {
            return Position.Translation;
        }

        /// <summary>
        /// The atan2 arguments are swapped, so the angle is measured from +Y toward +X. A heading
        /// of (0,1) gives 0 and (1,0) gives π/2.
        /// </summary>
        public float GetCourse()
        {
            return (float)Math.Atan2(Position.M11, Position.M12);
        }

        /// <summary>
        /// The horn event fires on any horn change before the early return. The method returns true
        /// only when the rudder, free sails or spinnaker request changed, so a horn change alone
        /// returns false.
        /// </summary>
        public bool SetControls(VesselControlState controlState)
        {
            if (hornControl != controlState.Horn)
            {
                OnHornControlChanged(Id, controlState.Horn);
            }
            hornControl = controlState.Horn;

            float newRudderAngle = MathHelper.Clamp(controlState.RudderAngle, -1, 1);
            if (rudderAngle == newRudderAngle
                && freeSails == controlState.FreeSails
                && setSpinnaker == controlState.SetSpinnaker)
            {
                return false;
            }

            rudderAngle = newRudderAngle;
            freeSails = controlState.FreeSails;
            setSpinnaker = controlState.SetSpinnaker;

            return true;
        }

        public void Update(float deltatime, WindGrid windGrid, World world)
        {
            // Captured before the race gate, so a boat that is not racing ends the step with
            // PositionPrevious equal to Position.
            PositionPrevious = Position;

            PositionDeltaTime = deltatime;

            if (!IsInRace)
            {
                return;
            }

            // The angle sign and tack from before the step are kept to detect a gybe and a tack
            // change afterward.
            int prevAngleSign = Math.Sign(AngleToWind);
            int prevTack = Tack;

            // The spinnaker moves first, so this step's force uses the new position.
            UpdateSpinnakerPosition(deltatime);

            Vector2 dir = new Vector2(Position.M11, Position.M12);

            Vector3 pos = Position.Translation;

            Vector2 wind = windGrid.GetWindAtPoint(pos.X, pos.Y);

            // Without a world, both factors stay 1 and the full grid wind is used.
            double safeLeeward = 1;
            double windShadowFactor = 1;
            if (world != null)
            {
                windShadowFactor = world.GetWindShadow(pos.X, pos.Y, this);

                DebugWindShadow = 1 - windShadowFactor;

                safeLeeward = world.GetSafeLeeward(pos.X, pos.Y, this);

                // The smaller factor wins. For example, shadow 0.8 and safe leeward 0.6 scale the
                // wind by 0.6.
                double shadow = Math.Min(safeLeeward, windShadowFactor);

                wind *= (float)shadow;
            }
            else
            {
                DebugWindShadow = 0;
            }

            // This is the requested free-sails position. CalcWindForce may raise it to 1 when the
            // sails give no drive, and the result becomes freeSailsPosition.
            double newFreeSailsPosition = (freeSails ? 1 : 0);
            double upwindVmg;
            double windForce = CalcWindForce(wind, dir, SpinnakerPosition, ref newFreeSailsPosition, out upwindVmg);
            UpdateFreeSailsPosition(newFreeSailsPosition);

            double drag = CalcDrag(Velocity);

            double force = windForce - drag;

            // Linear acceleration is force over mass.
            double velocityAcceleration = (1f / settings.VesselMass) * force;

            // Computed from the speed before this step's change, so the rudder acts on the old
            // speed.
            double angularAccelaration = CalcAngularAcceleration(Velocity, AngularVelocity);

            int velocitySign = Math.Sign(Velocity);

            Velocity += velocityAcceleration * deltatime;

            // dirty check for fast change direction
            if (Math.Sign(Velocity) == -velocitySign)
            {
                // A sign flip within one step stops the boat instead of reversing it. For example,
                // v=0.1 plus an acceleration step of -0.3 gives -0.2, which is set to 0. Starting
                // from rest (sign 0), a negative force can still move the boat astern.
                Velocity = 0;
            }

            AngularVelocity += angularAccelaration * deltatime;

            // Uses the AngleToWind that CalcWindForce just set.
            CalcHeeling(windForce, deltatime, windGrid);

            // Rotates the heading about Z by AngularVelocity·dt. Normalising keeps it unit length,
            // and the second row is rebuilt as its perpendicular.
            Matrix turnMatrix = Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), (float)AngularVelocity * deltatime);
            dir = Vector2.Transform(dir, turnMatrix);

            dir.Normalize();

            Position.M11 = dir.X;
            Position.M12 = dir.Y;
            Position.M21 = -dir.Y;
            Position.M22 = dir.X;

            // update position
            Vector2 delta = dir * (float)Velocity * deltatime;
            // The move uses the new heading, so the turn is applied before the translation.
            Position.Translation += new Vector3(delta.X, delta.Y, 0);

            // update rudder angle
            int rudderSign = Math.Sign(rudderAngle);
            // The rudder decays toward 0 without crossing it. For example, -0.8 with a return
            // velocity of 0.5 and dt=0.1 becomes -0.75, and a value smaller than the step becomes
            // 0.
            double rudderAngleAbs = Math.Abs(rudderAngle);
            rudderAngleAbs -= settings.RudderReturnVelocity * deltatime;
            if (rudderAngleAbs < 0)
            {
                rudderAngleAbs = 0;
            }
            rudderAngle = rudderAngleAbs * rudderSign;

            // tacking

            int currentAngleSign = Math.Sign(AngleToWind);

            // The wind crossed the stern (gybe): a fixed kick (WindAtPoint is unit length) pushes
            // the turn on in the new direction.
            if (currentAngleSign != 0 
                && prevAngleSign == -currentAngleSign 
                && Math.Abs(AngleToWind) > Math.PI/2)
            {
                // turning from back
                float blowUp = 0.5f;
                // For example, a new angle sign of -1 adds -0.5 rad/s to the turn rate.
                float moment = blowUp * WindAtPoint.Length();

                AngularVelocity += currentAngleSign * moment;
            }

            // Heading within 90° of the wind on the side opposite to Tack ends the tack and resets
            // the Rule 18 priority. The next step may set Tack to the new side in the same call,
            // but the reset still happens.
            if (Tack != 0 
                && currentAngleSign != Tack
                && Math.Abs(AngleToWind) < Math.PI / 2)
            {
                Tack = 0;
                this.RaceState.ResetRule18priority();
            }

            //update tack
            if (windForce > 0)
            {
                // The tack follows the wind side only while the sails drive. Free sails or windage
                // give a negative force and leave Tack as it was.
                Tack = currentAngleSign;
            }
            if (Velocity < 0)
            {
                // Sternway always counts as no tack.
                Tack = 0;
            }

            // Without a world there is no race time and no mark: the tack time, course track
            // and proper course interval are left as they were.
            if (world == null)
            {
                return;
            }

            //penalty
            if (Tack != 0 && Tack != prevTack)
            {
                // The time is recorded only for a change to a new non-zero side. Going to 0 does
                // not update it.
                LastTimeTackChanging = world.WorldTime;
            }

            // The course track and the proper course both need world time and marks.
            UpdateCourseTrack((float)world.WorldTime);

            UpdateProperCourseInterval(world, upwindVmg);
        }

        public void UpdateProperCourseInterval(World world, double upwindVmg)
        {
            VesselModelDeclaration vesselModel = World.VesselModelDeclaration;
            Vector3 sternPosition = Vector3.Transform(vesselModel.HullStern, Position);
            // Compass-style heading of the direction the wind comes from. WindAtPoint (0,-1) gives
            // atan2(0,1) = 0.
            float windHeading = (float)Math.Atan2(-WindAtPoint.X, -WindAtPoint.Y);
            windHeading = MathHelper.WrapAngle(windHeading);

            // upwindVmg is treated as degrees. Adding the bias gives the upwind half-width; the
            // downwind half-width comes straight from settings.
            float upwindHalfInterval = MathHelper.ToRadians((float)upwindVmg + (float)settings.RaceUpwindProperCourseVMGbias);
            float downwindHalfInterval = MathHelper.ToRadians((float)settings.RaceDownwindProperCourse);

            // With no mark, the interval collapses to the wind heading.
            ProperCourseInterval = new Vector2(
                windHeading, windHeading);

            // A negative NextMark falls back to mark 0.
            Mark mark = world.GetMark(RaceState.NextMark < 0 ? 0 : RaceState.NextMark);
            if (mark == null)
            {
                return;
            }
            
            // A lower mark gets the downwind interval and other marks the upwind one. Each
            // settings flag decides whether mark geometry may widen it further.
            if (mark.IsLowerMark)
            {
                ProperCourseInterval = new Vector2(
                    windHeading - downwindHalfInterval, windHeading + downwindHalfInterval);

                if (!settings.RaceMarkAffectDownwindProperCourse)
                {
                    return;
                }
            }
            else
            {
                ProperCourseInterval = new Vector2(
                    windHeading - upwindHalfInterval, windHeading + upwindHalfInterval);

                if (!settings.RaceMarkAffectUpwindProperCourse)
                {
                    return;
                }
            }

            // Only single marks adjust the interval. Other mark types keep the wind-based
            // interval.
            if (mark.Type == Mark.enType.singleMark)
            {
                // ±1024 radians cannot be a real heading, so they mark a bound that no mark has
                // set.
                float inf = 1024;
                Vector2 markCourseInterval = new Vector2(
                    -inf, inf);

                float newTgtHeading = mark.GetProperCourse(sternPosition, vesselModel.HullLength, MathHelper.ToRadians((float)settings.RaceUpperMarkProperCourseBias));

                // The Z sign of wind direction × (mark − stern) tells which side of the wind line
                // the mark lies on. A negative sign makes the mark's heading a lower bound,
                // otherwise an upper bound.
                bool lowerBound = Vector3.Cross(new Vector3(WindAtPoint, 0), mark.Position - sternPosition).Z < 0;
                if (lowerBound)
                {
                    markCourseInterval.X = newTgtHeading;
                }
                else
                {
                    markCourseInterval.Y = newTgtHeading;
                }

                // update proper course interval for gate allignment
                Mark nextMark = world.GetMark(RaceState.NextMark + 1);
                // When the following mark is of the same kind, its heading narrows the mark bound:
                // the larger lower bound or the smaller upper bound wins.
                if (nextMark != null && nextMark.IsLowerMark == mark.IsLowerMark)
                {
                    newTgtHeading = nextMark.GetProperCourse(sternPosition, vesselModel.HullLength, MathHelper.ToRadians((float)settings.RaceUpperMarkProperCourseBias));

                    lowerBound = Vector3.Cross(new Vector3(WindAtPoint, 0), nextMark.Position - sternPosition).Z < 0;
                    if (lowerBound)
                    {
                        markCourseInterval.X = Math.Max(newTgtHeading, markCourseInterval.X);
                    }
                    else
                    {
                        markCourseInterval.Y = Math.Min(newTgtHeading, markCourseInterval.Y);
                    }
                }

                // The mark bounds can only widen the wind interval. For example, with a wind
                // interval of [-0.7, 0.7], a mark lower bound of -1.0 gives X=-1.0, while a lower
                // bound of 0.2 leaves X at -0.7.
                if (markCourseInterval.X != -inf)
                {
                    ProperCourseInterval.X = Math.Min(markCourseInterval.X, ProperCourseInterval.X);
                }
                if (markCourseInterval.Y != inf)
                {
                    ProperCourseInterval.Y = Math.Max(markCourseInterval.Y, ProperCourseInterval.Y);
                }
            }
        }

        private void UpdateSpinnakerPosition(float deltatime)
        {
            // For example, with a hoist time of 4 s and dt=0.5, the position changes by 0.125 per
            // step and a full move takes 4 s.
            if (setSpinnaker)
                spinnakerPosition += 1d / settings.SpinnakerHoistTime * deltatime;
            else
                spinnakerPosition -= 1d / settings.SpinnakerHoistTime * deltatime;

            // Clamping makes the position reach exactly 0 or 1, which the equality tests in
            // UpdateSpinnakerMoveState and SpinnakerState depend on.
            spinnakerPosition = MathHelper.Clamp((float)SpinnakerPosition, 0, 1);

            UpdateSpinnakerMoveState();
        }

        /// <summary>
        /// Fires the start event once when the requested end is not yet reached, and the stop event
        /// once when it is reached.
        /// </summary>
        private void UpdateSpinnakerMoveState()
        {
            if (!isSpinnakerInMove)
            {
                if (setSpinnaker && SpinnakerPosition != 1)
                {
                    isSpinnakerInMove = true;
                    OnStartWinchMove(true);
                }
                else if (!setSpinnaker && SpinnakerPosition != 0)
                {
                    isSpinnakerInMove = true;
                    OnStartWinchMove(false);
                }
            }
            else if ((setSpinnaker && SpinnakerPosition == 1) || (!setSpinnaker && SpinnakerPosition == 0))
            {
                isSpinnakerInMove = false;
                OnStopWinchMove();
            }
        }

        /// <summary>
        /// Quadratic drag with the sign of the velocity, so it always opposes motion. For example,
        /// v=2, hull factor 0.5, rudder factor 1 and |rudder| 0.5 give 0.5·4 + 1·0.5·4 = 4. Moving
        /// astern doubles only the hull part.
        /// </summary>
        private double CalcDrag(double velocity)
        {
            double velocitySqr = velocity * velocity;

            double drag = 0;

            double factor = settings.HullDragFactor;
            if (velocity < 0)
            {
                factor *= 2;
            }
            drag += factor * velocitySqr;
            drag += this.settings.RudderDragFactor * Math.Abs(rudderAngle) * velocitySqr;

            drag *= Math.Sign(velocity);

            return drag;
        }

        private double CalcWindForce(Vector2 wind, Vector2 vesselDir, double spinnakerPosition, ref double newFreeSailsPosition, out double upwindVmg)
        {
            // calc angle
            WindAtPoint = wind;
            // Only the direction is kept here. The magnitude goes to WindForceAtPoint.
            WindAtPoint.Normalize();
            WindForceAtPoint = wind.Length();
            double windSpeed = wind.Length();
            float attackAngle = 0;
            AngleToWind = 0;
            float cosAngle = 0;
            // At wind speeds of 0.1 or less, the angles stay 0 instead of dividing by a near-zero
            // length.
            if (windSpeed > 0.1)
            {
                // Cosine of the angle between the heading and the direction the wind comes from.
                // It is clamped so Acos never gets a value outside ±1.
                cosAngle = Vector2.Dot(vesselDir, -wind) / (vesselDir.Length() * wind.Length());
                float sinAngle = Utils.CrossProduct2d(vesselDir, -wind);
                cosAngle = MathHelper.Clamp(cosAngle, -1, 1);
                attackAngle = (float)Math.Acos(cosAngle);
                // The attack angle is 0..π. The sign of the 2D cross product gives the side.
                AngleToWind = attackAngle * Math.Sign(sinAngle);
            }

            // CALC POLAR
            double hullDragFactor = this.settings.HullDragFactor;
            // The polars take the angle in degrees and a wind speed scaled by
            // PolarWindSpeedFactor.
            double speed = windSpeed * this.settings.PolarWindSpeedFactor;
            double angle = MathHelper.ToDegrees(attackAngle);
            double spinnakerForce = this.polars.GetForceOfWind(hullDragFactor, angle, speed, enSails.Spinnaker) * this.settings.PolarWindForseFactor;
            double mainJibForce = this.polars.GetForceOfWind(hullDragFactor, angle, speed, enSails.MainJib) * this.settings.PolarWindForseFactor;

            // Returned through the out parameter for UpdateProperCourseInterval.
            upwindVmg = this.polars.GetVMG(speed, true, enSails.MainJib);

            double windForce = 0;

            // A full or lowered spinnaker uses one polar. In between, the two are blended and
            // quartered, so a sail change costs drive. For example, position 0.5, main 4 and
            // spinnaker 6 give (2+3)·0.25 = 1.25.
            if (spinnakerPosition == 1)
            {
                windForce = spinnakerForce;
            }
            else if(spinnakerPosition == 0)
            {
                windForce = mainJibForce;
            }
            else
            {
                windForce = mainJibForce * (1 - spinnakerPosition) + spinnakerForce * spinnakerPosition;
                windForce *= 0.25f;
            }

            DebugAttackAngle = attackAngle;
            DebugWindSpeed = windSpeed;
            DebugWindForceTangent = windForce;
            // The steady speed at which quadratic hull drag equals this force: sqrt(F/k).
            DebugPolarSpeed = Math.Sqrt(windForce/this.settings.HullDragFactor);

            // ugly fixed
            if (newFreeSailsPosition == 1)
            {
                // With sails free, the drive is replaced by hull windage. Heading into the wind
                // (cos 1) pushes astern and running (cos -1) pushes forward.
                windForce = -2.5 * this.settings.HullWindDragFactor * cosAngle * wind.Length();
            }

            // Zero drive from the polars is treated as free sails. This is reported back through
            // the ref parameter, and a weaker windage force is used.
            if (windForce == 0)
            {
                newFreeSailsPosition = 1;
                windForce = -this.settings.HullWindDragFactor * cosAngle * wind.Length();
            }

            return windForce;
        }

        /// <summary>
        /// Rudder torque scales with speed × rudder, minus rotational damping, divided by inertia.
        /// At zero speed the rudder does nothing, and moving astern reverses its effect.
        /// </summary>
        private double CalcAngularAcceleration(double velocity, double angularVelocity)
        {
            double acceleration = this.settings.RudderFactor * velocity * rudderAngle;

            acceleration += -this.settings.RotationDragFactor * angularVelocity;

            return (1 / this.settings.HullInertia) * acceleration;
        }

        private void CalcHeeling(double windForce, float deltatime, WindGrid windGrid)
        {
            Vector3 pos = Position.Translation;
            // Heel is largest near head to wind (about ±1), 0.707 on a beam reach and 0 dead
            // downwind. The sign is the wind side.
            double heeling = Math.Cos(AngleToWind / 2) * Math.Sign(AngleToWind);
            double wave = windGrid.GetWaveAtPoint(pos.X, pos.Y);

            // A negative force (free sails or windage) gives no wind heel.
            if (windForce < 0)
            {
                heeling = 0;
            }

            DebugWave = wave;
            DebugNormalForce = heeling;

            // Halving limits the wind target to ±0.5.
            double heelingTgt = heeling / 2;

            // wave influence
	        double waveAmplituteCoeff = 0.6;
            // Wave influence fades as heel grows: a target of 0 gets the full wave, 0.3 gets half,
            // and 0.6 or more would get none. Since |target| ≤ 0.5, at least 1/6 of the wave
            // remains.
            double waveCoeff = 1.0 - (Math.Abs(heelingTgt) / waveAmplituteCoeff); 
            waveCoeff = Math.Min(1.0, Math.Max(0.0, waveCoeff));
	        heelingTgt += wave * waveCoeff;

            // Moves a deltatime fraction of the gap each step. For example, dt=0.1 closes 10%.
            HeelingAngle = MathHelper.Lerp((float)HeelingAngle, (float)heelingTgt, deltatime);
        }

        /// <summary>
        /// Raises the event only when the value crosses 0.5. An unchanged value raises nothing.
        /// </summary>
        private void UpdateFreeSailsPosition(double newValue)
        {
            if (freeSailsPosition != newValue)
            {
                double prevValue = freeSailsPosition;

                freeSailsPosition = newValue;

                if (prevValue < 0.5 && newValue >= 0.5)
                {
                    OnFreeSailsStateChanged(Id, true);
                }
                if (prevValue >= 0.5 && (newValue < 0.5))
                {
                    OnFreeSailsStateChanged(Id, false);
                }
            }
        }

        /// <summary>
        /// Each wave is advanced with the current pose, speed and time. The tick flag is passed
        /// through unchanged.
        /// </summary>
        public void UpdateTrack(float worldTime, bool tick)
        {
            for (int i = 0; i < boatWaves.Length; i++)
            {
                boatWaves[i].Update(Position, (float)Velocity, worldTime, 14, tick);
            }
        }

        /// <summary>
        /// Drifts and ages the existing trail points first, then rebuilds the live head at the boat
        /// from the current wind angle and sails.
        /// </summary>
        public void UpdateWindShadow(float deltatime, WindGrid windGrid, bool tick)
        {
            for (int i = 0; i < windShadow.Count; i++)
            {
                WindShadowItem item = windShadow[i];
                Vector2 wind = windGrid.GetWindAtPoint(item.X, item.Y);
                // Each point drifts downwind at its own Factor, so points laid when running move
                // up to twice as fast.
                item.X += wind.X * deltatime * item.Factor;
                item.Y += wind.Y * deltatime * item.Factor;

                item.Time += deltatime;
                windShadow[i] = item;
            }
            {
                WindShadowItem item = new WindShadowItem();
                item.X = Position.Translation.X;
                item.Y = Position.Translation.Y;
                item.BlowUpBorder = 0;

                // The side border is computed only while the sails are drawing fully.
                if (freeSailsPosition == 0)
                {
                    const float blowUpConeWidth = (float)Math.PI * 10 / 180;
                    const float blowUpFlatWidth = (float)Math.PI * 10 / 180;
                    float blowUpRadsCenter = (float)Math.PI * 50 / 180;

                    // A bell curve around 50° off the wind, flat between 45° and 55°. For example,
                    // at 60° the distance is 10° minus 5° = 5°, and exp(-(5/10)²) ≈ 0.78.
                    double blowUp = Math.Abs(Math.Abs(AngleToWind) - blowUpRadsCenter);
                    blowUp = Math.Max(blowUp - blowUpFlatWidth / 2, 0); // flat zone inside
                    blowUp = Math.Exp(-(blowUp * blowUp) / (blowUpConeWidth * blowUpConeWidth));

                    item.BlowUpBorder = (float)blowUp * Math.Sign(AngleToWind);
                    item.BlowUpBorder *= (float)settings.WindShadowBlowUp;
                }

                {
                    // factor is |angle|/2π, range 0..0.5. Factor therefore runs from 1 to 2 and
                    // the width only reaches halfway between min and max. Dead downwind gives
                    // Factor 2 and the midpoint width.
                    float factor = (float)Math.Abs(AngleToWind)/(float)(Math.PI*2);
                    item.Factor = 1 + factor * 2;

                    float width = MathHelper.Lerp((float)settings.WindShadowMinWidht, (float)settings.WindShadowMaxWidht, factor);

                    // A full spinnaker doubles the width.
                    width *= (1 + (float)SpinnakerPosition);

                    // The width vector runs across the wind at the head point.
                    Vector2 normal = windGrid.GetWindAtPoint(item.X, item.Y);
                    normal.Normalize();
                    Vector2 tangent = new Vector2(-normal.Y, normal.X);
                    tangent *= width;
                    item.DX = tangent.X;
                    item.DY = tangent.Y;
                }

                item.Time = 0;

                // The live head is overwritten on every call. On a tick a copy is also appended,
                // which freezes the previous head where it was, and the oldest point is dropped
                // once the cache size is exceeded.
                if (windShadow.Count > 0)
                {
                    windShadow[windShadow.Count - 1] = item;
                }
                if (tick)
                {
                    windShadow.Add(item);

                    if (windShadow.Count > settings.WindShadowCacheSize)
                    {
                        windShadow.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// CourseChanging becomes how far the heading has turned within the last RaceRule16timeout
        /// seconds.
        /// </summary>
        public void UpdateCourseTrack(float worldTime)
        {
            if (!IsInRace)
            {
                return;
            }

            float course = GetDirectionAngle();

            CourseTrack.Add(new CourseTrackItem()
            {
                WorldTime = worldTime,
                Course = course
            });

            CourseTrack.RemoveAll(item =>
            {
                // Removes samples older than the timeout. With a non-negative timeout, the sample
                // just added always survives, so the loop below finds at least one item.
                return item.WorldTime + settings.RaceRule16timeout < worldTime;
            });

            float oldestCourse = course;
            // A sentinel later than any world time, so the first item always replaces it.
            float oldestWorldTime = 1e32f;
            foreach (var item in CourseTrack)
            {
                if (item.WorldTime < oldestWorldTime)
                {
                    oldestWorldTime = item.WorldTime;
                    oldestCourse = item.Course;
                }
            }

            // Wrapped to -π..π. For example, oldest 0.2 and current -0.1 give 0.3, and oldest 3.0
            // and current -3.0 give 6.0 - 2π ≈ -0.28.
            CourseChanging = MathHelper.WrapAngle(oldestCourse - course);
        }

        public List<WindShadowItem> WindShadow { get { return windShadow; } }
        public BoatWave[] BoatWaves { get { return boatWaves; } }
        public double FreeSailsPosition { get { return freeSailsPosition; } }
        public double SpinnakerPosition { get { return spinnakerPosition; } }

        /// <summary>
        /// No mark or zone 0 passes. Otherwise the zone's target point must not be behind the
        /// heading (measured from the stern), and it must lie on the side GetMarkLeft selects by
        /// the sign of the Z cross product.
        /// </summary>
        public bool IsMoveAroundMark(Mark mark, int markZone)
        {
            if (mark == null)
            {
                return true;
            }

            if (markZone == 0)
            {
                return true;
            }

            Vector3 tgt = mark.GetMarkPosition(markZone);
            VesselModelDeclaration vesselModel = World.VesselModelDeclaration;
            Vector3 sternPosition = Vector3.Transform(vesselModel.HullStern, Position);
            Vector3 lineToTgt = tgt - sternPosition;
            Vector3 dir = GetDirection();
            if (Vector3.Dot(lineToTgt, dir) < 0)
            {
                return false;
            }

            float cross = Vector3.Cross(lineToTgt, dir).Z;
            if (mark.GetMarkLeft(markZone))
            {
                cross = -cross;
            }

            if (cross < 0)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// A left mark needs AngularVelocity ≥ 0 and a right mark needs ≤ 0. Zero passes both.
        /// </summary>
        public bool IsRotateAroundMark(Mark mark, int markZone)
        {
            if (mark == null)
            {
                return true;
            }

            if (markZone == 0)
            {
                return true;
            }

            if (mark.GetMarkLeft(markZone))
            {
                if (AngularVelocity < 0)
                {
                    return false;
                }
            }
            else
            {
                if (AngularVelocity > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the closest point on the segment between the mark's two positions. Within one hull
        /// length of the stern, the boat always counts as approaching; otherwise that point must
        /// not be behind the heading.
        /// </summary>
        public bool IsApproachingToNextMark(World world)
        {
            Mark mark = world.GetMark(RaceState.NextMark);
            if (mark == null)
                return true;
            VesselModelDeclaration vesselModel = World.VesselModelDeclaration;
            Vector3 sternPosition = Vector3.Transform(vesselModel.HullStern, Position);
            Vector3 closest = Utils.SegmentClosestPoint2d(mark.Position, mark.PositionSecondary, sternPosition);
            float dist = (closest - sternPosition).Length();
            if (dist < vesselModel.HullLength)
                return true;
            Vector3 dir = GetDirection();
            if (Vector3.Dot(closest - sternPosition, dir) < 0)
            {
                return false;
            }
            return true;
        }

        public bool IsHorn { get { return hornControl; } }

        public bool IsFinished { get { return this.RaceState.IsEndRace; } }

        public bool IsInRace { get { return this.RaceState.IsInRace; } }

        /// <summary>
        /// Builds a new snapshot on each get. RudderAngle is the current, already decayed value.
        /// </summary>
        public VesselControlState ControlState
        {
            get
            {
                return new VesselControlState()
                {
                    FreeSails = freeSails,
                    RudderAngle = (float)rudderAngle,
                    SetSpinnaker = setSpinnaker,
                    Horn = hornControl
                };
            }
        }

        /// <summary>
        /// For positions within 0..1 one case always matches. The exception is reached only for a
        /// position outside that range.
        /// </summary>
        public OnOffState SpinnakerState
        {
            get
            {
                if (setSpinnaker && SpinnakerPosition == 1)
                    return OnOffState.On;
                if (!setSpinnaker && SpinnakerPosition == 0)
                    return OnOffState.Off;
                if (setSpinnaker && SpinnakerPosition < 1)
                    return OnOffState.Off2On;
                if (!setSpinnaker && SpinnakerPosition > 0)
                    return OnOffState.On2Off;
                throw new InvalidOperationException();
            }
        }

        public OnOffState FreeSailsState
        {
            get
            {
                if (freeSails && FreeSailsPosition == 1)
                    return OnOffState.On;
                if (!freeSails && FreeSailsPosition == 0)
                    return OnOffState.Off;
                if (freeSails && FreeSailsPosition < 1)
                    return OnOffState.Off2On;
                if (!freeSails && FreeSailsPosition > 0)
                    return OnOffState.On2Off;
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Caps forward speed at the limit. Lower speeds, including moving astern, stay unchanged.
        /// </summary>
        public void StopVessel()
        {
            this.Velocity = Math.Min(this.Velocity,this.Settings.VesselStopVelocityLimit);
        }

        public Settings Settings { get { return settings; } }
        public IPolars Polars { get { return polars; } }

        /// <summary>
        /// Sets only the three flags. It raises no horn event and leaves the rudder and positions
        /// as they are.
        /// </summary>
        public void Sync(VesselControlState controlState)
        {
            freeSails = controlState.FreeSails;
            setSpinnaker = controlState.SetSpinnaker;
            hornControl = controlState.Horn;
        }

        /// <summary>
        /// Takes received state without running any physics. Horn, winch and free-sails events fire
        /// through the same helpers as the local path. The rudder is taken as sent.
        /// </summary>
        public void Sync(VesselControlState controlState, float spinnakerPosition, float freeSailsPosition, float velocity, float angleToWind, float heelingAngle, float angularVelocity, float[] rawPosition, World world)
        {
            freeSails = controlState.FreeSails;
            setSpinnaker = controlState.SetSpinnaker;
            if (hornControl != controlState.Horn)
            {
                OnHornControlChanged(Id, controlState.Horn);
            }
            hornControl = controlState.Horn;

            this.spinnakerPosition = spinnakerPosition;
            UpdateSpinnakerMoveState();

            UpdateFreeSailsPosition(freeSailsPosition);

            Velocity = velocity;
            AngleToWind = angleToWind;
            HeelingAngle = heelingAngle;
            rudderAngle = controlState.RudderAngle;
            AngularVelocity = angularVelocity;

            if (rawPosition != null)
            {
                // rawPosition[0..1] is the heading row, [2..3] the second row and [4..5] the X,Y
                // translation. Z is fixed at 0. A null array keeps the current Position.
                Position = new Matrix(
                        rawPosition[0],
                        rawPosition[1],
                        0,
                        0,
                        rawPosition[2],
                        rawPosition[3],
                        0,
                        0,
                        0,
                        0,
                        1,
                        0,
                        rawPosition[4],
                        rawPosition[5],
                        0,
                        1);
            }
        }

        /// <summary>
        /// Each of these helpers forwards to the events handler only when one was given.
        /// </summary>
        private void OnStartWinchMove(bool isUp)
        {
            if (eventsHandler != null)
            {
                eventsHandler.OnStartWinchMove(Id, isUp);
            }
        }

        private void OnStopWinchMove()
        {
            if (eventsHandler != null)
            {
                eventsHandler.OnStopWinchMove(Id);
            }
        }

        private void OnFreeSailsStateChanged(UInt16 id, bool sailsFree)
        {
            if (eventsHandler != null)
            {
                eventsHandler.OnFreeSailsStateChanged(id, sailsFree);
            }
        }

        private void OnHornControlChanged(UInt16 id, bool on)
        {
            if (eventsHandler != null)
            {
                eventsHandler.OnHornStateChanged(id, on);
            }
        }

        /// <summary>
        /// True when the heading is more than 90° off the wind.
        /// </summary>
        public bool DownwindCourse
        {
            get
            {
                return Math.Abs(AngleToWind) > Math.PI / 2;
            }
        }

        public Vector3 SafeLeewardCenter
        {
            get
            {
                // WindAtPoint points downwind, so subtracting it gives a direction between the
                // heading and upwind. The normal is then flipped toward the side AngleToWind
                // selects.
                Vector3 tangent = GetDirection() - new Vector3(WindAtPoint, 0);
                tangent.Normalize();
                Vector3 normal = new Vector3(-tangent.Y, tangent.X, 0);
                if (AngleToWind < 0)
                {
                    normal = -normal;
                }
                Vector3 result = Position.Translation;
                float windPowerForLowWind = 10;
                // Offsets scale with wind strength over 10. At a strength of 5 both offsets are
                // halved; at 20 the tangent offset doubles while the normal stays at full size.
                if (WindForceAtPoint < windPowerForLowWind)
                {
                    tangent *= (float)WindForceAtPoint / windPowerForLowWind;
                    normal *= (float)WindForceAtPoint / windPowerForLowWind;
                }
                else
                {
                    tangent *= (float)WindForceAtPoint / windPowerForLowWind;
                }
                result += tangent * (float)Settings.SafeLeewardTangent;
                result += normal * (float)Settings.SafeLeewardNormal;

                return result;
            }
        }



        /// <summary>
        /// Shrinks only in winds below 10. For example, a strength of 5 halves the range.
        /// </summary>
        public float SafeLeewardRadius
        {
            get 
            {
                float radius = (float)Settings.SafeLeewardTangentRange;
                const float windPowerForLowWind = 10;
                if (WindForceAtPoint < windPowerForLowWind)
                {
                    radius *= (float)WindForceAtPoint / windPowerForLowWind;
                }

                return radius; 
            }
        }

        /// <summary>
        /// 0 with the sails free. Otherwise 1 up to 45° off the wind, fading linearly to 0 at
        /// 67.5°; for example, 56.25° gives 0.5.
        /// </summary>
        public float SafeLeewardPower
        {
            get 
            {
                float angle = (float)(Math.Abs(AngleToWind));
                if (this.FreeSailsPosition > 0.5)
                {
                    return 0;
                }
                float fadeAngle = (float)Math.PI / 8;
                float leewardPower = MathHelper.Lerp(1, 0, (float)(angle - Math.PI / 4) / fadeAngle);
                leewardPower = MathHelper.Clamp(leewardPower, 0, 1);

                return leewardPower;
            }
        }


        /// <summary>
        /// Angle power times area power times the settings factor. Area power is 1 inside the
        /// radius and fades to 0 over 2 units beyond it, so a point at radius + 1 gets 0.5.
        /// </summary>
        public float GetSafeLeewardPowerAtPoint(Vector3 pt)
        {
            float power = this.SafeLeewardPower;
            if (power == 0)
            {
                return power;
            }

            float dist = (pt-this.SafeLeewardCenter).Length();
            const float fadeWidth = 2;

            float areaPower = MathHelper.Lerp(1, 0, (dist - this.SafeLeewardRadius) / fadeWidth);
            areaPower = MathHelper.Clamp(areaPower, 0, 1);
            return power*areaPower*(float)this.Settings.SafeLeewardPower;
        }
    }
}
