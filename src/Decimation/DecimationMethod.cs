using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CA1001

namespace NationalInstruments.Skyline.TDMReader.Decimation
{
    /// <summary>
    /// Entry points that mark which samples of one or more channels to keep for drawing, given the
    /// chart's X and Y bin grid and whether lines and/or points are shown.
    /// </summary>
    public static class DecimationClass
    {
        /// <summary>
        /// All channels in y must be at least as long as y[0]. x may be null or empty, in which
        /// case samples are placed at uniform X.
        /// </summary>
        public static DecimationResult DecimateWaveform(double[] x, IReadOnlyList<double[]> y, DecimationConstraints constraints)
        {
            // The wrapper holds per-call state such as the uniform X origin and the monotony flag.
            // Default limits are filled in on the caller's DecimationConstraint objects, so those
            // objects are modified.
            var internalConstraints = new ConstraintsInternal(constraints);
            return DecimateWaveformInternal(x, y, internalConstraints);
        }

        private static DecimationResult DecimateWaveformInternal(double[] x, IReadOnlyList<double[]> y, ConstraintsInternal constraints)
        {
            if (!constraints.UniformX && (x is null || !x.Any()))
            {
                // Without usable x values, samples get X = 0, 1, 2, … (or 1, 2, 3, … on a log
                // axis, where 0 cannot be located). The call then re-enters this method with
                // UniformX set.
                return DecimateWaveformForUniformXInternal(constraints.X.Constraint.Log ? 1 : 0, 1, y, constraints);
            }

            // At this point, the <x> argument either is irrelevant or not null.

            var numChannels = y.Count;
            // With no channels there is nothing to thin.
            if (numChannels == 0) return DecimationResult.NoDecimation;

            var len = y[0].Length;
            if (constraints.UniformX)
            {
                // Fills in any unspecified X limit from the first and last uniform X values.
                constraints.X.HandleDefaultMinAndMaxFromUniformData(x, constraints, len);
            }
            else
            {
                var checkForPositiveMonotony = true;
                // Returns false if x decreases anywhere or holds NaN. The out value is set only
                // when the single x array is evenly spaced.
                if (!constraints.X.HandleDefaultMinAndMaxFromNonUniformData(new []{ x }, 0, len, checkForPositiveMonotony, out var confirmedUniformXDelta))
                {
                    // From here on, the lossy strided path and the full-grid flags are used
                    // instead of bin-by-bin scanning.
                    constraints.NonPositiveMonotony = true;
                }
                else if (confirmedUniformXDelta.HasValue && len > 0 && confirmedUniformXDelta.Value != 0.0)
                {
                    // Evenly spaced x is switched to the arithmetic form, so bin ends are computed
                    // rather than searched.
                    return DecimateWaveformForUniformXInternal(x[0], confirmedUniformXDelta.Value, y, constraints);
                }
            }

            if (constraints.Constraints.ShowLines && constraints.Constraints.ShowPoints)
            {
                // Lines plus points keep the samples where the drawn line enters or leaves a grid
                // cell.
                return TrackLineSegment(x, y, len, numChannels, constraints, false);
            }
            else if (constraints.Constraints.ShowPoints)
            {
                // Points only: one sample per occupied grid cell.
                return RangeMapPoint(x, y, len, numChannels, constraints);
            }
            
            // Lines only: min/max per X bin. Uniform data keeps 2 samples per bin; otherwise 4 are
            // kept, adding entry and exit.
            return RangeMinMax(x, y, len, numChannels, constraints, constraints.UniformX);
        }

        internal static DecimationResult DecimateWaveformForUniformX(double x0, double dx, IReadOnlyList<double[]> y, DecimationConstraints constraints)
        {
            return DecimateWaveformForUniformXInternal(x0, dx, y, new ConstraintsInternal(constraints));
        }
        private static DecimationResult DecimateWaveformForUniformXInternal(double x0, double dx, IReadOnlyList<double[]> y, ConstraintsInternal constraints)
        {
            if (y is null || !y.Any()) return DecimationResult.NoDecimation;
            constraints.SetUniformX(x0, dx);
            return DecimateWaveformInternal(null, y, constraints);
        }


