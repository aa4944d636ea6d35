/*
 * Reshapes channel data read from TDMS files so it can be returned to a caller. It loads a
 * channel's values in parallel chunks and keeps only rows that pass a filter mask. It can reduce
 * the Y channels to one computed function result, split rows into groups by value changes or by a
 * fixed stride, and cut each group to a window. It then copies the native arrays into the
 * serializable output and runs queries under a cancellation deadline. Each ChannelAndOutput
 * carries one of DoubleData, StringData or TimeData plus an output Data object. The helpers change
 * these in place and also edit the Y lists of ReturnedXYDataInternal, so the channel list and the
 * returned Y list must stay in the same order: plain Y channels, then filter or group channels,
 * then X last when hasX is set.
 */
#define CODE_ANALYSIS

using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.USI;
using NationalInstruments.Tdms;
using NationalInstruments.TDMReader.DataNavigatorServiceHttpApi;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Skyline.TDMReader
{
    public partial class TdmsProcessing : IDisposable
    {
        /// <summary>
        /// Turns DataWindow.GroupBy into a list of channel indices and hands them to MakeGroup, or
        /// groups by GroupStride when GroupBy is empty. If both are set, only GroupBy is used.
        /// </summary>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        private static void DoGrouping(XYChannels groupingItem, List<ChannelAndOutput> allChannels, int grouping, long channelLength, ReturnedXYDataInternal returnedData, bool hasX, List<List<ChannelAndOutput>> allChannelsList, List<XYDataInternal> allDataReturned)
        {
            var groupParameters = groupingItem.DataWindow;
            if (!string.IsNullOrEmpty(groupParameters?.GroupBy))
            {
                // Tokens are comma separated with no trimming, so a space after a comma becomes
                // part of the next token.
                var groupSelections = groupParameters.GroupBy.Split(',');
                var allChannelsToGroupBy = new List<int>();
                int channelCount = allChannels.Count;
                int groupRightSideChannelCount = ChannelCountFromOptionalList(groupingItem.DataWindow?.GroupChannels);
                foreach (var groupChannelSelect in groupSelections)
                {
                    // A token starting with "x" selects the X channel. Any other token drops its
                    // first character and parses the rest as an index, so Convert.ToInt32 throws
                    // on a non-numeric remainder.
                    if (!groupChannelSelect.StartsWith("x", StringComparison.Ordinal))
                    {
                        // For example, "y1" and "a1" both give index 1, counted from the first
                        // channel.
                        var i = Convert.ToInt32(groupChannelSelect.Substring(1));
                        if (groupChannelSelect.StartsWith("g", StringComparison.Ordinal))
                        {
                            // A "g" index counts from the start of the group channel block. With 5
                            // channels, 2 group channels and an X, "g0" gives 0 + (5 - 2) - 1 = 2.
                            i += (channelCount - groupRightSideChannelCount);
                            if (hasX)
                            {
                                i--;    // The x channel comes immediately after the group Y channels
                            }
                        }
                        allChannelsToGroupBy.Add(i);
                    }
                    else
                    {
                        // Without an X channel an "x" token adds nothing. If it was the only
                        // token, the index array is empty and the data stays as a single group.
                        if (hasX)
                        {
                            // X is always the last entry of allChannels.
                            allChannelsToGroupBy.Add(channelCount - 1);
                        }
                    }
                }

                // The start offset of 0 tells MakeGroup to group by value changes, since it only
                // uses stride when the index array is null.
                MakeGroup(groupingItem, allChannels, grouping, returnedData, hasX, allChannelsToGroupBy.ToArray(), 0, allChannelsList, allDataReturned, groupParameters?.MaxGroupsToReturn);
            }

            // Return a row at a time here, but multiple columns
            int actualStride = groupParameters?.GroupStride ?? 0;
            // Stride grouping runs only when GroupBy is not set.
            if (actualStride > 0 && string.IsNullOrEmpty(groupParameters?.GroupBy))
            {
                // A null index array makes MakeGroup split every actualStride rows.
                MakeGroup(groupingItem, allChannels, grouping, returnedData, hasX, null, actualStride, allChannelsList, allDataReturned, groupParameters?.MaxGroupsToReturn);
            }
        }

        /// <summary>
        /// Reports whether row i differs from row i - 1 in whichever array the channel holds,
        /// checking double, then string, then time. Callers must pass i &gt;= 1. Time values differ
        /// when either sec or fraction differs, and a NaN double always counts as a change because
        /// NaN != NaN.
        /// </summary>
        private static bool IsDifferentFromPrevious(ChannelAndOutput ch, int i)
        {
            if (ch.DoubleData != null)
            {
                return ch.DoubleData[i] != ch.DoubleData[i - 1];
            }
            else if (ch.StringData != null)
            {
                return !string.Equals(ch.StringData[i], ch.StringData[i - 1], StringComparison.Ordinal);
            }
            else
            {
                return ((ch.TimeData[i].sec != ch.TimeData[i - 1].sec) || (ch.TimeData[i].fraction != ch.TimeData[i - 1].fraction));
            }
        }

        /// <summary>
        /// Walks the rows and closes a group at each boundary. The first group stays in the source
        /// arrays, which are later cut to it. Each later group becomes a new XYDataInternal whose
        /// channels are slices of the left channels plus X. With stride 3 over 8 rows, the boundary
        /// at r = 3 only records xStopPos = 3. At r = 6 rows 3..5 are emitted, and at r = 8 rows
        /// 6..7 are emitted. The sources are then resized to 3 rows.
        /// </summary>
        private static void MakeGroup(XYChannels groupingItem, List<ChannelAndOutput> allChannels, int grouping, ReturnedXYDataInternal returnedData, 
            bool hasX, int[] channelsToGroupBy, int stride,
            List<List<ChannelAndOutput>> allChannelsList, List<XYDataInternal> allDataReturned, int? maxGroupsToReturn)
        {
            // startGroup and itemCount later window every group channel. An itemCount of -1 means
            // "to the end".
            int startGroup = groupingItem.DataWindow?.GroupItemIndexStart ?? 0;
            int itemCount = groupingItem.DataWindow?.GroupItemMaxCount ?? -1;
            int groupRightSideChannelCount = ChannelCountFromOptionalList(groupingItem.DataWindow?.GroupChannels);

            int channelCountLeft = allChannels.Count;
            if (hasX)
            {
                channelCountLeft--; // The x channel comes immediately after the group Y channels
            }
            // channelCountLeft counts only the plain Y channels copied into each group. Group
            // channels are dropped, and X is copied separately through the hasX test.
            channelCountLeft -= groupRightSideChannelCount;

            // maxGroupsCount counts the first group too, so 100 allows the source group plus 99
            // emitted groups.
            int maxGroupsCount = maxGroupsToReturn ?? 100;   // Limit the total number of groups we return

            // The row count comes from the first channel's non-null array, so every channel is
            // expected to have the same number of rows.
            var firstChannel = (Array)allChannels[0].DoubleData ?? (Array)allChannels[0].StringData ?? allChannels[0].TimeData;

            var totalChannels = allChannels.Count;
            int countInGroup = 0;
            int firstItemInGroup = 0;
            int xStopPos = 0;

            // r runs up to Length so the final group is closed at r == Length. On that pass
            // IsDifferentFromPrevious is skipped, which keeps it from indexing past the end.
            for (int r = 1; r <= firstChannel.Length; r++)
            {
                bool isLastItem = (r == firstChannel.Length);
                bool changedItem = isLastItem;
                if (!changedItem)
                {
                    if (channelsToGroupBy != null)
                    {
                        foreach (var channelIndex in channelsToGroupBy)
                        {
                            if (IsDifferentFromPrevious(allChannels[channelIndex], r))
                            {
                                changedItem = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (r % stride == 0)
                        {
                            changedItem = true;
                        }
                    }
                }
                if (changedItem)
                {
                    // The first boundary emits nothing. If it is also the end, there is only one
                    // group, xStopPos stays 0 and no resizing happens.
                    if (countInGroup == 0)
                    {
                        if (isLastItem)
                        {
                            break;
                        }
                        // Rows before xStopPos form the first group, which the original result
                        // keeps after the arrays are cut below.
                        xStopPos = r;   // This might be the last group if we use up all of our space
                    }
                    else
                    {
                        // AddResultChannel fills Y in the same order as dataReturned, so both
                        // lists line up.
                        var groupResult = new XYDataInternal(grouping) { Y = new List<OneChannelDataInternal>() };
                        allDataReturned.Add(groupResult);
                        var dataReturned = new List<ChannelAndOutput>();
                        var numberOfResultChannels = allChannels.Count;
                        for (int q = 0; q < totalChannels; q++)
                        {
                            {
                                // numberOfResultChannels equals totalChannels here, so the second
                                // test picks the last channel, which is X.
                                if ((q < channelCountLeft) || (hasX && (q == numberOfResultChannels - 1)))
                                {
                                    var currentChannel = allChannels[q];
                                    // The slice covers rows [firstItemInGroup, r); r itself opens
                                    // the next group.
                                    var lengthOfGroup = r - firstItemInGroup;

                                    if (currentChannel.DoubleData != null)
                                    {
                                        double[] theNewArray = new double[lengthOfGroup];
                                        Array.Copy(currentChannel.DoubleData, firstItemInGroup, theNewArray, 0, lengthOfGroup);
                                        AddResultChannel(dataReturned, groupResult, theNewArray);
                                    }

                                    if (currentChannel.StringData != null)
                                    {
                                        string[] theNewArray = new string[lengthOfGroup];
                                        Array.Copy(currentChannel.StringData, firstItemInGroup, theNewArray, 0, lengthOfGroup);
                                        AddResultChannel(dataReturned, groupResult, theNewArray);
                                    }

                                    if (currentChannel.TimeData != null)
                                    {
                                        tUsiTime[] theNewArray = new tUsiTime[lengthOfGroup];
                                        Array.Copy(currentChannel.TimeData, firstItemInGroup, theNewArray, 0, lengthOfGroup);
                                        AddResultChannel(dataReturned, groupResult, theNewArray);
                                    }

                                    // Last() is the channel just appended above. It gets the
                                    // source's DataType and UndecimatedLength, because the new
                                    // wrapper has default values.
                                    var lastChannel = dataReturned.Last().Data;
                                    var origData = allChannels[q].Data;

                                    lastChannel.DataType = origData.DataType;
                                    lastChannel.UndecimatedLength = origData.UndecimatedLength;
                                }
                            }
                        }

                        // X was appended to Y as the last slice, so it is moved into X to match
                        // the source layout.
                        if (hasX)
                        {
                            groupResult.X = groupResult.Y.Last();
                            groupResult.Y.RemoveAt(groupResult.Y.Count - 1);
                        }
                        // allChannelsList gains one list per emitted group, in the same order as
                        // allDataReturned.
                        allChannelsList.Add(dataReturned);
                    }
                    countInGroup++;
                    // Row r is the first row of the next group.
                    firstItemInGroup = r;
                    if (countInGroup >= maxGroupsCount)
                    {
                        break;
                    }
                }
            }

            // Once the last group has been written, the source arrays are cut down to the first
            // group's xStopPos items.
            if (xStopPos > 0)
            {
                // Array.Resize creates shorter arrays, so they are stored back into the wrapper.
                var tooFar = xStopPos;
                foreach (var theArrayPart in allChannels)
                {
                    if (theArrayPart.DoubleData != null)
                    {
                        var tempArray = theArrayPart.DoubleData;
                        Array.Resize(ref tempArray, tooFar);
                        theArrayPart.DoubleData = tempArray;
                    }

                    if (theArrayPart.StringData != null)
                    {
                        var tempArray = theArrayPart.StringData;
                        Array.Resize(ref tempArray, tooFar);
                        theArrayPart.StringData = tempArray;
                    }

                    if (theArrayPart.TimeData != null)
                    {
                        var tempArray = theArrayPart.TimeData;
                        Array.Resize(ref tempArray, tooFar);
                        theArrayPart.TimeData = tempArray;
                    }

                }
            }

            // The window is applied to every list in allChannelsList, including any entries that
            // were in it before this call. The source arrays holding the first group are not part
            // of this loop.
            for (int paramIndex = 0; paramIndex < allChannelsList.Count; paramIndex++)
            {
                if ((startGroup > 0) || (itemCount != -1))
                {
                    var oneGroup = allChannelsList[paramIndex];
                    for (int i = 0; i < oneGroup.Count; i++)
                    {
                        TruncateChannels(oneGroup[i], startGroup, itemCount);
                    }
                }
            }
        }
        /// <summary>
        /// Wraps a double slice as a result channel. It appends a fresh output object to the
        /// group's Y and records a simulated double channel whose count is the slice length. Later
        /// steps can then read it like a file channel.
        /// </summary>
        private static void AddResultChannel(List<ChannelAndOutput> allChannels, XYDataInternal dataReturned, double[] data)
        {
            var outputData = new OneChannelDataInternal();
            dataReturned.Y.Add(outputData);

            var newChannel = new ChannelAndOutput
            {
                DoubleData = data,
                Data = outputData,
                Channel = new SimulatedTdmsChannel(TdmsDataType.DoubleFloat, data.Length)
            };
            allChannels.Add(newChannel);
        }
        /// <summary>
        /// Time slices get a simulated DoubleFloat channel. Only TimeData is set on the wrapper.
        /// </summary>
        private static void AddResultChannel(List<ChannelAndOutput> allChannels, XYDataInternal dataReturned, tUsiTime[] data)
        {
            var outputData = new OneChannelDataInternal();
            dataReturned.Y.Add(outputData);

                    var newChannel = new ChannelAndOutput
            {
                        TimeData = data,
                Data = outputData,
                Channel = new SimulatedTdmsChannel(TdmsDataType.DoubleFloat, data.Length)
            };
            allChannels.Add(newChannel);
        }

        /// <summary>
        /// String slices get a simulated String channel whose count is the slice length.
        /// </summary>
        private static void AddResultChannel(List<ChannelAndOutput> allChannels, XYDataInternal dataReturned, string[] data)
        {
            var outputData = new OneChannelDataInternal();
            dataReturned.Y.Add(outputData);

            var newChannel = new ChannelAndOutput
            {
                            StringData = data,
                Data = outputData,
                Channel = new SimulatedTdmsChannel(TdmsDataType.String, data.Length)
            };
            allChannels.Add(newChannel);
        }

        // Ignore Spelling: Undecim

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We catch and then return an appropriate response.")]
        private static void CalculateFunctionForOneGroup(XYChannels groupingItem, List<ChannelAndOutput> allChannels, int grouping,
            long channelLength, ReturnedXYDataInternal returnedData, AsyncStatusResult status, bool hasX, ITraceLogger traceLogger, List<XYDataInternal> allDataReturned, List<List<ChannelAndOutput>> allChannelsList)
        {
            // When DataWindow.Function is set, it computes one double per row with
            // ApplyFilter.ApplyFunction. PostProcessFunction then collapses the channels down to
            // that result and X.
            var function = groupingItem.DataWindow?.Function;
            if (!string.IsNullOrEmpty(function))
            {
                double[] actualResult = null;

                    if (actualResult == null)
                    {
                        // The result buffer is sized to channelLength, which
                        // FilterResultsForOneGroup has already updated if a filter ran.
                        actualResult = new double[channelLength];

                        // The function sees only the plain Y channels, without group channels;
                        // the filter removed its channels already, or never added them.
                        int normalChannelCount = groupingItem.Ychannels.Count;
                        // Group channels sit at the end of Ychannels and are excluded from the
                        // function's inputs. DataWindow is non-null here because Function was read
                        // from it.
                        if (groupingItem.DataWindow.GroupChannels != null)
                        {
                            normalChannelCount -= groupingItem.DataWindow.GroupChannels.Count;
                        }

                        ApplyFilter.ApplyFunction(function, actualResult, allChannels, channelLength, normalChannelCount, groupingItem);
                        PostProcessFunction(actualResult, allChannels, hasX, returnedData, grouping);
                    }
            }
        }

        /// <summary>
        /// Keeps channel 0, and X when present, and stores the function result in channel 0's
        /// DoubleData. With 4 channels including X, toDelete = 2 removes indices 1..2, leaving [0,
        /// X]. The returned Y list has no X entry, so the same range leaves only its first entry.
        /// </summary>
        private static void PostProcessFunction(double[] functionResult, List<ChannelAndOutput> allChannels, bool hasX, ReturnedXYDataInternal returnedData, int grouping)
        {
            int toDelete = allChannels.Count - 1;
            if (hasX)
            {
                toDelete--;
            }
            allChannels.RemoveRange(1, toDelete);
            allChannels[0].DoubleData = functionResult;

            // And remove the other channels from the rerturned data so dotnet and JSON serialization won't memory crash
            returnedData.Data[grouping].Y.RemoveRange(1, toDelete);
        }

        /// <summary>
        /// Applies DataWindow.Filter. ApplyFilterConditions fills a per-row pass mask, the filter
        /// channels are dropped, and failing rows are removed from every channel. channelLength is
        /// then updated through the ref parameter. hasX is also a ref parameter because a row-index
        /// X may be added.
        /// </summary>
        private static void FilterResultsForOneGroup(XYChannels groupingItem, List<ChannelAndOutput> allChannels, int grouping,
            ref long channelLength, ReturnedXYDataInternal returnedData, ITraceLogger traceLogger, ref bool hasX, int offsetStart)
        {
            var filter = groupingItem.DataWindow?.Filter;
            if (!string.IsNullOrEmpty(filter))
            {
                // Filtering needs an X channel to report which rows remain, so the row index
                // (from the first row read) is added as X when none exists; it reports the file's
                // length, which the filter's same-length check compares.
                var indexVector = new bool[channelLength];
                if (!hasX)
                {
                    // With offsetStart 100 and 3 rows, the generated X values are 100, 101 and
                    // 102.
                    double[] rowIndexes = new double[channelLength];
                    for (int i = 0; i < channelLength; i++)
                    {
                        rowIndexes[i] = (double)i + offsetStart;
                    }
                    returnedData.Data[grouping].X = new OneChannelDataInternal();
                    var newChannel = new ChannelAndOutput
                    {
                        DoubleData = rowIndexes,
                        Data = returnedData.Data[grouping].X,
                        Channel = new SimulatedTdmsChannel(TdmsDataType.I32, allChannels.First().Channel.DataCount)
                    };
                    // Appending keeps X as the last channel, which DeleteSpecialChannelsFromEnd
                    // and the grouping code rely on.
                    allChannels.Add(newChannel);
                    hasX = true;
                }

                // Filter channels are the trailing Y channels. Everything before
                // normalChannelCount is ordinary data.
                int normalChannelCount = groupingItem.Ychannels.Count;
                if (groupingItem.DataWindow.FilterChannels != null)
                {
                    normalChannelCount -= groupingItem.DataWindow.FilterChannels.Count;
                }

                ApplyFilter.ApplyFilterConditions(filter, indexVector, allChannels, channelLength, normalChannelCount, groupingItem);

                // Filter channels are removed only after the mask is built, because the filter
                // reads them. Here X sits after them, so the removal range leaves X in place.
                DeleteSpecialChannelsFromEnd(groupingItem, allChannels, grouping, returnedData, groupingItem.DataWindow.FilterChannels, normalChannelCount);

                FilterResultsForOneGroup(allChannels, indexVector);

                // The row count is read back from the first channel after filtering, so the
                // caller's channelLength matches the shortened arrays.
                channelLength = GetChannelCount(allChannels.First());
            }
        }

        /// <summary>
        /// Removes the trailing special channels from three parallel lists at once: the request's
        /// Ychannels, the working channels and the returned Y list. This keeps their indices
        /// aligned. A null list removes nothing.
        /// </summary>
        private static void DeleteSpecialChannelsFromEnd(XYChannels groupingItem, List<ChannelAndOutput> allChannels, int grouping, ReturnedXYDataInternal returnedData, 
            List<OneChannelSpecifier> specialFilterChannels, int normalChannelCount)
        {
            if (specialFilterChannels != null)
            {
                int filterChannelCount = specialFilterChannels.Count;

                groupingItem.Ychannels.RemoveRange(normalChannelCount, filterChannelCount);
                allChannels.RemoveRange(normalChannelCount, filterChannelCount);
                returnedData.Data[grouping].Y.RemoveRange(normalChannelCount, filterChannelCount);
            }
        }

        /// <summary>
        /// Applies the mask to each channel and skips null entries, which ConvertNativeTypeToJson
        /// leaves in a list.
        /// </summary>
        internal static void FilterResultsForOneGroup(List<ChannelAndOutput> allChannels, bool[] indexVector)
        {
            foreach (var dataColumn in allChannels)
            {
                if (dataColumn != null)
                {
                    FilterOneVector(indexVector, dataColumn);
                }
            }
        }
        /// <summary>
        /// Scans the mask from the end and deletes each run of failing rows as one inclusive range.
        /// Working backwards keeps the lower indices valid after each deletion. For mask [T, F, F,
        /// T, F], i = 4 marks a run and i = 3 deletes row 4. Then i = 2 marks a run and i = 0
        /// deletes rows 1..2, leaving rows 0 and 3.
        /// </summary>
        private static void FilterOneVector(bool[] indexVector, ChannelAndOutput resultVector)
        {
            var vecItems = indexVector.Length;
            int lastStopPos = -1;
            for (int i = vecItems - 1; i >= 0; i--)
            {
                bool passed = indexVector[i];
                if (!passed && (lastStopPos == -1))
                {
                    lastStopPos = i;
                }
                // A failing row 0 closes its run as if an imaginary passing row sat at -1, so the
                // range starts at 0. Setting i to -1 also ends the loop after this pass.
                if ((!passed) && (i == 0))
                {
                    passed = true;
                    i = -1;
                }
                if (passed && (lastStopPos != -1))
                {
                    // DeleteRange returns null for a null array, so only the array the channel
                    // actually holds changes.
                    resultVector.DoubleData = DeleteRange(resultVector.DoubleData, i + 1, lastStopPos);
                    resultVector.StringData = DeleteRange(resultVector.StringData, i + 1, lastStopPos);
                    resultVector.TimeData = DeleteRange(resultVector.TimeData, i + 1, lastStopPos);
                    lastStopPos = -1;
                }
            }
        }

        /// <summary>
        /// Removes the inclusive range invalidStart..invalidEnd in place. It does nothing when the
        /// list is null or invalidEnd exceeds Count.
        /// </summary>
        private static void DeleteRange<T>(List<T> data, int invalidStart, int invalidEnd)
        {
            if ((data != null) && (invalidEnd <= data.Count))
            {
                data.RemoveRange(invalidStart, invalidEnd - invalidStart + 1);
            }
        }

        /// <summary>
        /// Returns a new array without the inclusive range, shifting later items down. For length 5
        /// and range 1..2, newLength is 3 and it copies data[0], data[3] and data[4]. A null array,
        /// or an end past Length, returns the input unchanged.
        /// </summary>
        private static T[] DeleteRange<T>(T[] data, int invalidStart, int invalidEnd)
        {
            var invalidlength = invalidEnd - invalidStart + 1;
            if (data != null)
            {
                int currentLength = data.Length;
                int newLength = currentLength - invalidlength;
                if (invalidEnd <= currentLength)
                {
                    var newData = new T[newLength];
                    int extra = 0;
                    for (int i = 0; i < newLength; i++)
                    {
                        if (i == invalidStart)
                        {
                            extra = invalidlength;
                        }
                        newData[i] = data[i + extra];
                    }
                    return newData;
                }
            }
            return data;
        }

        /// <summary>
        /// tUsiTime.fraction is a 64-bit binary fraction of a second. It is scaled to seconds by
        /// dividing by 2^64, the increment is added, and whole seconds carry into sec. A 0.5 s
        /// fraction plus 0.75 gives sec + 1 and a 0.25 s fraction. Math.Floor keeps the fraction in
        /// [0, 1) for negative increments, but the trip through double keeps only 53 bits of it.
        /// </summary>
        private static void AddOffsetToTime(ref tUsiTime value, double increment)
        {
            double fraction = value.fraction / ((double)UInt64.MaxValue + 1.0);
            fraction += increment;
            double intPart = Math.Floor(fraction);
            double fracPart = fraction - intPart;
            value.sec += (long)intPart;
            value.fraction = (UInt64)(fracPart * ((double)UInt64.MaxValue + 1.0));
        }

        /// <summary>
        /// Returns a copy of [startSource, startSource + length). A length of -1, or one that runs
        /// past the end, is clamped to the end. For 10 items, start 3 and length 5 give items 3..7,
        /// while start 8 gives 2 items. With start 0 and no cut, the same array is returned without
        /// copying.
        /// </summary>
        private static T[] ReallocateTruncate<T>(T[] input, int startSource, int length)
        {
            var asResized = input;
            if (input == null)
            {
                return null;
            }
            if (startSource == 0)
            {
                if ((length == -1) || (length >= input.Length))
                {
                    return input;
                }
            }
            if ((length == -1) || ((length + startSource) > input.Length))
            {
                length = input.Length - startSource;
            }
            asResized = new T[length];
            Array.Copy(input, startSource, asResized, 0, length);

            return asResized;
        }

        /// <summary>
        /// Windows whichever of the three arrays is set; null arrays stay null.
        /// </summary>
        private static void TruncateChannels(ChannelAndOutput channel, int start, int length)
        {
            channel.DoubleData = ReallocateTruncate(channel.DoubleData, start, length);
            channel.StringData = ReallocateTruncate(channel.StringData, start, length);
            channel.TimeData = ReallocateTruncate(channel.TimeData, start, length);
        }

        private static int ChannelCountFromOptionalList<T>(List<T> list)
        {
            return list?.Count ?? 0;
        }

        /// <summary>
        /// Returns the length of the first non-null array, checking double, then string, then time,
        /// or -1 when the channel holds none.
        /// </summary>
        private static int GetChannelCount(ChannelAndOutput channel)
        {
            int thisLength = -1;
            if (channel.DoubleData != null)
            {
                thisLength = channel.DoubleData.Length;
            }
            else if (channel.StringData != null)
            {
                thisLength = channel.StringData.Length;
            }
            else if (channel.TimeData != null)
            {
                thisLength = channel.TimeData.Length;
            }
            return thisLength;
        }

        /// <summary>
        /// Loads one channel's values. UndecimatedLength always records the full file count, even
        /// when a subset is read.
        /// </summary>
        private void FillInData(ChannelAndOutput channel, DataSubset dataSubset, DataTypeDeconstructed dataType, AsyncStatusResult status, CachingChannelData cacheData)
        {
            int dataCount = (int)channel.Channel.DataCount;

            channel.Data.UndecimatedLength = dataCount;
            channel.Data.Decimated = false;

            int countUse = dataCount;
            int offsetStart = 0;

            if (dataSubset != null)
            {
                if (dataSubset.HasOffset)
                {
                    countUse = dataSubset.Count;
                    offsetStart = dataSubset.OffsetStart;
                    // Clamps the subset to the file. With 1000 items, offset 900 and count 200,
                    // countUse becomes 100. An offset past the end gives 0.
                    if ((countUse + offsetStart) > dataCount)
                    {
                        countUse = Math.Max(0, dataCount - offsetStart);
                    }
                }
            }

            // Above 10000 rows there is one chunk per whole 10000 rows, so 25000 rows give 2
            // chunks and 19999 rows give 1.
            int chunks = 1;
            if (countUse > 10000)
            {
                chunks = Math.Min(int.MaxValue, countUse / 10000);
            }

            // Multi-chunk reads write into one shared full-length array, so it must exist before
            // the parallel loop. A zero count still gets an empty array so the channel is present.
            // A single chunk allocates its own array.
            if ((countUse == 0) || (chunks > 1))
            {
                if (dataType.IsString)
                {
                    channel.StringData = new string[countUse];
                }
                else if (dataType.IsDateTime)
                {
                    channel.TimeData = new tUsiTime[countUse];
                }
                else
                {
                    channel.DoubleData = new double[countUse];
                }
            }

            // Special case zero count. We want the channel to be there even though there's no data.

            if (countUse > 0)
            {
                if (chunks > 1)
                {
                    Parallel.For(0, chunks,
                        chunkIndex =>
                        {
                            // Each chunk checks the timeout token from ExecuteWithTimeout before
                            // reading, so remaining chunks stop once the deadline passes.
                            channel.CancellationToken.ThrowIfCancellationRequested();
                            ExtractOneChunkOfData(channel, chunkIndex, dataType.IsDouble, dataType.IsFloat,
                                dataType.IsString, dataType.IsDateTime, countUse, chunks, offsetStart, status,
                                cacheData);
                        });
                }
                else
                {
                    ExtractOneChunkOfData(channel, 0, dataType.IsDouble, dataType.IsFloat, dataType.IsString,
                        dataType.IsDateTime, countUse, chunks, offsetStart, status, cacheData);
                }
            }

        }

        /// <summary>
        /// Returns at most length characters from start, or empty when start is at or past the end.
        /// The sum is done in long so that length = int.MaxValue cannot overflow.
        /// </summary>
        private static string GetSafeSubstring(string s, int start, int length)
        {
            if (start >= s.Length)
            {
                return string.Empty;
            }
            length = (int)Math.Min((long)start + length, s.Length) - start;
            return s.Substring(start, length);
        }

        /// <summary>
        /// Accepts an ISO 8601 style timestamp. Digits at fixed positions (year, month, day, hour,
        /// minute, second) are joined with any fractional digits after position 19, with the
        /// leading '.' and trailing 'Z' stripped. That compact text goes to GetTime_. The result
        /// keeps GetTime_'s fraction, but its sec is replaced by the string parsed with
        /// DateTime.Parse as UTC and converted to local time. A null or empty string returns
        /// default(tUsiTime).
        /// </summary>
        internal static tUsiTime StringDateTimeLimit(string stringDate)
        {
            if (!string.IsNullOrEmpty(stringDate))
            {
                string odsDate = GetSafeSubstring(stringDate, 0, 4) +
                                      GetSafeSubstring(stringDate, 5, 2) +
                                      GetSafeSubstring(stringDate, 8, 2) +
                                      GetSafeSubstring(stringDate, 11, 2) +
                                      GetSafeSubstring(stringDate, 14, 2) +
                                      GetSafeSubstring(stringDate, 17, 2);
                string s = GetSafeSubstring(stringDate, 19, int.MaxValue);

                s = s.TrimStart('.').TrimEnd('Z');

                odsDate += s;
                var usiTime = IFileHelperFactory.FileHelperImpl.GetTime_(odsDate);

                var universalTime = DateTime.Parse(stringDate, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                var localTime = DateTimeToUsi(universalTime.ToLocalTime());
                usiTime.sec = localTime.sec;
                return usiTime;
            }
            else
            {
                return default(tUsiTime);
            }
        }

        /// <summary>
        /// Reads rows [start, end) of one chunk, from the cached bulk data when present or else
        /// from the file channel. Each chunk writes only its own index range, so parallel chunks
        /// never touch the same slot. Float, time and other numeric types are converted element by
        /// element into the channel's array at offset start.
        /// </summary>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        private static void ExtractOneChunkOfData(ChannelAndOutput channel, int chunkIndex, bool isDouble, bool isFloat,
            bool isString, bool isDateTime, int count, int chunks, int offset, AsyncStatusResult status,
            CachingChannelData cacheData)
        {
            double[] d = null;
            string[] s = null;
            tUsiTime[] t = null;

            status?.OperationIsProgressing();

            GetStartEndIndices(count, chunks, chunkIndex, out int start, out int end);

            // start is relative to the subset, while the file read needs the absolute position, so
            // offset is added here.
            int absoluteStart = start + offset;
            int itemsToFetch = end - start;
            var theChannel = cacheData?.CachedBulkData ?? channel.Channel;

            // We only reverse-type if we're not caching remote data: if we are caching, we use the native format and respond to the client directly with it
            // without going through any re-typing.
            if (isDouble)
            {
                d = theChannel.GetData<double>(absoluteStart, itemsToFetch);
            }
            else
            {
                // For one chunk, time and non-float numeric arrays are created here and attached
                // to the channel. The loops below then fill them at offset start = 0.
                if (chunks == 1)        // Multi-chunk will have allocated these big arrays earlier
                {
                    if (isString)
                    {
                        s = new string[itemsToFetch];
                    }
                    else if (isDateTime)
                    {
                        t = new tUsiTime[itemsToFetch];
                        channel.TimeData = t;
                    }
                    else
                    {
                        d = new double[itemsToFetch];
                        channel.DoubleData = d;
                    }
                }

                if (isFloat)
                {
                    // Floats are widened into DoubleData. Clearing d afterwards stops the double
                    // branch below from replacing or recopying the array.
                    var f = theChannel.GetData<float>(absoluteStart, itemsToFetch);
                    var ds = channel.DoubleData;
                    for (int j = 0; j < itemsToFetch; j++)
                    {
                        ds[j + start] = f[j];
                    }
                    d = null;
                }
                else if (isDateTime)
                {
                    var allData = theChannel.GetData(absoluteStart, itemsToFetch);
                    var t1 = channel.TimeData;
                    for (int i = 0; i < itemsToFetch; i++)
                    {
                        object o = allData.GetValue(i);
                        // Each element is unboxed from the untyped array returned by GetData.
                        t1[i + start] = (tUsiTime)o;
                    }
                    t = null;
                }
                else if (isString)
                {
                    s = theChannel.GetData<string>(absoluteStart, itemsToFetch);
                }
                else
                {
                    var allData = theChannel.GetData(absoluteStart, itemsToFetch);
                    var ds = channel.DoubleData;
                    for (int j = 0; j < itemsToFetch; j++)
                    {
                        ds[j + start] = Convert.ToDouble(allData.GetValue(j));
                    }
                    d = null;
                }
            }

            // Only the double and string paths leave d or s set. A single chunk adopts the fetched
            // array, while multiple chunks copy it into the shared array at start.
            if (d != null)
            {
                if (chunks == 1)        // Multi-chunk will have allocated these big arrays earlier
                {
                    channel.DoubleData = d;
                }
                else
                {
                    var ds = channel.DoubleData;
                    for (int j = 0; j < itemsToFetch; j++)
                    {
                        ds[j + start] = d[j];
                    }
                }
            }

            if (s != null)
            {
                if (chunks == 1)        // Multi-chunk will have allocated these big arrays earlier
                {
                    channel.StringData = s;
                }
                else
                {
                    var ds = channel.StringData;
                    for (int j = 0; j < itemsToFetch; j++)
                    {
                        ds[j + start] = s[j];
                    }
                }
            }
            status?.OperationIsProgressing();
        }

        /// <summary>
        /// Splits numberOfRawItems proportionally, with an exclusive end. 25000 items in 2 chunks
        /// give 0..12500 and 12500..25000. Each end equals the next start, so the chunks cover
        /// every item with no overlap. The double math avoids int overflow of items times index,
        /// and an out-of-range chunk index throws ArgumentException.
        /// </summary>
        private static void GetStartEndIndices(int numberOfRawItems, int numberOfChunks, int chunkIndex, out int start, out int end)
        {
            if (chunkIndex >= numberOfChunks)
            {
                throw new ArgumentException(chunkIndex + " >= " + numberOfChunks);
            }

            start = (int)((double)numberOfRawItems * chunkIndex / numberOfChunks);
            end = (int)((double)numberOfRawItems * (chunkIndex + 1) / numberOfChunks);
        }

        /// <summary>
        /// Converts each channel and then clears the list slot, which is why the filter overload
        /// skips null entries.
        /// </summary>
        private static void ConvertNativeTypeToJson(IList<ChannelAndOutput> channels)
        {
            for (int i = 0; i < channels.Count; i++)
            {
                ConvertNativeTypeToJson(channels[i]);
                channels[i] = null;
            }
        }

        /// <summary>
        /// Moves the native arrays into the output object and clears fields for absent types. Time
        /// values are turned into strings with UsiTimeToString and stored as StringData, replacing
        /// the string field set just above.
        /// </summary>
        private static void ConvertNativeTypeToJson(ChannelAndOutput channel)
        {
            if (channel.DoubleData != null)
            {
                channel.Data.NumericData = channel.DoubleData;
            }
            else
            {
                channel.Data.NumericData = null;
            }

            if (channel.StringData != null)
            {
                channel.Data.StringData = channel.StringData;
            }
            else
            {
                channel.Data.StringData = null;
            }

            if (channel.TimeData != null)
            {
                int dataCount = channel.TimeData.Length;
                var getStringAnyway = new string[dataCount];
                for (int i = 0; i < dataCount; i++)
                {
                    getStringAnyway[i] = UsiTimeToString(channel.TimeData[i]);
                }
                channel.Data.StringData = getStringAnyway;
            }
        }

        /// <summary>
        /// Wraps the requested channels as the Y list of a single XYChannels query. It runs
        /// FillInDataFromSelection under the timeout, passing the request itself where QueryData
        /// passes null, and with no status. The first data set's Y values are returned as the
        /// unique values; First() throws if no data set was produced.
        /// </summary>
        public TDMReaderQueryUniqueValuesResponseBody QueryUniqueValues(
            TDMReaderQueryUniqueValuesRequestBody request,
            HttpAuthentication authentication,
            double startMS)
        {
            var finalResult = new ReturnedXYDataInternal();

            var query = new TDMReaderQueryDataRequestBody
            {
                ChannelSpecifications = new ChannelSpecifications
                {
                    XYChannels = new List<XYChannels>()
                }
            };
            var theXYChannels = query.ChannelSpecifications.XYChannels;
            theXYChannels.Add(new XYChannels { Ychannels = new List<OneChannelSpecifier>() });

            // This is *NOT* a copy: we specifically want the reference to the channel list
            theXYChannels.First().Ychannels.AddRange(request.ChannelSpecifications);

            // The lambda writes into finalResult, which is read after ExecuteWithTimeout returns.
            ExecuteWithTimeout(startMS, (token) =>
            {
                FillInDataFromSelection(query.ChannelSpecifications, 
                    finalResult, request, 
                    authentication, null, token, out object _);
            });

            return new TDMReaderQueryUniqueValuesResponseBody
            {
                TimeUtcOffsetHours = finalResult.TimeUtcOffsetHours,
                UniqueValues = finalResult.Data.First().ToYData()
            };
        }

        /// <summary>
        /// The budget left is TimeoutMS minus the time since startMS. With TimeoutMS 30000 and
        /// 12000 ms used, the token cancels after 18000 ms. When nothing is left,
        /// OperationCanceledException is thrown before the action runs. The remaining time is
        /// truncated to whole milliseconds, and the source is disposed once the action returns.
        /// </summary>
        private void ExecuteWithTimeout(double startMS, Action<CancellationToken> action)
        {
            var timeUsedSoFar = GetMSnow() - startMS;
            // Trick the parallel calls to return quickly when we get a timeout
            var timeLeft = TimeoutMS - timeUsedSoFar;
            if (timeLeft <= 0)
            {
                throw new OperationCanceledException();
            }

            using (CancellationTokenSource ts = new CancellationTokenSource((int)timeLeft))
            {
                CancellationToken ct = ts.Token;
                action.Invoke(ct);
            }
        }

        /// <summary>
        /// Runs a data query under the same deadline. A status object reports progress text to
        /// TraceLogger and is disposed on return. The result is finalResult unless
        /// FillInDataFromSelection outputs a non-null replacement.
        /// </summary>
        public object QueryData(TDMReaderQueryDataRequestBody queryDataRequest,
            HttpAuthentication authentication,
            double startMS)
        {
            using (var status = new AsyncStatusResult(
                authentication,
                (text) =>
                {
                    TraceLogger.Log(_tracePoint, text);
                }))
            {
                var finalResult = new ReturnedXYDataInternal();

                object returnValue = finalResult;

                ExecuteWithTimeout(startMS, (token) =>
                {
                    FillInDataFromSelection(queryDataRequest.ChannelSpecifications, finalResult, null,
                        authentication, status, token, out object realReturnValue);
                    if (realReturnValue != null)
                    {
                        // A non-null out value replaces the default ReturnedXYDataInternal result,
                        // so callers receive an object of whatever type FillInDataFromSelection
                        // produced.
                        returnValue = realReturnValue;
                    }
                });

                return returnValue;
            }
        }
    }
}
