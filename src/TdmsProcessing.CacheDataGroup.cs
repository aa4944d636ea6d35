/*
 * Reduces the channels of one XY grouping to what a data window asks for: decimated to a bin
 * count, cut to an X or index range, or both. Y channels come first in the list, and an optional X
 * channel is the last entry. DoDecimation is the main path. It aligns channel lengths, converts
 * timestamp and string channels to doubles through OffsetTime and StringDecimation, runs
 * DecimateWaveform, then converts the kept points back and adds an index X channel where one is
 * missing. When nothing was decimated, HandleXMinAndMax applies the window as plain index bounds
 * through CalculateIndexMinMax and GetSubset. The window and constraints objects are changed along
 * the way (filled defaults, parsed string bounds, offsets shifted into local index space), so the
 * order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Skyline.FileFetcherUtilities;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;

namespace NationalInstruments.Skyline.TDMReader
{
    public partial class TdmsProcessing : IDisposable
    {
        internal partial class CacheDataGroup
        {
            #region private  and internal methods
            /// <summary>
            /// Works on allChannels in place. When hasX is true the X channel is the last entry,
            /// and each entry's TimeData, StringData or DoubleData is replaced by its decimated or
            /// windowed version. groupingOutput receives the length-mismatch warning and any X
            /// output that is dropped or created here. When subset is given, its OffsetStart is
            /// added back to local index values so returned X indices match positions in the full
            /// channel.
            /// </summary>
            private void DoDecimation(DataWindow window, Decimation.DecimationConstraints constraints,
                XYDataInternal groupingOutput, List<ChannelAndOutput> allChannels, bool hasX, DataSubset subset)
            {
                // X decimation counts as requested only when Decimatex is non-null and non-zero; a
                // null window means no decimation.
                var decimateX = !(window?.Decimatex == null || window.Decimatex == 0);
                var ignoreX = window?.IgnoreXforDecimation == true;
                // When X decimation is asked to ignore X, the X channel (always the last entry) is
                // removed first and hasX is cleared, so decimation runs against point indices and
                // later code treats the group as having no X.
                var removeX = decimateX && hasX && ignoreX;
                if (removeX)
                {
                    hasX = false;
                    allChannels.RemoveAt(allChannels.Count - 1);
                    groupingOutput.X = null;
                }

                var decimated = false;
                double[] x = null;
                ChannelAndOutput xAndOutput = null;

                var numChannels = allChannels.Count;
                var channelsHaveDifferentLengths = false;
                if (hasX)
                {

                    xAndOutput = allChannels.Last();

                    // Are the channels different lengths?
                    var anyChannelHasDifferentLength = false;
                    // Each Y channel is compared against the X length, and minLength tracks the
                    // shortest of all of them. Example: X of 100 points with Y channels of 100 and
                    // 80 gives minLength 80 and flags a mismatch.
                    var firstLength = GetChannelCount(xAndOutput);
                    var minLength = firstLength;
                    for (var i = 0; i < numChannels - 1; i++)
                    {
                        var thisChannelLength = GetChannelCount(allChannels[i]);
                        minLength = Math.Min(minLength, thisChannelLength);
                        if (firstLength != thisChannelLength)
                        {
                            anyChannelHasDifferentLength = true;
                        }
                    }

                    if (anyChannelHasDifferentLength)
                    {
                        // A mismatch is added to the output as an exception entry and processing
                        // continues. Every channel, X included, is passed to TruncateChannels with
                        // 0 and the shortest length so X and Y pair point for point, and each is
                        // marked lossy because points were dropped.
                        groupingOutput.AddException(new MessageBus.SkylineException(
                            new MessageBus.Error(TDMReaderErrorCodes.XAndYDifferentLengths)));
                        for (var i = 0; i < numChannels; i++)
                        {
                            TruncateChannels(allChannels[i], 0, minLength);

                            allChannels[i].Data.LossyDecimation = true;
                        }

                        // Kept so that every later AddDecimationInfo call reports lossy output,
                        // even when the decimator itself lost nothing.
                        channelsHaveDifferentLengths = true;
                    }
                }

                var haveStringWindow = window != null &&
                                       (!string.IsNullOrEmpty(window.XminStringData) ||
                                        !string.IsNullOrEmpty(window.XmaxStringData));
                // Time handling below only applies when the X channel carries timestamps.
                var hasTime = hasX && xAndOutput.TimeData != null;
                if (window != null)
                {
                    // Decimate timestamps and strings to convert them to numbers and also to
                    // mark which are to be shown by the decimation function.
                    if (decimateX || (hasTime && haveStringWindow))
                    {
                        // True when both numeric X bounds are null but a string bound exists.
                        // ConvertBetweenTimeAndDouble writes the parsed string bounds into
                        // window.Xmin and Xmax, and the finally block uses this flag to restore
                        // the window afterwards.
                        var windowMinAndMaxWereNull = window.Xmin == null &&
                                                      window.Xmax == null &&
                                                      (!string.IsNullOrEmpty(window.XminStringData) ||
                                                       !string.IsNullOrEmpty(window.XmaxStringData));
                        try
                        {
                            // Timestamp channels get a numeric copy in DoubleData, and string
                            // bounds on the X channel are written as numbers into both constraints
                            // and window. The returned converters are indexed by channel position
                            // and are needed later to turn decimated numbers back into timestamps.
                            var timestampDecimation = ConvertBetweenTimeAndDouble(allChannels,
                                constraints, window, hasX);
                            if (hasX)
                            {
                                // Read after the conversion, so a timestamp X is seen in its
                                // numeric form.
                                x = xAndOutput.DoubleData;
                            }

                            // Any string channels are decimated here.
                            var stringDecimation = ConvertBetweenStringAndDouble(allChannels,
                                constraints, window, hasX);

                            List<double[]> yChannels;
                            double[] decimatedX;
                            double[][] ydecimated;

                            // yChannels leaves out the trailing X channel and holds the same array
                            // references as allChannels, so its positions match allChannels until
                            // all-null channels are removed below.
                            yChannels = allChannels
                                .Take(numChannels - (hasX ? 1 : 0))
                                .Select(channel => channel.DoubleData).ToList();

                            var allNullChannelsBefore = new int[allChannels.Count];
                            var offset = 0;

                            var constTypeString = TdmsDataTypeToString(Tdms.TdmsDataType.String);
                            var allNullChannelIndices = new List<int>();
                            if (decimateX)
                            {
                                // If we are not doing an index window, then these null lists
                                // must be ignored in the decimation, even though the string lists decimated
                                // fine (this is how new strings not on disk are handled).
                                for (var i = 0; i < yChannels.Count; i++)
                                {
                                    var thisChannelIsAllNull =
                                        allChannels[i].DoubleData == null ||
                                        !(allChannels[i].DoubleData.Any());

                                    // allNullChannelsBefore maps a position in the shortened
                                    // yChannels list to the number of removed channels before it,
                                    // so adding the two gives the allChannels index. Example:
                                    // channels A, empty B and C leave entries [0, 1], so yChannels
                                    // position 1 (C) maps back to index 2.
                                    allNullChannelsBefore[i - offset] = offset;
                                    if (thisChannelIsAllNull)
                                    {
                                        offset++;
                                        allNullChannelIndices.Add(i);
                                    }
                                }

                                // Removing from the highest index down keeps the lower indices
                                // that are still to be removed pointing at the right entries.
                                allNullChannelIndices.Reverse();
                                foreach (var channelToRemove in allNullChannelIndices)
                                {
                                    yChannels.RemoveAt(channelToRemove);
                                }
                            }

                            // The numeric decimator is used only when X decimation is requested
                            // and there is either no X channel (the index stands in for X) or an X
                            // channel that has numeric data and is not string-typed.
                            bool shouldWeDoTheOldSortOfDecimation = decimateX &&
                                                                    (!hasX || (xAndOutput.DoubleData != null &&
                                                                              (xAndOutput.Channel.TdmsDataType !=
                                                                               Tdms.TdmsDataType.String)));

                            bool lossyDecimation;
                            // DecimateWaveform may shift constraints by the subset offset. It
                            // returns false when nothing counts as decimated, and then the later
                            // branches handle the window instead.
                            if (shouldWeDoTheOldSortOfDecimation &&
                                DecimateWaveform(x, yChannels, window, constraints, subset,
                                    out decimatedX, out ydecimated, out lossyDecimation))
                            {
                                decimated = true;
                                if (subset != null)
                                {
                                    if (!hasX)
                                    {
                                        if (!ignoreX)
                                        {
                                            // We need to add in the offset in the x decimated values.
                                            for (var i = 0; i < decimatedX.Length; i++)
                                            {
                                                // With no X channel the decimator worked on local
                                                // indices, so OffsetStart turns them back into
                                                // positions in the full channel. Example: local
                                                // index 5 with OffsetStart 1000 becomes 1005. When X
                                                // is ignored the local indices are returned as they
                                                // are.
                                                decimatedX[i] += subset.OffsetStart;
                                            }
                                        }
                                    }
                                }

                                for (var i = 0; i < yChannels.Count; i++)
                                {
                                    // Recovers the allChannels index of this y position by adding
                                    // the number of all-null channels removed before it.
                                    var decimatedIndex = i + allNullChannelsBefore[i];

                                    // Only do the y decimation for the string lists if we are not doing
                                    // index windowing.
                                    USI.tUsiTime[] yTimeDecimatedResult = null;
                                    string[] yStringDecimatedResult = null;
                                    if (allChannels[decimatedIndex].TimeData != null)
                                    {
                                        // The converter built for this same channel maps the kept
                                        // numbers back to timestamps. The numeric copy is then
                                        // cleared so only the timestamp form is returned.
                                        timestampDecimation[decimatedIndex].FromDoubleToTime(
                                            ydecimated[i],
                                            out yTimeDecimatedResult);
                                        ydecimated[i] = null;
                                    }

                                    if (allChannels[decimatedIndex].StringData != null)
                                    {
                                        // Same round trip for string channels: the
                                        // StringDecimation built for this channel turns the kept
                                        // numbers back into strings, and the numeric copy is
                                        // dropped.
                                        stringDecimation[decimatedIndex].FromDoubleToString(
                                            ydecimated[i],
                                            out yStringDecimatedResult);
                                        ydecimated[i] = null;
                                    }

                                    // yChannels[i] still holds the undecimated array here, so its
                                    // length is the length before decimation.
                                    AddDecimationInfo(allChannels[decimatedIndex].Data, yChannels[i].Length,
                                        lossyDecimation || channelsHaveDifferentLengths);

                                    // ydecimated is indexed by y position i.
                                    allChannels[decimatedIndex].DoubleData =
                                        ydecimated != null ? ydecimated[i] : null;
                                    // TimeData and StringData are always overwritten, so a plain
                                    // numeric channel ends with both null and only DoubleData set.
                                    allChannels[decimatedIndex].TimeData = yTimeDecimatedResult;
                                    allChannels[decimatedIndex].StringData =
                                        yStringDecimatedResult;
                                }
                                
                                USI.tUsiTime[] xTimeDecimatedResult = null;
                                if (hasX)
                                {
                                    // Now the x channel.
                                    if (xAndOutput.TimeData != null)
                                    {
                                        // The X converter is the last entry because the X channel
                                        // is the last channel.
                                        timestampDecimation.Last()
                                            .FromDoubleToTime(decimatedX, out xTimeDecimatedResult);
                                        decimatedX = null;
                                    }

                                    xAndOutput.TimeData = xTimeDecimatedResult;
                                    xAndOutput.DoubleData = decimatedX;
                                    // x still holds the undecimated X array, so its length is the
                                    // X length before decimation.
                                    AddDecimationInfo(xAndOutput.Data, x.Length,
                                        lossyDecimation || channelsHaveDifferentLengths);
                                }
                                else
                                {
                                    // With no X channel, the decimated index values become a new
                                    // double-typed X output. It is appended to allChannels so it
                                    // sits last, like a real X channel. Its undecimated length
                                    // comes from the first remaining y channel.
                                    groupingOutput.X = new OneChannelDataInternal()
                                    {
                                        DataType =
                                            TdmsDataTypeToString(Tdms.TdmsDataType
                                                .DoubleFloat)
                                    };

                                    AddDecimationInfo(groupingOutput.X, yChannels.First().Length,
                                        lossyDecimation || channelsHaveDifferentLengths);
                                    allChannels.Add(new ChannelAndOutput()
                                    {
                                        Data = groupingOutput.X,
                                        TimeData = xTimeDecimatedResult,
                                        DoubleData = decimatedX
                                    });
                                }
                            }
                            else if (!shouldWeDoTheOldSortOfDecimation && hasTime && haveStringWindow)
                            {
                                // Take care of the special case if by string that Xmin and Xmax
                                // have been set to the the same element.

                                var subsetForTimes = new DataSubset();
                                // Without numeric decimation, a timestamp X with string bounds is
                                // cut by index. CalculateGivenX works on the numeric X values of
                                // the last channel against the bounds set during conversion. Only
                                // a positive-monotonic result with an offset is applied, and it
                                // keeps indices from OffsetStart up to but not including Max.
                                subsetForTimes.CalculateGivenX(allChannels.Last().DoubleData, constraints);
                                if (subsetForTimes.HasOffset && subsetForTimes.PositiveMonotonic)
                                {
                                    SubsetAllChannels(allChannels, subsetForTimes.OffsetStart,
                                        subsetForTimes.Max);
                                }
                            }

                            // We didn't do decimation in this case, and haven't deleted the x channel.
                            // We only keep the x channel is for time channels, in which case we need it
                            // in string format.
                            if (!decimated)
                            {
                                // Clears the numeric copies made by the converters so time and
                                // string channels go back out in their own form. Plain numeric
                                // channels keep DoubleData. No X channel was appended on this
                                // path, so numChannels still covers every entry.
                                for (var i = 0; i < numChannels; i++)
                                {
                                    if (allChannels[i].TimeData != null)
                                        allChannels[i].DoubleData = null;
                                    if (allChannels[i].StringData != null)
                                        allChannels[i].DoubleData = null;
                                }
                            }

                        }
                        finally
                        {
                            // The length calculations are wrong if we do this after
                            // DoDecimation, since the length calculations assume that
                            // this is not set.
                            if (windowMinAndMaxWereNull)
                            {
                                // Both numeric bounds were null on entry, so clearing both
                                // restores the state the window had before the conversion.
                                window.Xmin = null;
                                window.Xmax = null;
                            }
                        }
                    }
                }

                // Runs on every call, but it returns at once when decimation already applied the
                // window, so index windowing happens only on the non-decimated path.
                HandleXMinAndMax(window, allChannels, hasX, decimated, subset, groupingOutput);
            }

            /// <summary>
            /// Maps a missing maximum to double.MaxValue so comparisons need no null checks.
            /// CalculateIndexMinMax reads that value as no upper limit.
            /// </summary>
            private static double GetNonNullMaxValue(double? value)
            {
                return value.GetValueOrDefault(double.MaxValue);
            }

            /// <summary>
            /// double.MinValue is the most negative double, not the smallest positive one, so a
            /// missing minimum becomes an open lower limit.
            /// </summary>
            private static double GetNonNullMinValue(double? value)
            {
                return value.GetValueOrDefault(double.MinValue);
            }

            /// <summary>
            /// Applies the window as index bounds when decimation did not already do so. With an X
            /// channel it acts only when the window has a Sort value; without one it always applies
            /// the bounds.
            /// </summary>
            private static void HandleXMinAndMax(DataWindow windowParameter,
                List<ChannelAndOutput> allChannels, bool hasX, bool decimated, DataSubset subset, XYDataInternal groupingOutput)
            {
                if (windowParameter == null)
                {
                    return;
                }

                if (decimated)
                {
                    return;
                }

                if (hasX)
                {
                    if (string.IsNullOrEmpty(windowParameter?.Sort))
                    {
                        return;
                    }
                }

                int xMin, xMax;
                // False means the window is open on both sides or covers every index, and the data
                // is left untouched.
                if (!CalculateIndexMinMax(windowParameter, subset, out xMin, out xMax))
                {
                    return;
                }

                SubsetAllChannels(allChannels, xMin, xMax);

                // Only when X decimation was requested, the window starts after index 0 and X is
                // not ignored: an index X channel is built for the kept range so the returned
                // points keep their positions.
                if (!(windowParameter.Decimatex == null || windowParameter.Decimatex == 0))
                {
                    if (xMin != 0)
                    {
                        if (windowParameter?.IgnoreXforDecimation != true)
                        {
                            // There is no X channel if it decimates it doesn't return the indices.
                            // Since we might touch on parts of the data set that aren't using the user's
                            // X window, we need to trim such elements.

                            // This is likely needed when they haven't bounded Xmin as well.
                            // But it is ok in that case since the X data is already truncated
                            // and we were going to return that decimated anyway,
                            // since LengthOfWholeFile was claiming that there was less X data anyway.

                            var lengthOfData = allChannels.First().Data.UndecimatedLength;

                            // Example: UndecimatedLength 1000, xMin 100 and xMax 500 give
                            // lenToReturn 400 and an X running from 100 to 499. A window that
                            // starts past the data gives length 0 instead of a negative length.
                            lengthOfData = Math.Min(lengthOfData, xMax);
                            var lenToReturn = lengthOfData - xMin;
                            if (lenToReturn < 0)
                            {
                                lenToReturn = 0;
                            }

                            CreateSyntheticX(allChannels, groupingOutput, xMin, lenToReturn);
                        }
                    }
                }
            }

            /// <summary>
            /// Installs a new X output on groupingOutput and appends a matching entry to
            /// allChannels, keeping the rule that X is last. The undecimated length is assigned
            /// inside the SimulatedTdmsChannel argument, as the combined length of whichever arrays
            /// were given, so the output and the simulated channel get the same value.
            /// </summary>
            private static ChannelAndOutput CreateSyntheticX(List<ChannelAndOutput> allChannels,
                XYDataInternal groupingOutput, USI.tUsiTime[] xTime, double[] xDouble,
                Tdms.TdmsDataType type)
            {
                groupingOutput.X = new OneChannelDataInternal()
                    {DataType = TdmsDataTypeToString(type)};

                var xChannel = new ChannelAndOutput()
                {
                    Data = groupingOutput.X,
                    TimeData = xTime,
                    DoubleData = xDouble,
                    Channel = new SimulatedTdmsChannel(type,
                        groupingOutput.X.UndecimatedLength = (xTime != null ? xTime.Length : 0) +
                                                             (xDouble != null ? xDouble.Length : 0)),
                };
                allChannels.Add(xChannel);
                return xChannel;
            }

            private static void CreateSyntheticX(List<ChannelAndOutput> allChannels,
                XYDataInternal groupingOutput, int startOffset, int len)
            {
                // Fills consecutive indices starting at startOffset. Example: startOffset 100 and
                // len 3 give 100, 101, 102. A len of 0 gives an empty X.
                var x = new double[len];

                var val = startOffset;
                for (var i = 0; i < len; i++)
                {
                    x[i] = val;
                    val++;
                }

                CreateSyntheticX(allChannels, groupingOutput, null, x,
                    Tdms.TdmsDataType.DoubleFloat);
            }

            /// <summary>
            /// Applies the same index range to all three representations of each channel so X and Y
            /// stay aligned. Representations that are null stay null.
            /// </summary>
            private static void SubsetAllChannels(List<ChannelAndOutput> allChannels, int xMin,
                int xMax)
            {
                foreach (var channelAndOutput in allChannels)
                {
                    channelAndOutput.TimeData =
                        GetSubset(channelAndOutput.TimeData, xMin, xMax);
                    channelAndOutput.StringData =
                        GetSubset(channelAndOutput.StringData, xMin, xMax);
                    channelAndOutput.DoubleData =
                        GetSubset(channelAndOutput.DoubleData, xMin, xMax);
                }
            }

            /// <summary>
            /// Copies indices from xMin up to but not including the smaller of xMax and the array
            /// length. Example: length 10, xMin 3 and xMax 7 return elements 3 to 6. An xMin of 12
            /// or a negative xMin returns an empty array. Null input is returned as null, so an
            /// absent representation stays absent.
            /// </summary>
            private static T[] GetSubset<T>(T[] input, int xMin, int xMax)
            {
                if (input == null)
                {
                    return input;
                }

                var len = input.Length;
                if (xMin >= len || xMin < 0)
                {
                    return Array.Empty<T>();
                }

                var newlen = Math.Min(len, xMax) - xMin;
                if (newlen <= 0)
                {
                    return Array.Empty<T>();
                }

                var output = new T[newlen];
                for (var i = 0; i < newlen; i++)
                {
                    output[i] = input[i + xMin];
                }

                return output;
            }

            /// <summary>
            /// Turns the window's X bounds into a half-open index range relative to the loaded data
            /// by subtracting the subset offset and rounding up. The defaults cover 0 to
            /// Int32.MaxValue. Example: Xmin 102.3, Xmax 107.1 and OffsetStart 100 give relative
            /// bounds 2.3 and 7.1, so xMin is 3 and xMax is 8, which keeps indices 3 to 7.
            /// </summary>
            private static bool CalculateIndexMinMax(DataWindow windowParameter, DataSubset subset, out int xMin,
                out int xMax)
            {
                xMin = 0;
                xMax = Int32.MaxValue;

                var xIndexOffset = 0;
                if (subset != null)
                {
                    if (subset.HasOffset)
                    {
                        xIndexOffset = subset.OffsetStart;
                    }
                }

                var relativeMin = GetNonNullMinValue(windowParameter.Xmin) - xIndexOffset;
                var relativeMax = GetNonNullMaxValue(windowParameter.Xmax) - xIndexOffset;
                // Subtracting an int offset from the MinValue or MaxValue sentinels leaves them
                // unchanged in double arithmetic, so this test still detects a window that is open
                // on both sides.
                if (relativeMax == double.MaxValue && relativeMin == double.MinValue)
                {
                    return false;
                }

                // A maximum beyond int range together with a negative minimum covers every index,
                // so there is nothing to cut. Otherwise the maximum is clamped to Int32.MaxValue.
                if (relativeMax > Int32.MaxValue)
                {
                    if (relativeMin < 0)
                    {
                        return false;
                    }

                    xMax = Int32.MaxValue;
                }
                else
                {
                    // A negative maximum clamps to 0, which later gives an empty subset.
                    xMax = Math.Max(0, (int) Math.Ceiling(relativeMax));
                }

                // A minimum below the loaded range starts at 0. Because of the ceiling, a
                // fractional minimum skips the index just below it.
                if (relativeMin < 0)
                {
                    xMin = 0;
                }
                else if (relativeMin > Int32.MaxValue)
                {
                    xMin = Int32.MaxValue;
                }
                else
                {
                    xMin = Math.Max(0, (int) Math.Ceiling(relativeMin));
                }

                return true;
            }

            private static StringDecimation[] ConvertBetweenStringAndDouble(
                List<ChannelAndOutput> allChannels, Decimation.DecimationConstraints constraints, DataWindow window,
                bool hasX)
            {
                var numChannels = allChannels.Count;
                // For each channel holding strings, a StringDecimation produces a numeric array
                // that is stored in DoubleData. The result is indexed like allChannels, with null
                // entries for other channels, so callers must look it up by the channel's original
                // position.
                var retval = new StringDecimation[numChannels];

                for (var i = 0; i < numChannels; i++)
                {
                    if (allChannels[i].StringData != null)
                    {
                        var xChannel = hasX && i == numChannels - 1;
                        retval[i] = new StringDecimation(allChannels[i].StringData,
                            out var numericArray);
                        allChannels[i].DoubleData = numericArray;
                    }
                }

                return retval;
            }

            /// <summary>
            /// Does the same for timestamp channels through OffsetTime. For the X channel (last,
            /// when hasX) with string bounds, both parsed limits are passed in and come back on the
            /// same numeric scale as the data. Each bound that was given as a string then
            /// overwrites constraints.X and the window's Xmin or Xmax. DoDecimation undoes the
            /// window change in its finally block.
            /// </summary>
            private static OffsetTime[] ConvertBetweenTimeAndDouble(List<ChannelAndOutput> allChannels,
                Decimation.DecimationConstraints constraints, DataWindow window, bool hasX)
            {
                var numChannels = allChannels.Count;
                var retval = new OffsetTime[numChannels];
                const int maxCount = 2;
                for (var i = 0; i < numChannels; i++)
                {
                    if (allChannels[i].TimeData != null)
                    {
                        var xChannel = hasX && i == numChannels - 1;

                        // Will be set by the x channel optionally.
                        // This is needed if the string mins and maxes go beyond the decimation region to strip out.
                        USI.tUsiTime[] minInAndOutData = null;

                        var windowContainsString = !string.IsNullOrEmpty(window.XminStringData);
                        var windowContainsEndString = !string.IsNullOrEmpty(window.XmaxStringData);
                        if (xChannel)
                        {
                            if (xChannel && windowContainsString ||
                                windowContainsEndString)
                            {
                                // Slot 0 carries the minimum and slot 1 the maximum. Both are
                                // filled even when only one string bound is set, but only bounds
                                // given as strings are copied back below.
                                minInAndOutData = new USI.tUsiTime[maxCount];
                                minInAndOutData[0] =
                                    StringDateTimeLimit(window.XminStringData);
                                minInAndOutData[1] =
                                    StringDateTimeLimit(window.XmaxStringData);
                            }
                        }

                        retval[i] = new OffsetTime(allChannels[i].TimeData, minInAndOutData,
                            out var convertedArray, out var minInAndOutArray);
                        allChannels[i].DoubleData = convertedArray;

                        if (xChannel)
                        {
                            if (windowContainsString)
                            {
                                constraints.X.Min = minInAndOutArray[0];
                                window.Xmin = minInAndOutArray[0];
                            }

                            if (windowContainsEndString)
                            {
                                constraints.X.Max = minInAndOutArray[1];
                                window.Xmax = minInAndOutArray[1];
                            }
                        }
                    }
                }

                return retval;
            }

            /// <summary>
            /// Fills the window's defaults in place first, so the window itself ends up with a
            /// default Decimatey and possibly open bounds, then copies it into decimation
            /// constraints. A null window gives default-constructed constraints, and a null
            /// Decimatex maps to 0 bins.
            /// </summary>
            private static Decimation.DecimationConstraints GetConstraints(DataWindow dataWindow)
            {
                CleanupWindow(dataWindow);

                var constraints = new Decimation.DecimationConstraints();
                if (dataWindow != null)
                {
                    var XConstraint = constraints.X;
                    XConstraint.Min = GetNonNullMinValue(dataWindow.Xmin);
                    XConstraint.Max = GetNonNullMaxValue(dataWindow.Xmax);
                    XConstraint.Bins = dataWindow.Decimatex ?? 0;
                    XConstraint.Log = dataWindow.Xlog;

                    var YConstraint = constraints.Y;
                    YConstraint.Min = GetNonNullMinValue(dataWindow.Ymin);
                    YConstraint.Max = GetNonNullMaxValue(dataWindow.Ymax);
                    YConstraint.Bins = dataWindow.Decimatey ?? 0;
                    YConstraint.Log = dataWindow.Ylog;

                    constraints.ShowLines = dataWindow.ShowLines;
                    constraints.ShowPoints = dataWindow.ShowPoints;
                }

                return constraints;
            }

            /// <summary>
            /// Runs the shared decimator on x (null means the index is used) and the y arrays. In
            /// line mode it widens the kept set by one neighbouring point on each side of the X
            /// window. The return value says whether anything counts as decimated, which includes
            /// the case where only those edge points were added. xOut and yOut always come from
            /// ApplyResultToData.
            /// </summary>
            private bool DecimateWaveform(double[] x, IReadOnlyList<double[]> yChannels, DataWindow dataWindow,
                Decimation.DecimationConstraints constraints,
                DataSubset subset,
                out double[] xOut, out double[][] yOut, out bool lossyDecimation)
            {
                // For this application we use the index in place of an x column, so we can't use it
                // to do a windowing indexing here, we can only do ymin and ymax which is
                // done in the decimation function below.

                if (subset is {HasOffset: true} && x == null)
                {
                    // Without an X array the decimator sees local indices, so the window bounds
                    // are moved into that space. This changes the caller's constraints too.
                    // Example: OffsetStart 1000 and X.Min 1200 become 200.
                    constraints.X.Min -= subset.OffsetStart;
                    constraints.X.Max -= subset.OffsetStart;
                }

                var decimationResult =
                    Decimation.DecimationClass.DecimateWaveform(x, yChannels, constraints);
                var retval = decimationResult.Decimated;

                // Edge points are added only for line or line-and-point display, and only when the
                // decimator reports no loss.
                if (constraints.ShowLines || !constraints.ShowPoints) // line or both.
                {
                    if (!decimationResult.LossyDecimation)
                    {
                        // Goes on when nothing was decimated but there is data, or when the
                        // decimator produced point masks.
                        if (!decimationResult.Decimated && yChannels.Any() ||
                            (decimationResult.DecimatedPoints != null &&
                             decimationResult.DecimatedPoints.Length != 0))
                        {
                            // For the below to work, data window indices have to be support.
                            // The client wouldn't specify windows points if it wasn't supporting
                            // data window indices.

                            // This is wrong if indices for the window are supported.
                            // The underlying data going to the decimation routine isn't offset
                            // so the algorithm doesn't know where the edges of the window are.
                            var numToAdd = 0;
                            var addStart = false;
                            var addEnd = false;
                            var rangeMin = 0;
                            var rangeMax = 0;
                            var dataHasBeenDoneThroughWindowIndices = true;

                            // When the decimator did nothing on index data, the window range is
                            // computed here instead. A window open on both sides makes
                            // CalculateIndexMinMax return false, and no edge points are added.
                            if (!decimationResult.Decimated && x == null)
                            {
                                dataHasBeenDoneThroughWindowIndices = CalculateIndexMinMax(dataWindow, subset,
                                    out rangeMin, out rangeMax);
                            }

                            var input0Length = yChannels[0].Length;
                            // The indices the decimator found for the window take priority, and
                            // the computed range is the fallback.
                            var minIndex = decimationResult.IndexOfMinIfWindowed ?? rangeMin;
                            var maxIndexExclusive = decimationResult.IndexOfMaxIfWindowedExclusive ??
                                                    rangeMax;
                            if (dataHasBeenDoneThroughWindowIndices)
                            {
                                if (dataWindow.Xmin != null && minIndex > 0)
                                {
                                    bool canAddBinOutside = false;
                                    if (x != null)
                                    {
                                        // With real X values, the point before minIndex is added
                                        // only if the first kept X is still above the window
                                        // minimum, meaning the window edge lies before the first
                                        // kept sample.
                                        canAddBinOutside = x[minIndex] > constraints.X.Min;
                                    }
                                    else
                                    {
                                        // minIndex >= 1 since minIndex > 0.
                                        // It therefore works to add it in this case.
                                        canAddBinOutside = minIndex > constraints.X.Min &&
                                                           minIndex >= 0 &&
                                                           minIndex < input0Length;
                                    }

                                    if (canAddBinOutside)
                                    {
                                        addStart = true;
                                        numToAdd++;
                                    }
                                }

                                // maxIndexExclusive is the first point past the window, so it is
                                // added only when that index lies inside the data.
                                if (dataWindow.Xmax != null && maxIndexExclusive > 0 &&
                                    maxIndexExclusive < input0Length &&
                                    maxIndexExclusive > 0)
                                {
                                    numToAdd++;
                                    addEnd = true;
                                }
                            }

                            var shouldReturnPointsOutsideWindow = true;
                            // Only the testing window type can turn the edge points off, through a
                            // service setting. Other windows get them whenever numToAdd is above
                            // zero.
                            if (dataWindow is DataWindowForTesting)
                            {
                                shouldReturnPointsOutsideWindow =
                                    !_service.DisableReturningPointsOutsideWindow;
                            }

                            if (shouldReturnPointsOutsideWindow && numToAdd > 0)
                            {
                                if (!decimationResult.Decimated)
                                {
                                    // Nothing had been decimated, so a new mask is built: every
                                    // index in the window range plus the edge points, copied to
                                    // all channels. Example: length 10, range 3 to 7 and both
                                    // edges keep indices 2 to 7.
                                    decimationResult = new Decimation.DecimationResult();
                                    retval = true;
                                    decimationResult.AllocateDecimatedPoints(yChannels.Count, 0);

                                    // rangeMax can be Int32.MaxValue for an open upper bound, so
                                    // it is clamped to the data length before the mask is indexed.
                                    rangeMax = Math.Min(rangeMax, input0Length);

                                    var points = new bool[input0Length];
                                    decimationResult.DecimatedPoints[0] = points;
                                    for (var i = rangeMin; i < rangeMax; i++)
                                    {
                                        points[i] = true;
                                    }

                                    if (addStart)
                                    {
                                        points[minIndex - 1] = true;
                                    }

                                    if (addEnd)
                                    {
                                        points[maxIndexExclusive] = true;
                                    }

                                    decimationResult.SetAllChannelsEqualToFirst(yChannels.Count);
                                }
                                else
                                {
                                    // A decimated result already has one mask per channel, so the
                                    // edge flags are set in each of them.
                                    for (var channelIndex = 0;
                                        channelIndex < yChannels.Count;
                                        channelIndex++)
                                    {
                                        if (addStart)
                                        {
                                            decimationResult
                                                    .DecimatedPoints[channelIndex][minIndex - 1] =
                                                true;
                                        }

                                        if (addEnd)
                                        {
                                            decimationResult
                                                    .DecimatedPoints[channelIndex][
                                                        maxIndexExclusive] =
                                                true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Reduces x and every y array according to the result's masks. This runs whether
                // or not anything was decimated.
                decimationResult.ApplyResultToData(x, yChannels, yChannels.Count, constraints, out xOut,
                    out yOut);

                lossyDecimation = decimationResult.LossyDecimation;
                return retval;
            }

            /// <summary>
            /// Builds an array of newOutputLen that places extra original points around an existing
            /// decimated result: at most one before it and the rest after it. newOutputLen must be
            /// at least currentOutputLen plus additionalItemsTotal. Missing source data is replaced
            /// by index values. Example: current length 5, one item at the start, two in total and
            /// originalIndexAddBeginning 10 give output[0] = originalData[9], output[1..5] = the
            /// current values, and output[6] = originalData[originalIndexAddEnd].
            /// </summary>
            private double[] ReallocateChannel(double[] currentDecimatedResult, double[] undecimatedData,
                int additionalItemsTotal, int additionalItemsAtBeginning, double[] originalData,
                int originalIndexAddBeginning, int originalIndexAddEnd, DataSubset subset, int currentOutputLen,
                int newOutputLen)
            {
                var currentLength = currentOutputLen;

                var origItemsAtBeginning = originalIndexAddBeginning;
                // A single leading point is the one just before originalIndexAddBeginning.
                if (additionalItemsAtBeginning == 1)
                {
                    origItemsAtBeginning--;
                }

                var output = new double[newOutputLen];

                if (currentDecimatedResult != null)
                {
                    for (var i = 0; i < currentLength; i++)
                    {
                        output[i + additionalItemsAtBeginning] = currentDecimatedResult[i];
                    }
                }
                else
                {
                    // Without a decimated result, the output is filled straight from
                    // undecimatedData starting at origItemsAtBeginning, or with consecutive index
                    // values when that is null too.
                    if (undecimatedData == null)
                    {
                        for (var i = 0; i < newOutputLen; i++)
                        {
                            output[i] = origItemsAtBeginning + i;
                        }
                    }
                    else
                    {
                        for (var i = 0; i < newOutputLen; i++)
                        {
                            output[i] = undecimatedData[origItemsAtBeginning + i];
                        }
                    }
                }

                if (currentDecimatedResult != null)
                {
                    for (var i = 0; i < additionalItemsAtBeginning; i++)
                    {
                        if (originalData != null)
                        {
                            output[i] = originalData[i + origItemsAtBeginning];
                        }
                        else
                        {
                            output[i] = i + origItemsAtBeginning;
                        }
                    }

                    var addIntoArrayIndex =
                        currentLength + additionalItemsAtBeginning;
                    for (var i = 0; i < additionalItemsTotal - additionalItemsAtBeginning; i++)
                    {
                        if (originalData != null)
                        {
                            output[i + addIntoArrayIndex] = originalData[i + originalIndexAddEnd];
                        }
                        else
                        {
                            output[i + addIntoArrayIndex] = i + originalIndexAddEnd;
                        }
                    }
                }

                return output;
            }

            /// <summary>
            /// Fills window defaults in place. Decimatey gets DefaultValueForYPixelsForDecimation
            /// when unset, and an axis whose two bounds are both null becomes fully open through
            /// the MinValue and MaxValue sentinels. An axis with only one bound set is left alone;
            /// the GetNonNull helpers fill the other side when constraints are built.
            /// </summary>
            private static void CleanupWindow(DataWindow dataWindow)
            {
                if (dataWindow == null)
                {
                    return;
                }

                dataWindow.Decimatey = dataWindow.Decimatey.GetValueOrDefault(DefaultValueForYPixelsForDecimation);

                if (dataWindow.Xmin == null && dataWindow.Xmax == null)
                {
                    dataWindow.Xmin = GetNonNullMinValue(null);
                    dataWindow.Xmax = GetNonNullMaxValue(null);
                }

                if (dataWindow.Ymin == null && dataWindow.Ymax == null)
                {
                    dataWindow.Ymin = GetNonNullMinValue(null);
                    dataWindow.Ymax = GetNonNullMaxValue(null);
                }
            }

            /// <summary>
            /// Loads each Y channel of the grouping as its own one-channel grouping in parallel,
            /// then puts the results back at their original positions. Output slots are allocated
            /// up front and each iteration writes only its own index, so workers never share a
            /// growing list.
            /// </summary>
            private void SplitChannelsCacheFillInDataForOneGrouping(XYChannels groupingItem,
                ReturnedXYDataInternal finalResult, DataWindow window,
                List<IUnknown> refCountedFiles, int grouping,
                TDMReaderQueryUniqueValuesRequestBody request, HttpAuthentication authentication,
                AsyncStatusResult status, List<XYDataInternal> extraDataReturned, CancellationToken cancellationToken)
            {
                var myCount = groupingItem.Ychannels.Count;
                TraceLogger.Log(_tracePoint, "SplitChannelsCacheFillInDataForOneGrouping: " + myCount);

                // We are in single mode, and did split grouping when previously done.
                finalResult.Data[grouping] = new XYDataInternal(grouping);
                var ourGroupOutput = finalResult.Data[grouping];

                // Filled with myCount nulls so parallel workers can assign by index.
                ourGroupOutput.Y =
                    new List<OneChannelDataInternal>(new OneChannelDataInternal[myCount]);
                var allX = new OneChannelDataInternal[myCount];

                Parallel.For(0, myCount, (channelIndex) =>
                {
                    // Checked at the start of each iteration. A cancellation or any other
                    // exception from the body comes out of Parallel.For to the caller.
                    cancellationToken.ThrowIfCancellationRequested();

                    var parallelItemOutputData = new ReturnedXYDataInternal();
                    parallelItemOutputData.Data = new List<XYDataInternal>();
                    parallelItemOutputData.Data.Add(new XYDataInternal(grouping));

                    var parallelItemInput = new XYChannels();
                    parallelItemInput.Ychannels =
                        new List<OneChannelSpecifier>();
                    parallelItemInput.Ychannels.Add(
                        groupingItem.Ychannels[channelIndex]);

                    var firstIteration = channelIndex == 0;

                    // Each call writes into its own scratch result at grouping index 0, while
                    // refCountedFiles, status and extraDataReturned are the same objects in every
                    // parallel call.
                    CacheFillInDataForOneGrouping(parallelItemInput, parallelItemOutputData,
                        window,
                        refCountedFiles, 0, firstIteration, request, authentication, status,
                        extraDataReturned, cancellationToken);

                    if (parallelItemOutputData.Data.First().Y == null ||
                        !parallelItemOutputData.Data.First().Y.Any())
                    {
                        // Logs the grouping, channel position, file, group and channel name of any
                        // channel that came back with no Y data.
                        TraceLogger.Log(_tracePoint,
                            "SplitChannelsCacheFillInDataForOneGrouping returned no y channels for: " + string.Join(
                                ",", grouping, channelIndex, groupingItem.Ychannels[channelIndex].FileId,
                                groupingItem.Ychannels[channelIndex].GroupName,
                                groupingItem.Ychannels[channelIndex].ChannelName));
                    }

                    ourGroupOutput.Y[channelIndex] =
                        parallelItemOutputData.Data.First().Y.First();
                    allX[channelIndex] = parallelItemOutputData.Data.First().X;
                });


                // X is taken from the first channel, in channel order, whose result has numeric X
                // data; if none has any, X is not assigned here.
                for (var i = 0; i < myCount; i++)
                {
                    if (allX[i] != null)
                    {
                        if (allX[i].NumericData != null)
                        {
                            ourGroupOutput.X = allX[i];
                            break;
                        }
                    }
                }
            }

            private static void DeleteWithoutException(string path)
            {
                FileFetcherShared.DeleteFile(path);
            }

            private static void DeleteFolderWithoutException(string path)
            {
                FileFetcherShared.DeleteFolder(path);
            }
            #endregion
        }
    }

}
