/*
 * Builds polars from the J/80 texture and checks where the sails drive and where the best VMG
 * angles fall in 10 kn. It then expects ToTexture to give back the same size and the same cells.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace JalroTo.Tests
{
    public class PolarsTests
    {
        [Fact]
        public void PolarsFromTextureDriveOffTheWindOnlyAndRoundTrip()
        {
            var polars = J80Polar.Create();

            // 10 kn of wind: no drive head to wind, drive on a reach, the spinnaker pays downwind.
            Assert.Equal(0, polars.GetForceOfWind(50, 20, 10, enSails.MainJib));
            Assert.Equal(0, polars.GetForceOfWind(50, -20, 10, enSails.Spinnaker));
            Assert.True(polars.GetForceOfWind(50, 90, 10, enSails.MainJib) > 0);
            Assert.True(polars.GetForceOfWind(50, 150, 10, enSails.Spinnaker) > polars.GetForceOfWind(50, 150, 10, enSails.MainJib));
            Assert.InRange(polars.GetVMG(10, true, enSails.MainJib), 35, 55);
            Assert.InRange(polars.GetVMG(10, false, enSails.MainJib), 150, 180);

            Color[] data;
            int w, h;
            polars.ToTexture(out data, out w, out h);
            Assert.Equal(J80Polar.Width, w);
            Assert.Equal(J80Polar.Height, h);
            // Exact equality means every packed speed must survive the trip through Polars
            // unchanged.
            Assert.Equal(J80Polar.Texture(), data);
        }
    }
}
