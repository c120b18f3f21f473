/*
 * Holds a racer's vessel with its display details (name, country, points and three packed colours)
 * and formats the name for on-screen labels. Both formatting methods cut names the same way: a
 * name of `limit` characters or more becomes its first `limit - 2` characters plus "...".
 */
namespace JalroTo.Client.Logic
{
    public class ClientVesselState
    {
        public ClientVesselState(Vessel vessel, string name, string country, float points, uint mainColor,
            uint hullColor, uint spinnakerColor)
        {
            this.Vessel = vessel;
            Name = name;
            Country = country;
            Points = points;
            MainColor = mainColor;
            HullColor = hullColor;
            SpinnakerColor = spinnakerColor;
        }

        public Vessel Vessel { get; private set; }

        public uint MainColor { get; private set; }

        public uint HullColor { get; private set; }

        public uint SpinnakerColor { get; private set; }

        public string Name { get; private set; }

        public string Country { get; private set; }

        public float Points { get; private set; }

        /// <summary>
        /// The cut happens at exactly `limit` characters too, so with the default 10, a
        /// 12-character name becomes 8 characters + "..." = 11 characters. `limit` must be at least
        /// 2, or `Substring` throws `ArgumentOutOfRangeException`.
        /// </summary>
        public string ShortName(int limit = 10)
        {
            if (Name.Length >= limit)
            {
                return Name.Substring(0,limit-2) + "...";
            }

            return Name;
        }

        /// <summary>
        /// Builds "points name country", leaving out points when zero and country when null. For
        /// example, Points 3, Name "Ann" and Country "X" give "3 Ann X".
        /// </summary>
        public string FullName(int limit = 10)
        {
            string fullName = "";
            if (Points != 0)
            {
                fullName = fullName + Points + " ";
            }

            fullName = fullName + (Name.Length < limit ? Name : Name.Substring(0, limit - 2) + "...");

            if (Country != null)
            {
                fullName = fullName + " " + Country;
            }
            return fullName;
        }
    }
}
