using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using System;
using System.Collections.Specialized;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// Derived from the SkipTakeReturnCount message object.
    /// Adds constructors that use the query parameters, and
    /// a parameterless constructor for a default SkipTakeReturnCount.
    /// </summary>
    public class SkipTakeReturnCountInternal : SkipTakeReturnCount
    {
        /// <summary>
        /// Sentinel meaning no limit on the number taken. Any Take below it is rejected, while 0 is
        /// allowed.
        /// </summary>
        public const int TakeAll = -1;

        public const string SkipName = "skip";
        public const string TakeName = "take";
        public const string ReturnCountName = "returnCount";

        /// <summary>
        /// Constructor for deserialization
        /// </summary>
        /// <param name="skip">Number of elements to skip</param>
        /// <param name="take">Number of elements to take</param>
        /// <param name="returnCount">Return the count of items in this value</param>
        internal SkipTakeReturnCountInternal(int skip, int take, bool returnCount)
        {
            if (skip < 0)
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.IllegalValue, SkipName));
            }
            Skip = skip;
            if (take < TakeAll)
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.IllegalValue, TakeName));
            }
            Take = take;
            ReturnCount = returnCount;
        }

        /// <summary>
        /// Constructor from input URI query parameters
        /// </summary>
        /// <param name="queryParameters">Input URI query parameters</param>
        internal SkipTakeReturnCountInternal(NameValueCollection queryParameters)
        {
            Skip = QueryParameterHelpers.Get(queryParameters, SkipName, 0);
            if (Skip < 0)
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.IllegalValue, SkipName));
            }
            Take = QueryParameterHelpers.Get(queryParameters, TakeName, TakeAll);
            if (Take < TakeAll)
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.IllegalValue, TakeName));
            }
            ReturnCount = QueryParameterHelpers.Get(queryParameters, ReturnCountName, false);
        }

        /// <summary>
        /// Construct from a regular skiptakereturncount, and replace null with
        /// the default values.
        /// </summary>
        public SkipTakeReturnCountInternal(SkipTakeReturnCount initial)
        {
            if (initial == null)
            {
                // The private constructor assigns nothing, so a null input yields the base type's
                // default values, not TakeAll. Values copied from a non-null input are not
                // range-checked.
                initial = new SkipTakeReturnCountInternal();
            }

            Skip = initial.Skip;
            Take = initial.Take;
            ReturnCount = initial.ReturnCount;
        }

        /// <summary>
        /// Private default constructor shouldn't be used.
        /// </summary>
        private SkipTakeReturnCountInternal()
        {
        }

        public long GetMaxIndexToTake(long collectionSize)
        {
            return GetMaxIndexToTake(collectionSize, Skip, Take);
        }

        /// <summary>
        /// Returns the exclusive end index of the taken range. For example, size 100, skip 10, take
        /// 20 gives 30; take -1 gives 100; size 15, take 20 gives 15.
        /// </summary>
        public static long GetMaxIndexToTake(long collectionSize, int skip, int take)
        {
            if (take == TakeAll)
            {
                return collectionSize;
            }
            else if (collectionSize <= take)
            {
                return collectionSize;
            }
            else
            {
                // Summing as ulong keeps skip + take from overflowing int. For example, skip
                // int.MaxValue with take 10 still compares correctly against the size.
                return (long)Math.Min((ulong)skip + (ulong)take, (ulong)collectionSize);
            }
        }
    }
}
