namespace JalroTo
{
    /// <summary>
    /// Boat speed polars: sail force for a true wind angle and speed, and best VMG angles.
    /// </summary>
    public interface IPolars
    {
        /// <summary>
        /// Driving force for the angle to the wind (degrees) and wind speed (polar units); 0 when
        /// the sails cannot draw.
        /// </summary>
        double GetForceOfWind(double hullDragFactor, double angleAttack, double windSpeed, enSails sails = enSails.MainJib);

        /// <summary>Best VMG angle to the wind in degrees, upwind or downwind.</summary>
        double GetVMG(double windSpeed, bool upwind, enSails sails = enSails.MainJib);
    }
}
