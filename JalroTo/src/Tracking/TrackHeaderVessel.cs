/*
 * Per-vessel track header: a name, three uint colors and vessel info.
 */
using Microsoft.Xna.Framework;
using JalroTo;

namespace JalroTo.Tracking {
	public class TrackHeaderVessel {
		public string Name;
		public uint MainColor;
		public uint HullColor;
		public uint SpinnakerColor;
        public VesselInfo Info;
	}
}