        /// <summary>
        /// DecimatedPoints marks kept samples per channel. Bins whose samples all fit in the budget
        /// are copied whole.
        /// </summary>
        internal static DecimationResult RangeMinMax(double[] x, IReadOnlyList<double[]> y, int len, int channels, ConstraintsInternal constraints, bool return2Points)
        {
            int ptNum = return2Points ? 2 : 4;
            var xRegion = GetXRegion(x, len, constraints);
            if (xRegion.Length <= 0)
            {
                var emptyResult = new DecimationResult() { Decimated = true };
                emptyResult.AllocateDecimatedPoints(channels, 0);
                return emptyResult;
            }

            // For example, 4 points × 500 bins gives 2000. A region no larger than that is drawn
            // as is.
            int outputPointEstimate = ptNum * constraints.X.Constraint.Bins;
            // NoDecimation means the caller draws every sample.
            if (xRegion.Length <= outputPointEstimate) return DecimationResult.NoDecimation;

            var result = new DecimationResult();
            ApplyRegionToResult(result, xRegion);
            result.AllocateDecimatedPoints(channels, len);

            if (constraints.NonPositiveMonotony)
            {
                LossyDecimation(x, y, len, channels, outputPointEstimate, constraints, result);
                return result;
            }

            // Bin boundaries come from the ticks. Samples are walked in one pass because x is
            // known to be non-decreasing here.
            var xAxis = Ticks.Create(constraints.X);
            int startIndex = xRegion.Min;
            int outIndex = 0;

            for (int i = 0; i < constraints.X.Constraint.Bins; i++)
            {
                int endIndex;
                if (constraints.UniformX)
                {
                    // The end of bin i is the first index whose X reaches tick i+1. For example,
                    // X0=0, Dx=0.5 and a tick at 1.2 give ceil(2.4)=3. The value is clamped to the
                    // int range before the cast, then to [startIndex, len].
                    endIndex = Math.Max(startIndex, Math.Min((int)ConstraintsInternal.BringDoubleInIntRange(Math.Ceiling((xAxis.Get(i+1) - constraints.X0) / constraints.Dx)), len));
                }
                else
                {
                    // Linear scan from the current start, so each bin continues where the last one
                    // ended.
                    endIndex = FindBinEndIndex(x, startIndex, len, i, xAxis);
                }

                var length = endIndex - startIndex;

                // A bin with no more samples than the budget is kept whole. Its length can be
                // zero.
                if (length <= ptNum)
                {
                    // Just copy directly to output.
                    CopyRegionNoDecimation(x, y, result.DecimatedPoints, channels, startIndex, outIndex, length, constraints);

                    outIndex += length;
                }
                else
                {
                    // Find the min and max for each channel and store results.
                    for (int ch = 0; ch < channels; ch++)
                    {
                        if (return2Points)
                        {
                            var minMax = FindMinMaxIndices(y[ch], startIndex, endIndex);
                            Pack2Points(x, y[ch], result.DecimatedPoints, ch, minMax.Min, minMax.MaxExclusive, outIndex, constraints);
                        }
                        else
                        {
                            // we remove the first and last since we get first and exit.
                            var minMax = FindMinMaxIndices(y[ch], startIndex + 1, endIndex - 1);

                            // we remove the first and last since we get first and exit.
                            Pack4Points(x, y[ch], result.DecimatedPoints, ch, startIndex, endIndex - 1, minMax.Min, minMax.MaxExclusive, outIndex, constraints);
                        }
                    }

                    // outIndex only counts output slots. Marks go by source index.
                    outIndex += ptNum;
                }

                // Bins are contiguous: the next one starts where this one ended.
                startIndex = endIndex;
            }


            result.Decimated = true;
            return result;

        }

        // used when the data is not positive monotonic.
        private static void LossyDecimation(double[] x, IReadOnlyList<double[]> y, int len, int channels, int outputPoints, ConstraintsInternal constraints, DecimationResult result)
        {
            result.Decimated = true;
            result.LossyDecimation = true;

            // take every snth sample, and discard the rest.
            var decimatedPoints = result.DecimatedPoints[0];
            // Stride over the whole channel length. For example, 1000 samples and 400 outputs give
            // s=2.5, so about every 2nd or 3rd sample is kept, rounded to nearest with ties to
            // even.
            var s = (double)decimatedPoints.Length / outputPoints;

            for (int i = 0; i < outputPoints; ++i)
            {
                var idx = (int)Math.Round(s * i);
                // Rounding can reach the length on the last steps, so the loop stops there.
                if (idx >= decimatedPoints.Length)
                {
                    break;
                }
                decimatedPoints[idx] = true;
            }

            // Every channel shares channel 0's mask, so all channels keep the same indices.
            result.SetAllChannelsEqualToFirst(channels);
        }

        public static DecimationRegion GetXRegion(double[] x, int len, ConstraintsInternal constraints)
        {

            // No X limits, or unordered x: the whole array is the region, since no index range can
            // be derived from unordered values.
            if (constraints.X.MinNotSpecified && constraints.X.MaxNotSpecified || constraints.NonPositiveMonotony)
            {
                return new DecimationRegion(0, len);
            }

            if (constraints.UniformX)
            {
                // Uniform X gets its index range arithmetically, without a search.
                return constraints.GetStartEndUniformX(len);
            }

            // Region is [first index with x >= Min, first index with x >= Max). Max is exclusive.
            return FindRegion(x, len, constraints.X.Constraint.Min, constraints.X.Constraint.Max);
        }

        private static void Assert(bool v)
        {
            // Ideally, we should use Debug.Assert, but that is conditional,
            // and we want to leave this code in production.
            if (!v)
            {
                // Thrown in every build, so a broken precondition stops decimation instead of
                // producing a bad grid.
                throw new NotImplementedException();
            }
        }
        private static void CopyRegionNoDecimation(double[] x, IReadOnlyList<double[]> y, bool[][] decimatedPoints, int channels, int sourceOffset, int destOffset, int length, ConstraintsInternal constraints)
        {
            for (int ch = 0; ch < channels; ch++)
            {
                for (int i = 0; i < length; i++)
                {
                    decimatedPoints[ch][sourceOffset + i] = true;
                }
            }
        }

        /// <summary>
        /// Linear form of lower_bound: the first index in [start, end) with data &gt;= target, or
        /// end if none. It matches a binary search only on non-decreasing data.
        /// </summary>
        static int Std_lower_bound(double[] data, int start, int end, double target)
        {
            for (int i = start; i < end; ++i)
            {
                if (data[i] >= target) return i;
            }

            return end;
        }


