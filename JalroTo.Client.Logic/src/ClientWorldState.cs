/*
 * Keeps the client's list of vessel states, each holding name, country, points and colours, beside
 * a World built from the same settings. Adding creates the Vessel, places it in the World, then
 * wraps it in a ClientVesselState in the list. Removing drops it from both. Lookups by id scan the
 * list and return the first match.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalroTo.Client.Logic
{
    public class ClientWorldState
    {
        readonly World world;

        readonly Settings settings;

        public ClientWorldState(Settings settings)
        {
            world = new World(settings);

            this.settings = settings;
        }

        /// <summary>
        /// Places the vessel by start position and course, 90 unless given.
        /// </summary>
        public void AddVessel(ushort vesselId, IPolars polar, IVesselEventsHandler vesselEventsHandler,
            Microsoft.Xna.Framework.Vector3 startPosition, 
            string name, string country, float points,
            uint mainColor, uint hullColor, uint spinnakerColor, float course = 90f)
        {
            Vessel vessel = new Vessel(vesselId, settings, polar, vesselEventsHandler);
            world.AddVessel(vessel, startPosition, course);
            ClientVesselState vesselState = new ClientVesselState(vessel, name, country, points,
                mainColor,
                hullColor,
                spinnakerColor);

            vessels.Add(vesselState);
        }

        /// <summary>
        /// Places the vessel from a raw position array; World.AddVessel reads its layout.
        /// </summary>
        public void AddVessel(ushort vesselId, IPolars polar,IVesselEventsHandler vesselEventsHandler,  float[] rawPosition,
            string name, string country, float points, uint mainColor, uint hullColor, uint spinnakerColor)
        {
            Vessel vessel = new Vessel(vesselId, settings, polar, vesselEventsHandler);
            world.AddVessel(vessel, rawPosition);
            ClientVesselState vesselState = new ClientVesselState(vessel, name, country, points, mainColor, hullColor, spinnakerColor);

            vessels.Add(vesselState);
        }

        /// <summary>
        /// Takes a uint while ids elsewhere are ushort; the comparison widens the stored id. An
        /// unknown id changes nothing, and the World is left untouched.
        /// </summary>
        public void RemoveVessel(uint vesselId)
        {
            var vesselState = vessels.FirstOrDefault(v => v.Vessel.Id == vesselId);
            if (vesselState != null)
            {
                vessels.Remove(vesselState);
                world.RemoveVessel(vesselState.Vessel.Id);
            }
        }


        /// <summary>
        /// Held in insertion order, with no check for repeated ids. Adding an id twice keeps both
        /// entries, and lookups return the first.
        /// </summary>
        readonly List<ClientVesselState> vessels = new List<ClientVesselState>();

        /// <summary>
        /// Lets foreach run over a ClientWorldState through the C# enumerator pattern, although the
        /// class implements no collection interface.
        /// </summary>
        public IEnumerator<ClientVesselState> GetEnumerator()
        {
            return vessels.GetEnumerator();
        }

        public int VesselCount { get { return vessels.Count; } }

        public World World { get { return world; } }

        /// <summary>
        /// Returns null when no vessel has this id.
        /// </summary>
        public ClientVesselState GetVessel(ushort vesselId)
        {
            return vessels.FirstOrDefault(vs => vs.Vessel.Id == vesselId);
        }

        /// <summary>
        /// An unknown id falls back to a label, e.g. 7 gives "#7".
        /// </summary>
        public string GetVesselName(ushort vesselId)
        {
            var vesselState = vessels.FirstOrDefault(vs => vs.Vessel.Id == vesselId);
            if (vesselState != null)
            {
                return vesselState.Name;
            }
            else
                return "#" + vesselId.ToString();
        }

        public string GetVesselShortName(ushort vesselId, int limit = 10)
        {
            var vesselState = vessels.FirstOrDefault(vs => vs.Vessel.Id == vesselId);
            if (vesselState != null)
            {
                return vesselState.ShortName(limit);
            }
            else
                return "#" + vesselId.ToString();

        }
    }

}
