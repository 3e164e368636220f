/*
 * Tests ValueCollection, built from sections of evenly spaced values over long timestamps. It also
 * tests TimeStampHelper rounding of timestamps to a step grid with an optional offset. The cases
 * read values and points, cut subcollections by time range or by count, and trim. They check the
 * timing ValueSubcollection derives, the rejection of ranges outside the data, and section
 * overflow. Rounding is checked for long and decimal timestamps, with and without an offset.
 */
using System;
using System.Linq;
using LANTAVEX.Streams.ValueStreams;
using Xunit;

namespace LANTAVEX.Tests
{
    public class ValueCollectionTests
    {
        // Values 1, 2, 3 at 100..120 and 4, 5 at 150..160, with step 10.
        private static ValueCollection Sample()
        {
            var collection = new ValueCollection(100, 200, 10);
            // The first argument bounds how many values a section takes. The overflow check
            // further down fails when two values go into a section of one.
            collection.AddSection(3, 100).AddValues(new short[] { 1, 2, 3 });
            collection.AddSection(new ValueSection(new double[] { 4, 5 }, 150, 10));
            return collection;
        }

        [Fact]
        public void ValueCollections()
        {
            var collection = Sample();
            Assert.Equal(new double[] { 1, 2, 3, 4, 5 }, collection.GetValues());
            Assert.Equal(collection.GetValues(), collection.GetCollection());
            Assert.Equal(new long[] { 100, 110, 120, 150, 160 }, collection.GetPointsCollection().Select(p => p.X));

            // 112 widens down to the grid point 110 and 148 up to 150, so the values at 110, 120
            // and 150 remain.
            var sub = collection.GetSubcollection(112m, 148m);
            Assert.Equal(new double[] { 2, 3, 4 }, sub.GetValues());
            Assert.Equal(110, sub.BeginTimeStamp);
            // Counting five values from 120 stops at the three that exist.
            Assert.Equal(new double[] { 3, 4, 5 }, collection.GetSubcollection(120m, 5).GetValues());
            // The section spans 100 to 120, so the check counts the shared end 120 as overlap,
            // while 121 to 149 misses it.
            Assert.True(collection.Sections[0].IsIntersect(120, 150));
            Assert.False(collection.Sections[0].IsIntersect(121, 149));

            // The trim keeps 110, 120 and 150, and the duration is 150 - 110 = 40.
            collection.Trim(111, 149);
            Assert.Equal(new double[] { 2, 3, 4 }, collection.GetValues());
            Assert.Equal(40, collection.Duration);

            // A trim that misses the first section drops it.
            var trimmed = Sample();
            trimmed.Trim(130, 160);
            Assert.Equal(new double[] { 4, 5 }, trimmed.GetValues());

            // A subcollection keeps the offset grid of its source.
            var shifted = new ValueCollection(103, 143, 10, 3);
            shifted.AddSection(new ValueSection(new double[] { 1, 2, 3, 4, 5 }, 103, 10));
            // With offset 3 the grid is 103, 113, 123 and so on, and nested subcollections stay on
            // it.
            Assert.Equal(123, shifted.GetSubcollection(113m, 143m).GetSubcollection(123m, 133m).BeginTimeStamp);

            var subcollection = new ValueSubcollection(1000, 100, 50);
            subcollection.Values.AddRange(new double[] { 1, 2, 3 });
            Assert.Equal(10, subcollection.DecimationLevel);
            // The spacing comes to 100000 here, so the third value sits at 50 plus two spacings.
            Assert.Equal(50 + 2 * 100000, subcollection.EndTimeStamp);
            var slow = new ValueSubcollection(1, 1, 0);
            slow.Values.AddRange(new double[216]);
            // 216 values span 215 spacings of 10,000,000, and 2,150,000,000 exceeds the int range,
            // hence a long.
            Assert.Equal(2150000000L, slow.Duration);
        }

        [Fact]
        public void SubcollectionAndValuesOutsideTheRules()
        {
            var collection = Sample();
            // 90 starts before the collection's 100, the next range ends before it starts, and 190
            // lies past the last value at 160.
            Assert.Throws<ArgumentException>(() => collection.GetSubcollection(90m, 120m));
            Assert.Throws<ArgumentException>(() => collection.GetSubcollection(150m, 130m));
            Assert.Throws<ArgumentException>(() => collection.GetSubcollection(190m, 3));
            Assert.Throws<NotSupportedException>(() => new ValueSection(2, 0, 1).AddValues(new double[2]));
            Assert.Throws<IndexOutOfRangeException>(() => new ValueSection(1, 0, 1).AddValues(new[] { 1, 2 }));
        }

        [Fact]
        public void TimeStampRounding()
        {
            Assert.Equal(new long[] { 15, 15, 15, -5 }, new[] { TimeStampHelper.FloorTimeStamp(17, 5), TimeStampHelper.CeilingTimeStamp(12, 5), TimeStampHelper.CeilingTimeStamp(15, 5), TimeStampHelper.FloorTimeStamp(-7, 5) });
            // With offset 3 the grid is 3, 13, 23 and so on, so 17 floors to 13 and ceils to 23.
            Assert.Equal(13m, TimeStampHelper.FloorTimeStamp(17m, 10, 3));
            Assert.Equal(23m, TimeStampHelper.CeilingTimeStamp(17m, 10, 3));
            // 15 and 25 are both ties and round to 20, the even multiple. 21 on the offset grid is
            // nearest 23.
            Assert.Equal(new[] { 20m, 20m, 23m }, new[] { TimeStampHelper.RoundTimeStamp(15m, 10), TimeStampHelper.RoundTimeStamp(25m, 10), TimeStampHelper.RoundTimeStamp(21m, 10, 3) });
            // 0.74 is nearer 0.5 than 1.0, so it rounds down.
            Assert.Equal(new[] { 0.5m, 1m, 0.5m }, new[] { TimeStampHelper.Floor(0.9m, 0.5), TimeStampHelper.Ceiling(0.6m, 0.5), TimeStampHelper.Round(0.74m, 0.5) });
        }
    }
}