        public static DecimationRegion FindRegion(double[] x, int len, double xMin, double xMax)
        {
            int first = Std_lower_bound(x, 0, len, xMin);
            // Searching from first keeps last >= first, so the region length is never negative.
            int last = Std_lower_bound(x, first, len, xMax);

            return new DecimationRegion(first, last);

        }

        private static int FindBinEndIndex(double[] x, int searchStartIndex, int searchEndIndex, int i, Ticks ticks)
        {
            double value = ticks.Get(i + 1);
            return Std_lower_bound(x, searchStartIndex, searchEndIndex, value);

        }

        /// <summary>
        /// Returns two indices packed as Min and MaxExclusive. Here MaxExclusive holds the max
        /// index, not an exclusive bound.
        /// </summary>
        private static DecimationRegion FindMinMaxIndices(double[] valueArray, int start, int end)
        {
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;
            // end means "not found". It is replaced below so that only valid indices are marked.
            int minValueIndex = end;//put it off array so it won't be used below.
            int maxValueIndex = end;

            for (int i = start; i < end; i++)
            {
                double t = valueArray[i];

                if (t < minValue)
                {
                    minValueIndex = i;
                    minValue = t;
                }

                if (t > maxValue)
                {
                    maxValue = t;
                    maxValueIndex = i;
                }
            }

            //if not initialized, set to start
            if (minValueIndex == end)
            {
                // Reached when every value is NaN or the range is empty. Two different indices are
                // chosen so the fallback marks two samples.
                minValueIndex = maxValueIndex == start ? start + 1 : start;
            }

            //if not initialized, set to start
            if (maxValueIndex == end)
            {
                maxValueIndex = minValueIndex == start ? start + 1 : start;
            }

            //if min=max indices, set to end of array
            if (maxValueIndex == minValueIndex)
            {
                // Equal indices happen with a constant run, where the first sample is both min and
                // max. The other end of the range is used so two distinct samples are marked.
                var last = end - 1;
                maxValueIndex = minValueIndex == last ? start : last;
            }

            return new DecimationRegion(minValueIndex, maxValueIndex);

        }

        private static void Pack2Points(double[] x, double[] y, bool[][] decimatedPoints, int channel, int minIndex, int maxIndex, int outOffset, ConstraintsInternal constraints)
        {
            // Only sample positions are marked. outOffset and the arrays x and y do not affect the
            // result.
            decimatedPoints[channel][minIndex] = true;
            decimatedPoints[channel][maxIndex] = true;
        }

        private static void Pack4Points(double[] x, double[] y, bool[][] decimatedPoints, int channel, int entryIndex, int exitIndex, int minIndex, int maxIndex, int outOffset, ConstraintsInternal constraints)
        {
            Pack2Points(x, y, decimatedPoints, channel, minIndex, maxIndex, outOffset + 1, constraints);
            decimatedPoints[channel][entryIndex] = true;
            decimatedPoints[channel][exitIndex] = true;
        }

        internal static void Std_fill_n(int[] data, int start, int end, int value)
        {
            for (int i=start; i < end; ++i)
            {
                data[i] = value;
            }
        }

        /// <summary>
        /// Keeps the first sample that lands in each (X bin, Y bin) cell. Out-of-range Y is
        /// skipped.
        /// </summary>
        private static void RangeMapPointSingleChannel(double[] x, double[] y, int ch, int regionStart, int regionEnd, Ticks xAxis, Ticks yAxis, MapPointFlags flags, PointsBuffer buffer, ConstraintsInternal constraints)
        {
            // Flags are shared across channels, so they are cleared per channel and each channel
            // keeps its own first-in-cell samples.
            flags.ResetFlags();

            int currentLocationX = 0;

            // nextBoundaryToCheck remembers the highest bin boundary we have already determined is not within bounds.
            // Because we always eventually increment currentLocationX, and X-bins are uniform, this number is determined by currentLocationX,
            // and is only needed for an optimization.

            double nextBoundaryToCheck = double.MinValue;

            // lastBoundaryChecked is only used by the non-positive-monotony mode. When we set nextBoundaryToCheck to a new bin boundary,
            // we remember which was the immediately preceding bin boundary in lastBoundaryChecked. That way, if the actual X of this data point is lower
            // than where we thought we were (which only happens if points are out of positive monotony), we can still determine the proper currentLocationX bin.

            double lastBoundaryChecked = double.MinValue;

            var nonPositiveMonotony = constraints.NonPositiveMonotony;

            bool[] flagSet = null;

            var xBins = constraints.X.Constraint.Bins;
            
            if (nonPositiveMonotony)
            {
                // Unordered x can return to an earlier X bin. MapPointFlags only remembers the
                // latest X bin per Y row, so a full grid is used here.
                flagSet = new bool[xBins * constraints.Y.Constraint.Bins];
            }
            var getUniformX = constraints.GetFunctionForUniformXValue(x);
            var uniformX = constraints.UniformX;


            for (int i = regionStart; i < regionEnd; i++)
            {
                var currentX = uniformX ? getUniformX(i) : x[i];

                // Locate runs only when X crosses into a later bin or, unordered, drops below the
                // current bin.
                if (currentX >= nextBoundaryToCheck || currentX < lastBoundaryChecked)
                {
                    currentLocationX = xAxis.Locate(currentX);// eg. x value 1.1 will be in bin [1.0
                    nextBoundaryToCheck = xAxis.Get(currentLocationX + 1); // 2.0)
                    if (nonPositiveMonotony)
                    {
                        lastBoundaryChecked = xAxis.Get(currentLocationX);
                    }
                }

                // In ordered mode an out-of-range X bin needs no skip here, since the region
                // already limits X. Unordered data covers all indices, so it is filtered.
                if (nonPositiveMonotony && !xAxis.InRange(currentLocationX))
                {
                    continue;
                }

                var currentLocationY = yAxis.Locate(y[i]);

                if (!yAxis.InRange(currentLocationY))
                {
                    continue;
                }

                var needsAppend = false;
                if (!nonPositiveMonotony)
                {
                    if (!flags.HasFlag(currentLocationX, currentLocationY))
                    {
                        needsAppend = true;
                        flags.SetFlag(currentLocationX, currentLocationY);
                    }
                }
                else
                {
                    // Row-major over Y rows. It fits because both indexes were range-checked
                    // above.
                    var index = xBins * currentLocationY + currentLocationX;
                    if (!flagSet[index])
                    {
                        needsAppend = true;
                        flagSet[index] = true;
                    }
                }

                if (needsAppend)
                {
                    // Append ignores repeats, so an index seen by several channels counts once.
                    buffer.Append(i);
                }
            }

        }

