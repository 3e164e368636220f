/*
 * Checks that EmptyMarker keeps the IsCheck flag it is given, while its title stays hidden and
 * empty and its description, table header and table values are all empty.
 */
using LANTAVEX.IO.Files.Proj.Markers;
using Xunit;

namespace LANTAVEX.Tests
{
    public class MarkerTests
    {
        [Fact]
        public void Markers()
        {
            ITableMarker marker = new EmptyMarker { IsCheck = true };
            Assert.True(marker.IsCheck);
            Assert.False(marker.IsTitleVisible);
            Assert.Empty(marker.Title);
            Assert.Empty(marker.GetMarkerDescription());
            Assert.Empty(marker.GetTableHeader());
            Assert.Empty(marker.GetTableValues());
        }
    }
}
