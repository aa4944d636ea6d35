namespace NationalInstruments.Skyline.TDMReader.Decimation
{
    /// <summary>
    /// Region of buffer to decimate.
    /// </summary>
    public class DecimationRegion
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="min">Inclusive index of lower bound of region.</param>
        /// <param name="maxExclusive">Exclusive index of upper bound of region.</param>
        public DecimationRegion(int min, int maxExclusive)
        {
            // No check is made that min is at most maxExclusive, so Length can come out negative
            // for a reversed pair.
            Min = min;
            MaxExclusive = maxExclusive;
        }

        /// <summary>
        /// Inclusive index of lower bound of region.
        /// </summary>
        public int Min { get; private set; }
        /// <summary>
        /// Exclusive index of upper bound of region.
        /// </summary>
        public int MaxExclusive { get; private set; }
        /// <summary>
        /// Total length of region.
        /// </summary>
        public int Length { get { return MaxExclusive - Min; } }
    }
}