        /// <summary>
        /// Marks samples where the line enters or leaves an X bin or a Y cell. Returns false when
        /// the channel is too short to be worth thinning.
        /// </summary>
        private static bool TrackLineSegmentSingleChannel(double[] x, double[] y, int ch, int start, int stop, Ticks xAxis, Ticks yAxis, MapPointFlags flags, PointsBuffer buffer, bool skipXBinEntryExit, ConstraintsInternal constraints)
        {
            Assert(!constraints.NonPositiveMonotony); // Should never get called in non-positive-monotony mode.

            const int Points = 2; // When we're not skipping XBin changes, we're capturing 2 points from X-bin entrance and exit.
            if (!skipXBinEntryExit)
            {
                // Fewer than 2 samples per X bin cannot be reduced, and the caller then returns
                // NoDecimation.
                if (y.Length < xAxis.Bins * Points)
                {
                    return false;
                }
            }

            flags.ResetFlags();

            // startSample is sample index of range start
            int startSample = start;

            // It is required to start adding point at the beginning because user explicitly wants lines.
            // So the only missing point is [-1]
            int curLocationX = -1;

            // Negative infinity forces Locate on the first non-NaN sample.
            double next = double.NegativeInfinity;

            // Recalc low and high values (they can be +-inf for std::log scale, limit them with 
            // Y range.
            // (Now it's done from MinMax subscale)
            double yLow = yAxis.Get(yAxis.Bins);
            double yHigh = yAxis.Get(0);

            int lastPointOutRangeIndex = startSample - 1;
            bool isCurLocationInHeight = false;
            bool isPointProcAllowed = false;

            int i;
            for (i = startSample; i < stop; i++)
            {
                if (double.IsNaN(y[i]))
                {
                    continue;
                }

                var isXBinEdgePoint = false;
                var xCurrent = constraints.UniformXValue(i, x);

                if (xCurrent >= next)
                {
                    curLocationX = xAxis.Locate(xCurrent);
                    next = xAxis.Get(curLocationX + 1);

                    // Entering a new X bin allows the sample when bin edges are kept. With edges
                    // skipped, it is allowed only while inside a Y cell.
                    isPointProcAllowed = !skipXBinEntryExit || isCurLocationInHeight;
                }

                // Check if we have to process this point.
                // This flag will be true if we are in the same *or* new X range.
                // It will be set false below only if we do not have to check neighbour points beyond X range.
                // Mostly needed for normal interpolation type
                if (!isPointProcAllowed && !skipXBinEntryExit)
                {
                    // Check the exception for the last point: it will be included if it is
                    // still in the same X range.
                    // The last condition (startSample) will affect only a case when single sample in situated.
                    isPointProcAllowed = i == stop - 1;
                    if (!isPointProcAllowed)
                    {
                        // We have to make 2 points: one before LocateX(X) will return new location,
                        // one will be after.
                        // The exception for 2 last points: it would be good to add 
                        // the next point
                        isPointProcAllowed =
                            xAxis.Locate(constraints.UniformXValue(i + 1, x)) > curLocationX;
                    }

                    if (!isPointProcAllowed && i == start)
                    {
                        // Insert initial point if the first sample doesn't fit X range:
                        // otherwise we will lose first point and strip chart will start with "delay"
                        isPointProcAllowed = true;
                    }

                    isXBinEdgePoint = isPointProcAllowed;
                }

                // Check Y range
                if (!isPointProcAllowed)
                {
                    if (isCurLocationInHeight)
                    {
                        // Inside a cell, a sample matters only once it leaves that cell's Y band.
                        isPointProcAllowed = y[i] >= yHigh || y[i] < yLow;
                    }
                    else if (y[i] < yHigh && y[i] >= yLow)
                    {
                        // Check if new point will enters Y boundaries
                        isPointProcAllowed = true;
                    }
                }

                if (isPointProcAllowed)
                {
                    int curLocationY = yAxis.Locate(y[i]);

                    // Will new points enter Y boundaries now?
                    bool lateHeight = yAxis.InRange(curLocationY);

                    // Ignore 1st and last points when interpolate from outside data (negative indices)
                    if (!isCurLocationInHeight && lateHeight || i > 0 && double.IsNaN(y[i - 1]))
                    {
                        // enter Y boundaries or NaN

                        // last to the left, output previuos sample
                        if (i > lastPointOutRangeIndex + 1 && i > 0)
                        {
                            buffer.Append(i - 1);
                        }

                        // and go within
                        buffer.Append(i);
                    }
                    else if (lateHeight)
                    {
                        //  point comes later - all points in previous while loop were out of Y boundaries
                        if (isXBinEdgePoint || !flags.HasFlag(curLocationX, curLocationY))
                        {
                            buffer.Append(i);
                        }
                    }
                    else
                    {
                        // exit from Y boundaries means we already have calculated points inside: output current one
                        buffer.Append(i);
                    }

                    if (lateHeight)
                    {
                        flags.SetFlag(curLocationX, curLocationY);
                    }


                    // Marks the last processed sample so the segment-start check above doesn't
                    // output it twice.
                    lastPointOutRangeIndex = i;

                    // update height offsets and Y boundaries
                    isCurLocationInHeight = lateHeight;
                    // The band becomes the current cell's bounds while inside, so the next sample
                    // is tested for leaving it.
                    yHigh = isCurLocationInHeight ? yAxis.Get(curLocationY + 1) : yAxis.Get(yAxis.Bins);
                    yLow = isCurLocationInHeight ? yAxis.Get(curLocationY) : yAxis.Get(0);

                    isPointProcAllowed = false;
                }
            }

            return true;

        }

