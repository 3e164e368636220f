/*
 * Tests point streams stored in a project file: decimal X values, typed Y values, and gaps written
 * as a null Y. The helpers render points as "X:Y" text with "gap" for empty points. They reopen a
 * project by closing it and opening its path again, so every check can be repeated against what
 * was stored. The cases cover sections split by gaps, rounding from X to index, typed and untyped
 * reads, and refusal of an X that does not grow or a wrongly typed Y. They also cover regular
 * streams with a fixed step and appends after a ReadWrite reopen.
 */
using System;
using System.Linq;
using LANTAVEX.IO.Files.Proj;
using LANTAVEX.IO.Files.Proj.Entries;
using LANTAVEX.IO.Hierarchy;
using LANTAVEX.IO.Streams;
using Xunit;
using static System.FormattableString;

namespace LANTAVEX.Tests
{
    public class PointStreamTests : TempFolder
    {
        /// <summary>
        /// The invariant culture with at most two decimals keeps the text the same in any locale.
        /// </summary>
        internal static string Text(Point<decimal, object>[] points)
            => string.Join(" ", points.Select(p => p.IsEmpty ? "gap" : Invariant($"{p.X:0.##}:{p.Y}")));

        internal static string ReadAll(IPointStream stream)
        {
            stream.IndexPosition = 0;
            // Rewinds to index 0 and reads exactly Length points, gap slots included.
            return Text(stream.ReadExact((int)stream.Length));
        }

        /// <summary>
        /// The ref lets the caller's variable point to the new ProjFile. The old one is closed
        /// before the path is opened again.
        /// </summary>
        private IPointStream Reopen(ref ProjFile project, string name, OpenMode mode)
        {
            project.Close();
            project = ProjFile.Open(ProjectPath, mode);
            return (IPointStream)project.Entries[name];
        }

        [Fact]
        public void PointStreams()
        {
            var project = ProjFile.Create(ProjectPath, typeof(decimal));
            IPointStream stream = project.AddPointStream("points", typeof(double));
            stream.Write(1m, 10.0);
            stream.Write(2m, 20.0);
            stream.Write(3m, null);
            stream.Write(5m, 50.0);

            // The first pass checks the stream just written. The second checks the same stream
            // after a read-only reopen.
            for (int pass = 0; pass < 2; pass++)
            {
                Assert.Equal(4, stream.Length);
                Assert.Equal(1, stream.GapsCount);
                // The gap at index 2 splits the data into indices 0 to 1, with X from 1 to 2, and
                // index 3, with X 5.
                Assert.Equal(new[] { "0-1 1-2", "3-3 5-5" }, stream.GetSections().Select(s => Invariant($"{s.MinIndex}-{s.MaxIndex} {s.XMin:0.#}-{s.XMax:0.#}")));
                Assert.Equal(1, stream.XToIndex(1.5m, Rounding.Ceiling));
                Assert.Equal(0, stream.XToIndex(1.5m, Rounding.Floor));
                // 1.5 lies between index 0 (X 1) and index 1 (X 2). X 4 lies between the gap at
                // index 2 and X 5 at index 3, so Ceiling lands on the gap slot.
                Assert.Equal(2, stream.XToIndex(4m, Rounding.Ceiling));
                Assert.Equal("1:10 2:20 gap 5:50", Text(stream.Read(1m, Rounding.Ceiling, 5m, Rounding.Floor)));

                var typed = (IPointStream<double>)stream;
                typed.IndexPosition = 3;
                Assert.Equal(50.0, typed.ReadExact(1).Single().Y);
                // At the end of the stream an exact read returns nothing rather than failing.
                Assert.Empty(typed.ReadExact(1));
                typed.IndexPosition = 1;
                // Starting at index 1, the gap slot comes back with Y 0.0.
                Assert.Equal(new[] { 20.0, 0.0 }, typed.ReadValues(2).Select(p => p.Y));

                stream = Reopen(ref project, "points", OpenMode.Read);
            }
            project.Close();
        }

