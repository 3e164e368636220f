/*
 * Writes seven points with X from 0 to 7 and a gap at X 4 into a project point stream. It then
 * reads them through a DecimationStream capped at four points. Length, gap count, index lookup and
 * sections must match the source. Reads thin the points, first in the default mode and then in
 * Bound mode.
 */
using System.Linq;
using LANTAVEX.IO.Files.Proj;
using LANTAVEX.IO.Streams;
using LANTAVEX.IO.Streams.Processing;
using Xunit;

namespace LANTAVEX.Tests
{
    public class DecimationTests : TempFolder
    {
        [Fact]
        public void DecimatedReading()
        {
            var project = ProjFile.Create(ProjectPath, typeof(decimal));
            var points = (IPointStream<int>)project.AddPointStream("points", typeof(int));
            foreach (int x in new[] { 0, 1, 2, 3 })
                points.Write(x, x * 10);
            // A null Y makes a gap slot at index 4, so the eight slots map index to X one for one.
            points.Write(4m, null);
            foreach (int x in new[] { 5, 6, 7 })
                points.Write(x, x * 10);

            var decimation = new DecimationStream<int>(points) { MaxPointsCount = 4 };
            Assert.Equal(8, decimation.Length);
            Assert.Equal(1, decimation.GapsCount);
            // 5.5 lies between X 5 at index 5 and X 6 at index 6, and Ceiling picks 6.
            Assert.Equal(6, decimation.XToIndex(5.5m, Rounding.Ceiling));
            Assert.Equal(points.GetSections(), decimation.GetSections());

            // Every second point of the eight, the gap slot among them.
            Assert.Equal("0:0 2:20 gap 6:60", PointStreamTests.Text(decimation.Read(0m, Rounding.Ceiling, 7m, Rounding.Floor)));
            decimation.IndexPosition = 5;
            // Reading one value at a time from index 5 gives the raw points 50 and then 60.
            Assert.Equal(new[] { 50.0 }, decimation.ReadValues(1).Select(p => p.Y));
            Assert.Equal(new[] { 60.0 }, decimation.ReadValues(1).Select(p => p.Y));

            // Bound takes twice as many points as Default for the same MaxPointsCount.
            decimation.Mode = DecimationModes.Bound;
            decimation.MaxPointsCount = 2;
            decimation.IndexPosition = 0;
            // With a cap of two, Bound mode returns four values over the eight slots, and the
            // position ends past the last slot.
            Assert.Equal(new[] { 0, 20, 0, 60 }, decimation.ReadExact(8).Select(p => p.Y));
            Assert.Equal(8, decimation.IndexPosition);
            project.Close();
        }
    }
}