        internal static DecimationResult TrackLineSegment(double[] x, IReadOnlyList<double[]> y, int len, int channels, ConstraintsInternal constraints, bool skipXBinEntryExit)
        {
            var xRegion = GetXRegion(x, len, constraints);

            // Fills in unspecified Y limits from the samples in the region, across all channels.
            constraints.Y.HandleDefaultMinAndMaxFromNonUniformData(y, xRegion.Min, xRegion.MaxExclusive, false);

            const int Points = 2; // // When we're not skipping XBin changes, we're capturing 2 points from X-bin entrance and exit.
            if (constraints.NonPositiveMonotony)
            {
                // For mode without positive monotony, take every Nth data sample and discard the others.
                // The number of points we will capture is set to approximately match what we would have desired
                // for range min max without non-positive monotony,
                // but we will NOT assign memory equal to the size of the region as we would for Range MinMax without non-positive monotony.
                // Instead we assign memory equal to the desired length. (Thus we will be increasing the memory efficiency by a factor equal to the zoom).

                int outputPointEstimate = Points * constraints.X.Constraint.Bins * constraints.Y.Constraint.Bins;
                var result = new DecimationResult();
                result.AllocateDecimatedPoints(channels, len);
                LossyDecimation(x, y, len, channels, outputPointEstimate, constraints, result);
                return result;

            }

            var xAxis = Ticks.Create(constraints.X);
            var yAxis = Ticks.Create(constraints.Y);
            var mapPointFlags = new MapPointFlags(constraints.Y.Constraint.Bins);
            // A single mask shared by all channels, so the result keeps the union of every
            // channel's kept indices.
            var buffer = new PointsBuffer(len, channels);

            for (int ch = 0; ch < channels; ch++)
            {
                // Channels in y must be at least as long as len, since indices up to the region
                // end are read.
                var trackLineSegmentSingleChannel = TrackLineSegmentSingleChannel(x, y[ch], ch, xRegion.Min, xRegion.MaxExclusive, xAxis, yAxis, mapPointFlags, buffer, skipXBinEntryExit, constraints);
                if (!trackLineSegmentSingleChannel)
                {
                    return DecimationResult.NoDecimation;
                }
            }

            return buffer.GetData(constraints, xRegion, x, y);

        }

        private static void ApplyRegionToResult(DecimationResult result, DecimationRegion region)
        {
            // The caller uses these to know which index window the result refers to.
            result.IndexOfMinIfWindowed = region.Min;
            result.IndexOfMaxIfWindowedExclusive = region.MaxExclusive;
        }

        abstract class Ticks
        {
            protected double _min;
            protected double[] _ticks;

            protected Ticks(double min, int bins)
            {
                _min = min;
                Bins = bins;
                // bins+1 ticks: tick i is the lower edge of bin i, and tick Bins is the upper
                // edge.
                _ticks = new double[bins + 1];
            }

            public int Bins { get; private set; }

            public double Get(int i) 
            {
                // Out-of-range queries return infinities, so Get(Bins+1) or Get(-1) stay valid
                // boundaries.
                if (i > Bins) return double.PositiveInfinity;
                if (i < 0) return double.NegativeInfinity;
                return _ticks[i];
            }

            public abstract double Width(int i);

            public virtual bool InRange(int loc)
            {
                return loc >= 0 && loc < Bins;
            }

            public abstract int Locate(double x);

            public static Ticks Create(ConstraintInternal constraint)
            {
                if(constraint.Constraint.Log)
                {
                    return new LogarithmicTicks(constraint.Constraint.Min, constraint.Constraint.Max, constraint.Constraint.Bins);
                }
                return new LinearTicks(constraint.Constraint.Min, constraint.Constraint.Max, constraint.Constraint.Bins);
            }
        }