        [Fact]
        public void PointCollectionRefusesXThatDoesNotGrow()
        {
            var project = ProjFile.Create(ProjectPath, typeof(decimal));
            IPointStream stream = project.AddPointStreamIfNotExists("points", typeof(int));
            stream.Write(1m, 1);

            // An X equal to the last one is refused, and so is a double Y for an int stream.
            Assert.Throws<Exception>(() => stream.Write(1m, 2));
            Assert.Throws<ArgumentException>(() => stream.Write(2m, 2.0));
            // Asking again for an existing name returns the same stream.
            Assert.Same(stream, project.AddPointStreamIfNotExists("points", typeof(int)));
            Assert.Equal("1:1", ReadAll(stream));
            project.Close();
        }

        [Fact]
        public void RegularPointStreamWithGapReadsBack()
        {
            var project = ProjFile.Create(ProjectPath, typeof(decimal));
            // The trailing 0.5 is the fixed X step of the regular stream.
            var stream = (IRegularPointStream)project.AddPointStreamIfNotExists("regular", typeof(short), 0.5);
            stream.Write(0m, (short)1);
            stream.Write(0.5m, (short)2);
            // The jump from 0.5 to 3.0 skips several steps but leaves a single gap slot.
            stream.Write(3.0m, (short)3);
            decimal x = 3.5m;
            // The array is laid out one step apart, 4 at 3.5 and 5 at 4. It continues the section
            // begun at 3.0, and x comes back unchanged.
            stream.Write(ref x, new short[] { 4, 5 }, out bool newSectionCreated);

            Assert.False(newSectionCreated);
            Assert.Equal(3.5m, x);
            Assert.Equal("0:1 0.5:2 gap 3:3 3.5:4 4:5", ReadAll(stream));
            // Index 4, because the gap slot takes index 2 after X 0 and 0.5.
            Assert.Equal(4, stream.XToIndex(3.5m, Rounding.Floor));
            Assert.Equal("gap 3:3 3.5:4", Text(stream.Read(2.9m, Rounding.Ceiling, 3.6m, Rounding.Floor)));

            Assert.Equal("0:1 0.5:2 gap 3:3 3.5:4 4:5", ReadAll(Reopen(ref project, "regular", OpenMode.Read)));
            project.Close();
        }

        [Fact]
        public void ReadWriteReopenKeepsSections()
        {
            var project = ProjFile.Create(ProjectPath, typeof(decimal));
            IPointStream points = project.AddPointStream("points", typeof(double));
            points.Write(1m, 10.0);
            points.Write(2m, null);
            points.Write(3m, 30.0);
            // This regular stream, with step 1, is built directly on the hierarchy root and then
            // registered with the project.
            var regular = (IRegularPointStream)ProjectEntry.CreatePointCollection(project.Hierarchy.Root, "regular", 1, typeof(int));
            project.Add((ProjectEntry)regular);
            regular.Write(0m, 1);
            regular.Write(5m, 2);

            points = Reopen(ref project, "points", OpenMode.ReadWrite);
            // After the reopen, 2.5 lies below the last X 3 and is refused.
            Assert.Throws<Exception>(() => points.Write(2.5m, 25.0));
            points.Write(4m, 40.0);
            ((IPointStream)project.Entries["regular"]).Write(6m, 3);
            // The append after the reopen is preceded by a gap slot. Yet the regular stream below
            // continues from 5 to 6 without one.
            Assert.Equal("1:10 gap 3:30 gap 4:40", ReadAll(points));

            // Opening for ReadWrite and then for Read checks that a ReadWrite open with no writes
            // changes nothing.
            points = Reopen(ref project, "points", OpenMode.ReadWrite);
            points = Reopen(ref project, "points", OpenMode.Read);
            Assert.Equal("1:10 gap 3:30 gap 4:40", ReadAll(points));
            Assert.Equal("0:1 gap 5:2 6:3", ReadAll((IPointStream)project.Entries["regular"]));
            project.Close();
        }
    }
}
