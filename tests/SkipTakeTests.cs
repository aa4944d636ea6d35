/*
 * Checks the skip, take and returnCount limits on name lists. Limits can be built from values,
 * from query parameters or from a missing limits object; in each case negative values are rejected
 * with IllegalValue naming the parameter. GetMaxIndexToTake turns a size, skip and take into the
 * index at which taking stops.
 */
using System.Collections.Specialized;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.TDMReader;
using Xunit;

namespace TDMReader.Tests
{
    public class SkipTakeTests
    {
        /// <summary>
        /// Skip may not be negative. Take may be TakeAll, which case (10, 0, -1, 10) below shows to
        /// be -1, but nothing lower, so -2 fails.
        /// </summary>
        [Theory]
        [InlineData(-1, 5, "skip")]
        [InlineData(0, -2, "take")]
        public void NegativeSkipOrTakeBelowAllIsAnIllegalValue(int skip, int take, string name)
        {
            var exception = Assert.Throws<SkylineException>(() => new SkipTakeReturnCountInternal(skip, take, false));

            Assert.Equal(TDMReaderErrorCodes.IllegalValue, exception.Error.Code);
            // The first error argument names the parameter that failed.
            Assert.Equal(name, exception.Error.Args[0]);
        }

        [Fact]
        public void QueryParametersAreCheckedLikeTheirValues()
        {
            // The query text "-3" is parsed and then rejected, just as the value -3 would be.
            var exception = Assert.Throws<SkylineException>(() => new SkipTakeReturnCountInternal(new NameValueCollection { { "take", "-3" } }));
            Assert.Equal(TDMReaderErrorCodes.IllegalValue, exception.Error.Code);

            // Without a take parameter, take falls back to TakeAll.
            var limits = new SkipTakeReturnCountInternal(new NameValueCollection { { "skip", "2" }, { "returnCount", "true" } });
            Assert.Equal(2, limits.Skip);
            Assert.Equal(SkipTakeReturnCountInternal.TakeAll, limits.Take);
            Assert.True(limits.ReturnCount);
        }

        [Fact]
        public void MissingLimitsTakeEveryName()
        {
            // The cast picks the constructor for a message limits object; null means no limits
            // were given.
            var limits = new SkipTakeReturnCountInternal((NationalInstruments.Skyline.TDMReader.TDMReaderMessages.SkipTakeReturnCount)null);

            Assert.Equal(0, limits.Skip);
            Assert.Equal(10, limits.GetMaxIndexToTake(10));
            Assert.False(limits.ReturnCount);
        }

        /// <summary>
        /// Examples: skip 2 and take 3 stop at 5; skip 8 and take 5 would reach 13, which is capped
        /// at the size 10; take -1 takes up to the size.
        /// </summary>
        [Theory]
        [InlineData(10, 0, -1, 10)]
        [InlineData(10, 2, 3, 5)]
        [InlineData(10, 8, 5, 10)]
        [InlineData(3, 1, 5, 3)]
        public void MaxIndexToTakeStopsAtTheEnd(long size, int skip, int take, long expected)
        {
            Assert.Equal(expected, SkipTakeReturnCountInternal.GetMaxIndexToTake(size, skip, take));
        }
    }
}