        class LinearTicks : Ticks
        {
            private double _width;
            public LinearTicks(double min, double max, int bins) : base(min, bins)
            {
                // The assertion throws when max <= min, for example with a zero-width axis.
                Assert(max > min);
                _width = (max - min) / bins;
                for (int i = 0; i < bins; i++)
                {
                    _ticks[i] = _min + i * _width;
                }

                // The last tick is set to max exactly, so it isn't hit by rounding error from min
                // + bins*width.
                _ticks[bins] = max;
            }

            public override double Width(int i)
            {
                return _width;
            }

            public override int Locate(double x)
            {
                // For example, min 0 and width 0.5 put x=1.2 in bin floor(2.4)=2. Values outside
                // the axis give bins outside [0, Bins).
                return (int) ConstraintsInternal.BringDoubleInIntRange(Math.Floor((x - _min) / _width));
            }
        }
        class LogarithmicTicks : Ticks
        {
            private double _logWidth;
            private double _logMin;
            
            public LogarithmicTicks(double min, double max, int bins) : base(min, bins)
            {
                Assert(min > 0 && max > min);
                _logMin = Math.Log(min);
                // Bins are equal in log space. For example, min 1, max 1000 and 3 bins give ticks
                // 1, 10, 100, 1000.
                _logWidth = Math.Log(max / min) / bins;
                for (int i = 0; i <= bins; i++)
                {
                    _ticks[i] = _min * Math.Exp(i * _logWidth);
                }
            }

            public override double Width(int i)
            {
                return Get(i) * (Math.Exp(_logWidth) - 1);
            }

            public override int Locate(double x)
            {
                if (x <= 0)
                {
                    // Zero or negative X has no logarithm, so it is placed in an out-of-range bin.
                    return int.MinValue;
                }

                return (int) ConstraintsInternal.BringDoubleInIntRange(Math.Floor((Math.Log(x) - _logMin) / _logWidth));
            }
        }

        /// <summary>
        /// Per Y row, holds the last X bin in which that row was seen. It replaces a full grid,
        /// which works only while X bins increase.
        /// </summary>
        class MapPointFlags
        {
            private int _bins;
            private int[] _flags;

            public MapPointFlags(int yBins)
            {
                _bins = yBins;
                // -1 matches no real X bin, so every cell starts unflagged.
                _flags = new int[yBins];
                Std_fill_n(_flags, 0, _bins, -1);
            }

            public bool HasFlag(int xLoc, int yLoc)
            {
                return _flags[yLoc] == xLoc;
            }

            public void SetFlag(int xLoc, int yLoc)
            {
                _flags[yLoc] = xLoc;
            }

            public void ResetFlags()
            {
                Std_fill_n(_flags, 0, _bins, -1);
            }
        }

        class PointsBuffer
        {
            private bool[] _usePoint;
            private int _count;

            public PointsBuffer(int channelLength, int numChannels)
            {
                _numChannels = numChannels;
                ChannelLength = channelLength;
                _usePoint = new bool[ChannelLength];
            }

            public bool IsUsed(int xIndex)
            {
                return _usePoint[xIndex];
            }


            public void Append(int xIndex)
            {
                // _count counts distinct indices and sizes the output arrays.
                if (!_usePoint[xIndex])
                {
                    ++_count;
                    _usePoint[xIndex] = true;
                }
            }

            private readonly int _numChannels;
            public int ChannelLength { get; }

