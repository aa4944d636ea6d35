using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace NationalInstruments.Skyline.TDMReader.Decimation
{
    /// <summary>
    /// Result of decimation performed on a buffer.
    /// </summary>
    public class DecimationResult
    {
        /// <summary>
        /// Can be used instead of allocating a new <see cref="DecimationResult"/> when no decimation was done or needed.
        /// </summary>
        public static readonly DecimationResult NoDecimation = new DecimationResult(true);

        private bool _readOnly = false;
        private bool _decimated = false;
        private bool[][] _decimatedPoints = null;
        private bool _lossyDecimation = false;
        private int? _indexOfMinIfWindowed = null;
        private int? _indexOfMaxIfWindowedExclusive = null;
        private int? _decimatedPointCount = null;

        /// <summary>
        /// Create a <see cref="DecimationResult"/>.
        /// </summary>
        public DecimationResult()
        {
        }

        /// <summary>
        /// Create a read-only <see cref="DecimationResult"/>. This is done to save space when we don't need to create a new instance.
        /// </summary>
        /// <param name="readOnly">Whether this decimation result is read-only or not.</param>
        private DecimationResult(bool readOnly)
        {
            // The flag is always set to true here regardless of the argument, because this
            // constructor exists only to build read-only instances.
            _readOnly = true;
        }

        /// <summary>
        /// Every setter calls this first, so the shared NoDecimation instance cannot be altered by
        /// a caller that forgot to allocate its own result.
        /// </summary>
        private void CheckReadOnlyThrow()
        {
            if (_readOnly)
            {
                throw new InvalidOperationException("Cannot update decimation result");
            }
        }

        /// <summary>
        /// Apply this decimation result to the raw X and Y data.
        /// </summary>
        /// <param name="rawX">The raw X buffer. May be null (e.g. for a waveform/absolute time).</param>
        /// <param name="rawY">The raw Y buffer(s) corresponding to the X buffer.</param>
        /// <param name="channels">The number of Y channels. Equal to the length of <paramref name="rawY"/> and the second dimension of <see cref="DecimatedPoints"/>.</param>
        /// <param name="constraints">The constraints for the decimation.</param>
        /// <param name="xOut">The decimated X buffer, or null if <paramref name="rawX"/> was null.</param>
        /// <param name="yOut">The decimated Y buffer(s), corresponding to the returned X buffer.</param>
        public void ApplyResultToData(double[] rawX, IReadOnlyList<double[]> rawY, int channels, DecimationConstraints constraints, out double[] xOut, out double[][] yOut)
        {
            xOut = null;
            yOut = null;
            // Reading the count here caches it, so DecimatedPoints must be fully set before this
            // call; later edits to the flags will not change the cached count.
            int decimatedCount = DecimatedPointCount;
            xOut = new double[decimatedCount];
            yOut = new double[channels][];
            for (int y = 0; y < channels; y++)
            {
                yOut[y] = new double[decimatedCount];
            }

            // With no kept points the outputs stay as empty arrays and DecimatedPoints is never
            // read, so a null DecimatedPoints is fine here.
            if (decimatedCount > 0)
            {
                bool[][] decimatedPoints = DecimatedPoints;
                int rawPointCount = rawY[0].Length;
                // The X cursor sits in the slot after the last Y channel, so decimatedPointIndex
                // holds one counter per channel plus one for X.
                int xIndex = channels;
                int[] decimatedPointIndex = new int[channels + 1];
                // On a log X axis an index of zero cannot be plotted, so generated X values start
                // at 1. For example, raw index 0 becomes X = 1.
                int log = (constraints?.X?.Log ?? false) ? 1 : 0;
                for (int p = 0; p < rawPointCount; p++)
                {
                    for (int pc = 0; pc < channels; pc++)
                    {
                        if (decimatedPoints[pc][p])
                        {
                            yOut[pc][decimatedPointIndex[pc]] = rawY[pc][p];
                            decimatedPointIndex[pc]++;
                        }
                    }
                    // X follows channel 0's flags only, so X lines up with the Y output only when
                    // every channel keeps the same points, as SetAllChannelsEqualToFirst ensures.
                    if (decimatedPoints[0][p])
                    {
                        // Without an X buffer the raw point index serves as X, shifted by one when
                        // the axis is logarithmic.
                        xOut[decimatedPointIndex[xIndex]] = rawX == null
                            ? p + log
                            : rawX[p];
                        decimatedPointIndex[xIndex]++;
                    }
                }
            }
        }

        /// <summary>
        /// Whether or not this buffer has been decimated.
        /// </summary>
        public bool Decimated
        {
            get { return _decimated; }
            set
            {
                CheckReadOnlyThrow();
                _decimated = value;
            }
        }

        /// <summary>
        /// A 2D array of size [number of channels, number of datapoints] that indicates whether the corresponding datapoint should be included in the decimated output.
        /// </summary>
        [SuppressMessage("Performance", "CA1819:Properties should not return arrays", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public bool[][] DecimatedPoints
        {
            get { return _decimatedPoints; }
            set
            {
                CheckReadOnlyThrow();
                _decimatedPoints = value;
            }
        }

        /// <summary>
        /// Allocate all the <see cref="DecimatedPoints"/> given the channel count and the length of each channel's buffer (all channels should be the same length).
        /// </summary>
        /// <param name="channels">The channel count.</param>
        /// <param name="len">The length of each channel buffer.</param>
        public void AllocateDecimatedPoints(int channels, int len)
        {
            // This writes the field directly and so skips the read-only check; it also does not
            // clear a count cached earlier.
            _decimatedPoints = new bool[channels][];
            for (int c = 0; c < channels; c++)
            {
                _decimatedPoints[c] = new bool[len];
            } 
        }
        
        /// <summary>
        /// After <see cref="AllocateDecimatedPoints"/> and setting the <see cref="DecimatedPoints"/> for channel 0, set all other channels equal to the first.
        /// </summary>
        /// <param name="channels">The channel count.</param>
        public void SetAllChannelsEqualToFirst(int channels)
        {
            for (int c = 1; c < channels; c++)
            {
                // Every channel gets the same array reference, so a later write to any channel's
                // flags changes all of them.
                DecimatedPoints[c] = DecimatedPoints[0];
            }
        }

        /// <summary>
        /// The length of data after decimation. This is computed from the length of the first buffer in <see cref="DecimatedPoints"/>.
        /// </summary>
        public int DecimatedPointCount
        {
            get
            {
                // The count is computed once from channel 0 and cached. For example, flags {true,
                // false, true, true} give 3.
                if (!_decimatedPointCount.HasValue)
                {
                    int pointCount = 0;
                    if (_decimatedPoints != null)
                    {
                        // When the outer array is non-null, at least one channel must exist, or
                        // indexing channel 0 throws.
                        int len = _decimatedPoints[0].Length;
                        for (int p = 0; p < len; p++)
                        {
                            if (_decimatedPoints[0][p])
                            {
                                pointCount++;
                            }
                        }
                    }
                    _decimatedPointCount = pointCount;
                }
                return _decimatedPointCount.Value;
            }
        }

        /// <summary>
        /// True if the decimation was lossy. Lossy decimation includes only the datapoints where the minimum and maximum occurred, plus the first and last datapoints in each region. False otherwise.
        /// </summary>
        public bool LossyDecimation
        {
            get { return _lossyDecimation; }
            set
            {
                CheckReadOnlyThrow();
                _lossyDecimation = value;
            }
        }

        /// <summary>
        /// The index of the min; only filled if the buffer is windowed.
        /// </summary>
        public int? IndexOfMinIfWindowed
        {
            get { return _indexOfMinIfWindowed; }
            set
            {
                CheckReadOnlyThrow();
                _indexOfMinIfWindowed = value;
            }
        }

        /// <summary>
        /// The exclusive index of the max; only filled if the buffer is windowed. (E.g. if the max is at the last index of a buffer, this will be equal to the length of the buffer. That way, a [minIndex, maxIndex) loop will catch all the indices.)
        /// </summary>
        public int? IndexOfMaxIfWindowedExclusive
        {
            get { return _indexOfMaxIfWindowedExclusive; }
            set
            {
                CheckReadOnlyThrow();
                _indexOfMaxIfWindowedExclusive = value;
            }
        }
    }
}
