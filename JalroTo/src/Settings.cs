namespace JalroTo
{
    /// <summary>
    /// Physics and racing-rule parameters shared by the world, the boats and the referee; sent to
    /// clients as JSON. Times are in seconds; speeds (wind and boats) in knots, i.e. world units
    /// per second.
    /// </summary>
    /// <remarks>
    /// The wire drops values equal to their type's default, so a bool that defaults to true here
    /// cannot be turned off over the wire.
    /// </remarks>
    public class Settings
    {
        // ***** Racing rules *****
        public bool RaceRule15 = true;
        /// <summary>Rule 15 only for a boat that has just gained right of way by tacking (rule 10).</summary>
        public bool RaceRule15OnlyFor10 = true;
        /// <summary>Seconds after a tack during which rule 15 protects the other boat.</summary>
        public double RaceRule15timeout = 5;
        public bool RaceRule16 = true;
        public bool RaceRule16checkSlave = true;
        /// <summary>Course change in degrees, within RaceRule16timeout, that counts as changing course.</summary>
        public double RaceRule16angleLimit = 60;
        /// <summary>Seconds of course history kept for rule 16.</summary>
        public double RaceRule16timeout = 3;
        public bool RaceRule17 = true;
        public bool RaceRule17e = true;
        public bool RaceRule182HaveToMoveAround = true;
        public bool RaceRule182a = true;
        public bool RaceRule182b = true;
        /// <summary>Seconds after serving a penalty during which the boat keeps clear (rule 22.2).</summary>
        public double RaceRule222timeout = 5;
        public bool RaceRule98 = true;
        public bool RaceVesselStopIfCollision = true;

        // ***** Proper course *****
        public bool RaceMarkAffectUpwindProperCourse = true;
        public bool RaceMarkAffectDownwindProperCourse = true;
        /// <summary>Degrees added to the polar's best upwind angle.</summary>
        public double RaceUpwindProperCourseVMGbias = 5;
        /// <summary>Half width in degrees of the downwind proper course.</summary>
        public double RaceDownwindProperCourse = 40;
        /// <summary>Degrees added to the course that passes a mark.</summary>
        public double RaceUpperMarkProperCourseBias = 10;

        // ***** Penalty *****
        /// <summary>Turn centres of a penalty's tack and gybe must lie within this many circulation radii.</summary>
        public double CheckPenaltyRadiusFactor = 2;

        // ***** Hull, rudder and sails *****
        /// <summary>Drag force per knot squared.</summary>
        public double HullDragFactor = 50;
        /// <summary>Windage force per knot of wind when the sails do not draw.</summary>
        public double HullWindDragFactor = 5.5;
        public double HullInertia = 1.5;
        public double VesselMass = 2600;
        /// <summary>Turning moment per knot of speed and unit of rudder.</summary>
        public double RudderFactor = 0.8;
        public double RudderDragFactor = 20;
        public double RotationDragFactor = 2;
        /// <summary>Rudder units per second at which a released rudder returns to centre.</summary>
        public double RudderReturnVelocity = 1;
        /// <summary>Seconds to hoist or drop the spinnaker.</summary>
        public double SpinnakerHoistTime = 4;

        // ***** Polars *****
        /// <summary>Wind speed to polar column (knots).</summary>
        public double PolarWindSpeedFactor = 1;
        /// <summary>Scales the polar's force (its cells are boat speeds in knots).</summary>
        public double PolarWindForseFactor = 1;

        // ***** Collisions *****
        /// <summary>Speed a boat is slowed to by a collision.</summary>
        public double VesselStopVelocityLimit = 2;

        // ***** Safe leeward position *****
        public double SafeLeewardTangent = 10;
        public double SafeLeewardNormal = 5;
        public double SafeLeewardTangentRange = 8;
        public double SafeLeewardPower = 0.3;

        // ***** Wind shadow *****
        public double WindShadowBlowUp = 0.1;
        public double WindShadowMinWidht = 20;
        public double WindShadowMaxWidht = 40;
        /// <summary>Seconds a shadow sample lives.</summary>
        public double WindShadowCacheTime = 5;
        public int WindShadowCacheSize = 12;
        /// <summary>Largest share of the wind a shadow takes away.</summary>
        public double WindShadowMaxValue = 0.3;
        public bool WindShadowIgnorePenalted = true;
        public bool WindShadowIgnoreNonANM = true;
    }
}