            internal DecimationResult GetData(ConstraintsInternal constraints, DecimationRegion region, double[] x, IReadOnlyList<double[]> y)
            {
                var yArr = y.ToArray();
                var xOut = new double[_count];
                var yOutRaw = new double[][] { xOut };
                var numChannels = yArr.Length;
                var yOut = Allocate2D(numChannels, _count);

                int outIndex = 0;

                // Output keeps index order, so X stays in the original order.
                for (int i = 0; i < ChannelLength; i++)
                {
                    if (_usePoint[i])
                    {
                        xOut[outIndex] = constraints.UniformXValue(i, x);
                        for (int ch = 0; ch < numChannels; ch++) yOut[ch][outIndex] = yArr[ch][i];
                        ++outIndex;
                    }
                }


                var result = new DecimationResult { Decimated = true };
                ApplyRegionToResult(result, region);

                result.DecimatedPoints = new bool[_numChannels][];
                // The shared mask becomes channel 0 and is copied to all channels.
                result.DecimatedPoints[0] = _usePoint;
                result.SetAllChannelsEqualToFirst(_numChannels);
                return result;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
public class ConstraintInternal
        {
            public ConstraintInternal(DecimationConstraint constraint)
            {
                Constraint = constraint;
            }

            public DecimationConstraint Constraint { get; private set; }

            public bool MinNotSpecified { get; set; }
            public bool MaxNotSpecified { get; set; }

            /// <summary>
            /// Next representable double above value. It turns an inclusive data maximum into an
            /// exclusive limit that still contains it.
            /// </summary>
            internal static double NextDouble(double value)
            {
                if (double.IsPositiveInfinity(value) || double.IsNegativeInfinity(value))
                {
                    return value;
                }
                if (double.IsNaN(value)) return value;
                long bits = BitConverter.DoubleToInt64Bits(value);
                long nextBits;
                if (bits >= 0)
                {
                    nextBits = bits + 1;
                }
                else if (bits == long.MinValue)
                {
                    // Negative zero steps to the smallest positive double.
                    nextBits = 1;
                }
                else
                {
                    // For negatives, lowering the raw bits moves toward zero, which is upward.
                    nextBits = bits - 1;
                }
                return BitConverter.Int64BitsToDouble(nextBits);
            }

            public void HandleDefaultMinAndMaxFromUniformData(IReadOnlyList<double> channel, ConstraintsInternal constraints, int count)
            {
                // double.MaxValue and double.MinValue are the "not specified" sentinels set in
                // DecimationConstraint.
                if (Constraint.Max == double.MaxValue)
                {
                    MaxNotSpecified = true;
                    if (constraints.UniformX)
                    {
                        Constraint.Max = constraints.X0 + constraints.Dx * (count - 1);
                    }
                    else
                    {
                        Constraint.Max = channel[channel.Count - 1];
                    }
                    // The exclusive upper limit must lie above the last sample so that sample
                    // stays in the region.
                    Constraint.Max = NextDouble(Constraint.Max);
                }

                if (Constraint.Min == double.MinValue)
                {
                    MinNotSpecified = true;
                    if (constraints.UniformX)
                    {
                        Constraint.Min = constraints.X0;
                    }
                    else
                    {
                        Constraint.Min = channel[0];
                    }
                }
            }

            public bool HandleDefaultMinAndMaxFromNonUniformData(IReadOnlyList<double[]> channels, int startIndex, int endIndex, bool checkForPositiveMonotony)
            {
                return HandleDefaultMinAndMaxFromNonUniformData(channels, startIndex, endIndex, checkForPositiveMonotony, out double? ignoredDouble);
            }

            public bool HandleDefaultMinAndMaxFromNonUniformData(IReadOnlyList<double[]> channels, int startIndex, int endIndex, bool checkForPositiveMonotony, out double? confirmedUniformXDelta)
            {
                confirmedUniformXDelta = null;
                var isPositiveMonotony = true;
                MinNotSpecified = Constraint.Min == double.MinValue;
                MaxNotSpecified = Constraint.Max == double.MaxValue;

                // Both limits given and no monotony check requested: the data need not be scanned.
                if (!(MinNotSpecified || MaxNotSpecified || checkForPositiveMonotony))
                    return isPositiveMonotony;

                if (MinNotSpecified)
                {
                    // Seeded with the opposite extreme, or the other given limit, so Math.Min and
                    // Math.Max below take the data's range.
                    Constraint.Min = MaxNotSpecified ? double.MaxValue : Constraint.Max;
                }
                if (MaxNotSpecified)
                {
                    Constraint.Max = MinNotSpecified ? double.MinValue : Constraint.Min;
                }

                var newMin = Constraint.Min;
                var newMax = Constraint.Max;

                // Uniform spacing is detected only for a single x array.
                var foundUniformX = channels.Count == 1;
                var foundNaN = false;
                var lastD = 0.0;
                var lastXVal = 0.0;

                foreach (var channel in channels)
                {
                    var firstY = double.MinValue;
                    for (var i = startIndex; i < endIndex; ++i)
                    {
                        var y = channel[i];
                        if (double.IsNaN(y))
                        {
                            foundNaN = true;
                            if (checkForPositiveMonotony)
                            {
                                isPositiveMonotony = false;
                            }
                            continue;
                        }

                        if (foundUniformX && !foundNaN)
                        {
                            var newD = y - lastXVal;
                            if (i > startIndex)
                            {
                                if (i > startIndex + 1)
                                {
                                    // The spacing holds if the step repeats or the value lies on
                                    // the line from the first sample. Once it fails, foundNaN
                                    // stays set and no delta is reported.
                                    foundNaN = lastD != newD && y != firstY + lastD * (i - startIndex);
                                }
                                else
                                {
                                    lastD = newD;
                                }
                            }
                            else
                            {
                                firstY = y;
                            }
                            lastXVal = y;
                        }

                        if (MinNotSpecified)
                        {
                            newMin = Math.Min(newMin, y);
                        }
                        if (MaxNotSpecified)
                        {
                            newMax = Math.Max(newMax, y);
                        }

                        // Any decrease marks the data unordered. NaN has already cleared this flag
                        // above.
                        if (isPositiveMonotony && checkForPositiveMonotony && i > startIndex && y < channel[i - 1])
                        {
                            isPositiveMonotony = false;
                        }
                    }
                }

                if (foundUniformX && !foundNaN)
                {
                    confirmedUniformXDelta = lastD;
                }

                if (MaxNotSpecified)
                {
                    // Only a computed maximum is nudged up. A maximum given by the caller stays
                    // exclusive as given.
                    newMax = NextDouble(newMax);
                }

                Constraint.Min = newMin;
                Constraint.Max = newMax;

                return isPositiveMonotony;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public class ConstraintsInternal
        {
            public ConstraintsInternal(DecimationConstraints constraints)
            {
                Constraints = constraints;
                X = new ConstraintInternal(constraints.X);
                Y = new ConstraintInternal(constraints.Y);
            }

            public bool NonPositiveMonotony { get; set; }

            public DecimationConstraints Constraints { get; private set; }
            public ConstraintInternal X { get; private set; }
            public ConstraintInternal Y { get; private set; }

            public bool UniformX { get; private set; }
            public double X0 { get; private set; }
            public double Dx { get; private set; }

            public void SetUniformX(double x0, double dx)
            {
                UniformX = true;
                X0 = x0;
                Dx = dx;
            }

            public Func<int, double> GetFunctionForUniformXValue(double[] x)
            {
                // The delegate is built once per call, so the per-sample loop doesn't test
                // UniformX.
                return UniformX ? (Func<int, double>)(i => X0 + Dx * i) : (i => x[i]);
            }

            public double UniformXValue(int i, double[] x)
            {
                return UniformX ? X0 + Dx * i : x[i];
            }

            // used when uniform x and at least one of the x limits is specified.
            internal DecimationRegion GetStartEndUniformX(int len)
            {
                // The index is ceil((limit - X0)/Dx), clamped to [0, len]. For example, X0=0,
                // Dx=0.5 and Min=1.2 give index 3.
                int firstIndex = FindIndex(len, X.Constraint.Min, x => Convert.ToInt32(BringDoubleInIntRange((Math.Ceiling(x)))));
                int lastIndex = FindIndex(len, X.Constraint.Max, x => Convert.ToInt32(BringDoubleInIntRange((Math.Ceiling(x)))));
                return new DecimationRegion(firstIndex, lastIndex);
            }

            public static double BringDoubleInIntRange(double intAsDouble)
            {
                // Clamps before any cast to int, because out-of-range doubles don't convert
                // meaningfully.
                return Math.Max(Math.Min(intAsDouble, int.MaxValue), int.MinValue);
            }

            private int FindIndex(int len, double limit, Func<double, int> floorOrCeiling)
            {
                var estimate = floorOrCeiling((limit - X0) / Dx);
                return Math.Min(len, Math.Max(0, estimate));
            }
        }

        private static double[] Resize(double[] x, int newLen)
        {
            Array.Resize(ref x, newLen);
            return x;
        }

        internal static double[][] Allocate2D(int first, int second)
        {
            var result = new double[first][];
            for (int i = 0; i < first; i++)
            {
                result[i] = new double[second];
            }

            return result;
        }

        static void Fill2D(double[][] x, int first, int second, double val)
        {
            for (int i = 0; i < first; i++)
            {
                Fill(x[i], 0, second, val);
            }
        }

        static void Fill(IList<double> x, int start, int end, double val)
        {
            for (int i = start; i < end; i++)
            {
                x[i] = val;
            }
        }


        static int InitSize(int xBins, int yBins)
        {
            // 5% of the grid's cell count, at least 100.
            return (int) ConstraintsInternal.BringDoubleInIntRange(Math.Max(100, xBins * yBins * 0.05));
        }

        static int ExtendSize(int oldSize)
        {
            return oldSize * 8;
        }

        internal static DecimationResult RangeMapPoint(double[] x, IReadOnlyList<double[]> y, int len, int channels, ConstraintsInternal constraints)
        {

            var xRegion = GetXRegion(x, len, constraints);

            // Four or fewer samples per X bin are drawn without thinning.
            if (xRegion.Length <= 4 * constraints.X.Constraint.Bins)
            {
                // Not enough points in region for region map to care about.
                return DecimationResult.NoDecimation;
            }

            if (constraints.Y.Constraint.Min == constraints.Y.Constraint.Max)
            {
                // Region map is a single band. We need all the points in this band.
                var buffer = new PointsBuffer(len, channels);
                for (var i = xRegion.Min; i < xRegion.MaxExclusive; i++)
                {
                    buffer.Append(i);
                }

                return buffer.GetData(constraints, xRegion, x, y);
            }

            // Fills in unspecified Y limits from the samples in the region before the Y ticks are
            // built.
            constraints.Y.HandleDefaultMinAndMaxFromNonUniformData(y, xRegion.Min, xRegion.MaxExclusive, false);

            // When MapPoint called after MinMax, constraints.Y.Min and constraints.Y.Max have been adjusted to new values.
            // We will subsequently assume that the min and max specified in x.Constraints and y.Constraints
            // describe the ranges of points that could persist after some data decimation.
            // That means that we expect data points will reach at least as far as the minimal and maximal points
            // in x.Constraints.Min, x.Constraints.Max, y.Constraints.Min, y.Constraints.Max.
            // (And we expect that this is the state we have right now.)

            var xTicks = Ticks.Create(constraints.X);
            var yTicks = Ticks.Create(constraints.Y);
            var pointsBuffer = new PointsBuffer(len, channels);
            var flags = new MapPointFlags(constraints.Y.Constraint.Bins);

            for (var ch = 0; ch < channels; ch++)
            {
                RangeMapPointSingleChannel(x, y[ch], ch, xRegion.Min, xRegion.MaxExclusive, xTicks, yTicks, flags, pointsBuffer, constraints);
            }

            return pointsBuffer.GetData(constraints, xRegion, x, y);


        }

    }

    public class DecimationConstraint
    {
        /// <summary>
        /// MinValue and MaxValue mean "not specified". They are replaced by data limits during
        /// decimation.
        /// </summary>
        public double Min { get; set; } = double.MinValue;
        public double Max { get; set; } = double.MaxValue;
        public bool Log { get; set; }
        /// <summary>
        /// Number of grid cells along this axis. It must be positive to build ticks.
        /// </summary>
        public int Bins { get; set; }

    }

    public class DecimationConstraints
    {
        public DecimationConstraint X { get; } = new DecimationConstraint();
        public DecimationConstraint Y { get; } = new DecimationConstraint();
        public bool ShowLines { get; set; }
        public bool ShowPoints { get; set; }
    }

}
