/*
 * Reads one X/Y grouping of TDMS channel data for the FillInData service, post-processes it, and
 * can also serve a grouping from a stored result by hash. FillInDataForOneGrouping resolves each Y
 * channel and an optional X channel through local caching, picks a data subset from the window or
 * from the X values, and reads all channels in parallel. It then runs sort, filter, calculated
 * functions, grouping and decimation in that order, all on one shared ChannelAndOutput list.
 * Positions in that list matter throughout: Y channels come first and a resolved X channel sits
 * last. Channels read in full from the source are written into the local cache as single-channel
 * TDMS files, but reads narrowed to a subset are not cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.TDMReader.Decimation;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Skyline.TDMReader.USI;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary> implements FillInData webservice method </summary>
    public partial class TdmsProcessing : IDisposable
    {
        internal partial class CacheDataGroup
        {
            /// <summary>
            /// Loads a stored grouping for a hash into finalResult.Data[grouping] through
            /// StuffOrFetch and returns whether that worked. It returns false both when nothing is
            /// found and when any exception is thrown, so callers see a single failure signal.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "I want protection against exceptions. We fall through and handle things correctly.")]
            private bool FetchData(string hash, XYChannels groupingItem, ReturnedXYDataInternal finalResult, DataWindow window, List<IUnknown> refCountedFiles, int grouping, bool useX, HttpAuthentication authentication)
            {
                try
                {
                    // The call is made with false as its first argument; a false result is traced
                    // as a missing file for this hash.
                    if (!StuffOrFetch(false, hash, finalResult, grouping, refCountedFiles, useX, authentication))
                    {
                        if (_tracePoint.IsEnabled)
                        {
                            TraceLogger.Log(_tracePoint, "Fetch file not found: " + hash);
                        }
                        return false;
                    }

                    // These counts only feed the trace line below. An X channel counts as one
                    // channel, so an X of 100 points plus two Y channels of 100 points gives
                    // channels 3 and total points 300.
                    var channels = 0;
                    var totalPoints = 0;
                    var group = finalResult.Data[grouping];
                    if (group.X != null)
                    {
                        channels++;
                        totalPoints += group.X.NumericData.Length;
                    }
                    foreach (var yItem in group.Y)
                    {
                        channels++;
                        totalPoints += yItem.NumericData.Length;
                    }
                    if (_tracePoint.IsEnabled)
                    {
                        TraceLogger.Log(_tracePoint, "Fetched: " + hash + ", channels: " + channels.ToString() + ", total points: " + totalPoints.ToString());
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // This is logged even when the trace point is disabled, unlike the other trace
                    // lines here; the exception is swallowed and the method falls through to
                    // return false.
                    TraceLogger.Log(_tracePoint, "exception fetching: " + hash + ", e: " + ex.ToString());
                }
                return false;
            }

            /// <summary>
            /// Returns the distinct values sorted in ascending order. Collection stops once max
            /// distinct values are seen; a max of 0 (none given) collects them all. A null array
            /// is returned as null.
            /// </summary>
            private T[] UniqueValues<T>(T[] items, int max)
            {
                if (items != null)
                {
                    var set = new HashSet<T>();
                    foreach (var value in items)
                    {
                        if (set.Add(value))
                        {
                            // Stopping counts the first max distinct values in array order, not
                            // the smallest ones. For example, [5, 3, 5, 1, 9] with max 3 stops at
                            // {5, 3, 1} and returns [1, 3, 5], so 9 is never seen. Since the count
                            // is at least 1 after an add, a max of 0 never matches.
                            if (set.Count == max)
                                break;
                        }
                    }
                    var result = new List<T>(set.Count);
                    result.AddRange(set);
                    result.Sort();
                    items = result.ToArray();
                }
                return items;
            }

            private void CalculateUniqueValues(OneChannelDataInternal item, int max)
            {
                // Numeric and string arrays are de-duplicated independently with the same max, and
                // a null array stays null.
                item.NumericData = UniqueValues(item.NumericData, max);
                item.StringData = UniqueValues(item.StringData, max);
            }

            private void FillInDataAndPossiblyCacheResult(ChannelAndOutput channel, DataSubset dataSubset, DataTypeDeconstructed dataType, CachingChannelData cacheChannelData, AsyncStatusResult status)
            {
                // The service reads the data first, so the cache branch below can rely on
                // channel.Data and channel.Channel being populated.
                _service.FillInData(channel, dataSubset, dataType, status, cacheChannelData);
                if (cacheChannelData != null)
                {
                    // When the data came from the local cache, the channel is swapped for a
                    // simulated channel. That channel reports the original TDMS type and length
                    // stored with the cache entry, so later steps see the source's type rather
                    // than the cache file's.
                    if (cacheChannelData.FileLoadedFromLocalCache)
                    {
                        channel.Data.DataType = TdmsDataTypeToString(cacheChannelData.OriginalDataTypeIfLoaded);
                        channel.Channel = new SimulatedTdmsChannel(cacheChannelData.OriginalDataTypeIfLoaded, cacheChannelData.ChannelLengthIfLoaded);
                    }
                    else
                    {
                        // The original TDMS type is stored as a numeric CachedDataType property on
                        // the cached channel. A later load from cache can then restore it as
                        // OriginalDataTypeIfLoaded.
                        var perChannelProperties = new List<List<KeyValuePair<string, object>>>();
                        var channelProperties = new List<KeyValuePair<string, object>>();
                        perChannelProperties.Add(channelProperties);
                        channelProperties.Add(new KeyValuePair<string, object>("CachedDataType", (double) channel.Channel.TdmsDataType));
                        // cache the results if needed...
                        var channelList = new List<ChannelAndOutput> {channel};
                        var channelsToWrite = new List<ChannelAndOutput>(channelList);
                        // The cache entry is keyed by the channel's hash and cache path, and it is
                        // built by writing a temp file that is then moved into the cache.
                        WriteToTempFileThenIntoCache(cacheChannelData.Hash, cacheChannelData.CachePath, _fileFetcher, _traceLogger, _tracePoint,
                            tempPath =>
                            {
                                // Every cache file holds exactly one group named Group0 and one
                                // channel named Channel0, whatever the source names were.
                                WriteToNewTdmsFile(null, channelsToWrite, tempPath, "Group0", index => "Channel0", perChannelProperties, null);
                            });
                    }
                }
            }
            /// <summary>
            /// Builds finalResult.Data[grouping] and appends any extra outputs from
            /// calculated-function splits to extraDataReturned. Y channels take indexes 0 to
            /// yChannelsCount-1 in allChannels and cachingChannelData, and a resolved X channel
            /// takes index yChannelsCount. Those indexes tie the two arrays together, so the order
            /// of adds below must not change.
            /// </summary>
            private void FillInDataForOneGrouping(XYChannels groupingItem, ReturnedXYDataInternal finalResult, DataWindow window, List<IUnknown> refCountedFiles, int grouping, HttpAuthentication authentication, AsyncStatusResult status, List<XYDataInternal> extraDataReturned, CancellationToken cancellationToken)
            {
                var sw = new Stopwatch();
                sw.Start();
                var groupingOutput = new XYDataInternal(grouping);
                // The output is stored in finalResult before any work, so even the early return
                // for zero Y channels leaves an (empty) entry for this grouping.
                finalResult.Data[grouping] = groupingOutput;
                // groupingOutputs[0] is always this grouping's own output. Later entries come from
                // function splits and pair by index with calculatedFunctionChannelSplits.
                var groupingOutputs = new List<XYDataInternal>(new[] { groupingOutput });
                var yChannelsCount = groupingItem.Ychannels.Count;
                var totalChannelsCount = yChannelsCount + 1;
                var allChannels = new List<ChannelAndOutput>(totalChannelsCount);
                var xChannel = groupingItem.Xchannel;
                var hasX = false;
                TraceLogger.Log(_tracePoint, "grouping: " + grouping.ToString() + ", " + (xChannel == null).ToString());
                TraceLogger.Log(_tracePoint, "yChannelsCount: " + yChannelsCount.ToString());
                // The Y list is pre-sized with nulls so it can be filled by index in the loop
                // below.
                groupingOutput.Y = new List<OneChannelDataInternal>(new OneChannelDataInternal[yChannelsCount]);
                // One slot more than the Y count, so that index yChannelsCount can hold the X
                // channel's caching data; it stays null when there is no resolved X.
                var cachingChannelData = new CachingChannelData[totalChannelsCount];
                for (var i = 0; i < yChannelsCount; i++)
                {
                    var yChannel = groupingItem.Ychannels[i];
                    CachingChannelData cacheChannelData;
                    // cacheChannelData is null when no caching applies to this channel. It is kept
                    // per index so the parallel fill can read from or write to the cache for that
                    // channel.
                    var channel = ResolveChannelUsingLocalCaching(refCountedFiles, authentication, yChannel, out cacheChannelData);
                    cachingChannelData[i] = cacheChannelData;
                    groupingOutput.Y[i] = _service.AllocateAndInitializeData(channel);
                    allChannels.Add(new ChannelAndOutput {Channel = channel, Data = groupingOutput.Y[i], CancellationToken = cancellationToken});
                }
                // With no Y channels, nothing is read, and the X channel is neither resolved nor
                // assigned.
                if (yChannelsCount == 0)
                {
                    // we won't ever have an x with no y, too unusual...
                    return;
                }

                var xFilledInAlready = false;
                if (xChannel != null)
                {
                    hasX = true;
                    TraceLogger.Log(_tracePoint, "grouping: " + grouping.ToString() + ", " + xChannel.ToString());
                    CachingChannelData cacheChannelData;
                    var channel = ResolveChannelUsingLocalCaching(refCountedFiles, authentication, xChannel, out cacheChannelData);
                    // The X caching entry goes in the last slot, matching X's position at the end
                    // of allChannels.
                    cachingChannelData[yChannelsCount] = cacheChannelData;
                    groupingOutput.X = _service.AllocateAndInitializeData(channel);
                    allChannels.Add(new ChannelAndOutput {Channel = channel, Data = groupingOutput.X, CancellationToken = cancellationToken});
                }
                else if (allChannels.Any() && UseWaveformProperties(window))
                {
                    // With no X channel, waveform properties on the first Y channel may produce a
                    // synthetic X. When they do, hasX and xFilledInAlready both become true, so
                    // the parallel fill skips the last channel.
                    UseWaveformProperties(groupingOutput, allChannels, ref hasX, ref xFilledInAlready);
                }

                TraceLogger.Log(_tracePoint, "FillInDataFromSelection internal, took: " + sw.ElapsedMilliseconds.ToString() + "ms");
                // The stopwatch is restarted per phase so that each trace line reports only its
                // own phase.
                sw.Restart();
                // decimation constraints
                var constraints = GetConstraints(window);

                DataSubset subset = null;
                // A subset is only chosen here when there is no sort; with a sort, Sort later
                // works on whole-length data and subset stays null.
                if (string.IsNullOrEmpty(window?.Sort))
                {
                    if (!hasX)
                    {
                        // use channel properties to choose a subset
                        // if hasX, a sort choose the subset
                        subset = new DataSubset();
                        // The first Y channel's DataCount is the total length used to place the
                        // window, and it is cast to int.
                        int total = (int)allChannels.First().Channel.DataCount;
                        subset.CalculateUndefinedX(total, window, hasX);
                        if (!subset.HasOffset)
                        {
                            subset = null; // not worth the potential complexity of the subset path if we don't even have an offset
                        }
                    }
                    else 
                    {
                        // sort based on xChannel
                        var channel = allChannels[yChannelsCount];
                        // When the channel is backed by cached bulk data, its TDMS type is used
                        // instead of the resolved channel's.
                        var dataType = new DataTypeDeconstructed((cachingChannelData[yChannelsCount]?.CachedBulkData ?? channel.Channel).TdmsDataType);
                        // A subset can only be derived from numeric X values, so string or
                        // timestamp X channels, or a missing window, leave subset null.
                        if (window != null && !(dataType.IsString || dataType.IsDateTime))
                        {
                            if (!xFilledInAlready)
                            {
                                xFilledInAlready = true;
                                // X is read here with subset still null, so the whole X channel is
                                // read, and xFilledInAlready stops the parallel loop from reading
                                // it again.
                                FillInDataAndPossiblyCacheResult(channel, subset, dataType, cachingChannelData[yChannelsCount], status);
                            }
                            if (channel.DoubleData != null)
                            {
                                // Has to be double for this to work...
                                subset = new DataSubset();
                                // The subset is located by searching the X values against the
                                // decimation constraints, not by point index.
                                subset.CalculateGivenX(channel.DoubleData, constraints);
                                if (subset.HasOffset)
                                {
                                    // shift over only the piece we want...
                                    var subsetDoubleData = new double[subset.Count];
                                    // Only X is trimmed here. For example, OffsetStart 100 and
                                    // Count 50 copy X values 100 to 149 into a new 50-point array,
                                    // while the Y channels are read later through the same subset.
                                    for (var i = 0; i < subset.Count; i++)
                                    {
                                        subsetDoubleData[i] = channel.DoubleData[i + subset.OffsetStart];
                                    }
                                    channel.DoubleData = subsetDoubleData;
                                }
                                else
                                {
                                    subset = null; // not worth the potential complexity of the subset path if we don't even have an offset
                                }
                            }
                        }
                    }
                }

                if (subset != null && !subset.ReturningAllData)
                {
                    // Clearing the entry makes FillInDataAndPossiblyCacheResult skip writing, so
                    // partial reads never become cache entries. Entries that were loaded from
                    // cache are kept, because their type and length still need restoring.
                    for (var i = 0; i < cachingChannelData.Length; i++)
                    {
                        var cachingChannelDatum = cachingChannelData[i];
                        if (cachingChannelDatum != null && !cachingChannelDatum.FileLoadedFromLocalCache)
                        {
                            cachingChannelData[i] = null; // we won't cache if we're not returning all the data.
                        }
                    }
                }

                // Each iteration works on its own ChannelAndOutput and its own caching slot. An
                // exception thrown in the body, including cancellation, surfaces from Parallel.For
                // as an AggregateException.
                Parallel.For(0, allChannels.Count, i =>
                {
                    // The last index is X, whether it was read above for the subset or built from
                    // waveform properties.
                    if (xFilledInAlready && i == allChannels.Count - 1)
                    {
                        return; // don't do this one twice...
                    }
                    cancellationToken.ThrowIfCancellationRequested();

                    var channel = allChannels[i];
                    // The data type is taken from cached bulk data when present, as in the X read
                    // above.
                    var dataType = new DataTypeDeconstructed((cachingChannelData[i]?.CachedBulkData ?? channel.Channel).TdmsDataType);
                    FillInDataAndPossiblyCacheResult(channel, subset, dataType, cachingChannelData[i], status);
                });

                if (sw.ElapsedMilliseconds > 10)
                {
                    TraceLogger.Log(_tracePoint, "FillInDataFromSelection.FillInData internal, took: " + sw.ElapsedMilliseconds.ToString() + "ms");
                }
                sw.Restart();

                if (allChannels.Count == 0)
                {
                    // none passed!  return nothing.
                    return;
                }

                // All channels in a grouping are taken to share the length read of the first one,
                // which is the subset's when a window narrowed the read.
                long channelLengthIn = GetChannelCount(allChannels.First());
                // ASSUMPTION: everything except sorting/grouping/filtering channels is y data value...
                int specialChannels =
                    ChannelCountFromOptionalList(window?.SortChannels) +
                    ChannelCountFromOptionalList(window?.GroupChannels) +
                    (string.IsNullOrEmpty(window?.Filter) ? 0 : ChannelCountFromOptionalList(window?.FilterChannels));
                // Group, filter (only with a filter) and sort channels are appended after the real
                // Y channels, so the real Y count is the total minus those special lists.
                var originalYChannels = groupingItem.Ychannels.Count - specialChannels;
                // Sort runs first, before filtering, functions and grouping. It permutes every
                // channel and removes the sort channels from the end of allChannels, so later
                // steps see fewer special channels.
                Sort(groupingItem, allChannels, grouping, channelLengthIn, groupingOutput, subset, finalResult, originalYChannels, ref hasX);

                // Filtering may shorten the data, so channelLengthIn is passed by ref and the
                // shortened length flows into the function and grouping steps. The subset offset
                // is passed so filtering can relate positions back to the source, and it is 0
                // without a subset.
                FilterResultsForOneGroup(groupingItem, allChannels, grouping, ref channelLengthIn, finalResult, TraceLogger, ref hasX, subset?.OffsetStart ?? 0);

                // The function step may split the channels into extra lists, each with its own
                // entry added to groupingOutputs; the first list is always allChannels.
                var calculatedFunctionChannelSplits = new List<List<ChannelAndOutput>> { allChannels };
                CalculateFunctionForOneGroup(groupingItem, allChannels, grouping, channelLengthIn, finalResult, status, hasX, TraceLogger, groupingOutputs, calculatedFunctionChannelSplits);
                DoGrouping(groupingItem, allChannels, grouping, channelLengthIn, finalResult, hasX, calculatedFunctionChannelSplits, groupingOutputs);
                // Group channels are removed only after DoGrouping has used them. The count passed
                // is the Y channel count minus the number of group channels.
                DeleteSpecialChannelsFromEnd(groupingItem, allChannels, grouping, finalResult, groupingItem.DataWindow?.GroupChannels,
                    groupingItem.Ychannels.Count -
                    ChannelCountFromOptionalList(groupingItem.DataWindow?.GroupChannels));

                // decimate/convert each grouping...
                for (int i = 0; i < calculatedFunctionChannelSplits.Count; i++)
                {
                    // The split at index i is decimated into groupingOutputs[i], so the two lists
                    // must stay the same length.
                    var cgList = calculatedFunctionChannelSplits[i];
                    var cgItem = groupingOutputs[i];
                    if (i > 0)
                    {
                        // The first split reuses the constraints built earlier, and each later
                        // split gets a new object from GetConstraints rather than sharing that
                        // one.
                        constraints = GetConstraints(window);
                    }
                    DecimateAndConvertToJson(window, cgItem, cgList, hasX, constraints, subset);
                }

                // Index 0 is already in finalResult.Data[grouping], so only the extra split
                // outputs are returned here; with no splits, the range is empty.
                extraDataReturned.AddRange(groupingOutputs.GetRange(1, groupingOutputs.Count - 1));

                if (sw.ElapsedMilliseconds > 10)
                {
                    TraceLogger.Log(_tracePoint, "FillInDataFromSelection.Decimation internal, took: " + sw.ElapsedMilliseconds.ToString() + "ms");
                }
            }

            /// <summary>
            /// Decimation runs on the native arrays before they are converted for JSON output.
            /// </summary>
            private void DecimateAndConvertToJson(DataWindow window, XYDataInternal groupingOutput, List<ChannelAndOutput> allChannels, bool hasX, DecimationConstraints constraints, DataSubset subset)
            {
                DoDecimation(window, constraints, groupingOutput, allChannels, hasX, subset);
                ConvertNativeTypeToJson(allChannels);
            }

            /// <summary>
            /// Builds a synthetic X from the first channel's waveform properties when wf_increment
            /// is non-zero and there is a start offset or a start time. It does not change hasX
            /// when those properties are missing or the increment is zero.
            /// </summary>
            private static void UseWaveformProperties(XYDataInternal groupingOutput, List<ChannelAndOutput> allChannels, ref bool hasX, ref bool xFilledInAlready)
            {
                var firstChannel = allChannels.First().Channel;
                var properties = firstChannel.GetProperties();
                tUsiTime? wf_start_time = null;
                double wf_increment;
                var wf_start_offset = 0.0;
                var hasStartTime = false;
                var hasOffset = false;
                var propStr = "wf_start_time";
                // Each property is optional. The two has flags record presence, because a present
                // offset of 0.0 and an absent offset are treated differently below.
                if (properties.Contains(propStr))
                {
                    hasStartTime = true;
                    wf_start_time = properties[propStr].GetValue<tUsiTime>();
                }
                propStr = "wf_start_offset";
                if (properties.Contains(propStr))
                {
                    hasOffset = true;
                    wf_start_offset = properties[propStr].GetValue<double>();
                }
                propStr = "wf_increment";
                if (properties.Contains(propStr))
                {
                    wf_increment = properties[propStr].GetValue<double>();
                    // An increment alone is not enough: without an offset or a start time there is
                    // no origin for the axis.
                    if (wf_increment != 0.0 && (hasOffset || hasStartTime))
                    {
                        // at least an increment and an offset or a start time, valid X!

                        if (wf_start_offset == 0.0 && hasStartTime)
                        {
                            // convert to absolute time...
                            var dataTime = new tUsiTime[firstChannel.DataCount];
                            // A zero offset with a start time gives absolute timestamps. Any
                            // non-zero offset takes the numeric branch instead, even when a start
                            // time exists.
                            var xChannel = CreateSyntheticX(allChannels, groupingOutput, dataTime, null, Tdms.TdmsDataType.TimeStamp);
                            xChannel.Channel = new SimulatedTdmsChannel(Tdms.TdmsDataType.TimeStamp, firstChannel.DataCount);

                            Debug.Assert(wf_start_time != null, "wf_start_time != null");
                            // convert time properties in XYDataInternal
                            for (var i = 0; i < firstChannel.DataCount; i++)
                            {
                                // Each timestamp is computed from the start time plus increment
                                // times i, not from the previous timestamp.
                                dataTime[i] = GetIthTime(wf_start_time.Value, wf_increment, i);
                            }
                        }
                        else
                        {
                            // number series
                            var data = new double[firstChannel.DataCount];
                            // This branch also covers a present zero offset with no start time,
                            // which gives a series starting at 0.
                            var xChannel = CreateSyntheticX(allChannels, groupingOutput, null, data, Tdms.TdmsDataType.DoubleFloat);
                            xChannel.Channel = new SimulatedTdmsChannel(Tdms.TdmsDataType.DoubleFloat, firstChannel.DataCount);

                            var seconds = wf_start_offset;
                            for (var i = 0; i < firstChannel.DataCount; i++)
                            {
                                // For example, offset 2.0 and increment 0.5 give X values 2.0,
                                // 2.5, 3.0 and so on, one per point of the first channel.
                                data[i] = seconds + wf_increment*i;
                            }
                        }

                        // The X is fully built here, so the caller must not read it again in the
                        // parallel fill.
                        hasX = true;
                        xFilledInAlready = true;
                    }
                }
            }

            /// <summary>
            /// tUsiTime is a value type, so the copy in time is shifted and the caller's start time
            /// stays unchanged.
            /// </summary>
            private static tUsiTime GetIthTime(tUsiTime value, double increment, int i)
            {
                var time = value;
                AddOffsetToTime(ref time, increment*i);
                return time;
            }

            private void Sort(XYChannels groupingItem, List<ChannelAndOutput> allChannels, int grouping, long channelLengthIn, XYDataInternal groupingOutput, DataSubset subset, ReturnedXYDataInternal finalResult, int originalYChannels, ref bool hasX)
            {
                // Sorting only happens with a sort string, but the sort channels are removed from
                // the end of allChannels in both cases.
                if (!string.IsNullOrEmpty(groupingItem.DataWindow?.Sort))
                {
                    // With a subset that has an offset, only the subset's length is sorted. For
                    // example, Max 150 and OffsetStart 100 sort 50 points.
                    long channelLength = subset?.HasOffset == true ? subset.Max - subset.OffsetStart : channelLengthIn;
                    var sortData = ParseSortString(groupingItem.DataWindow?.Sort, groupingItem, allChannels, channelLength, hasX, originalYChannels,
                        ChannelCountFromOptionalList(groupingItem.DataWindow?.SortChannels));
                    if (sortData == null)
                    {
                        return;
                    }
                    if (!hasX)
                    {
                        // no x, make one up from the indexes
                        var offset = 0;
                        // Without an offset, the synthetic X covers the first channel's
                        // undecimated length, starting at index 0.
                        int count = allChannels.First().Data.UndecimatedLength;
                        if (subset?.HasOffset == true)
                        {
                            offset = subset.OffsetStart;
                            count = subset.Count;
                        }
                        // ParseSortString has already run with the old hasX, so a sort key of x
                        // there got a null channel rather than this synthetic one.
                        CreateSyntheticX(allChannels, groupingOutput, offset, count);
                        hasX = true;
                    }

                    // order starts as the identity permutation 0 to channelLength-1, and the sort
                    // then rearranges these indexes, not the data.
                    var order = new List<int>(new int[channelLength]);
                    for (var i = 0; i < channelLength; i++)
                    {
                        order[i] = i;
                    }
                    // List.Sort is not stable, so points whose keys all compare equal may end in
                    // any relative order.
                    order.Sort((x, y) => SortChannel.CompareAll(sortData, x, y));

                    // reorder every channel to match the sorted order...
                    foreach (var channel in allChannels)
                    {
                        if (channel.DoubleData != null)
                        {
                            var sortedDoubleData = new double[channel.DoubleData.Length];
                            for (var i = 0; i < channelLength; i++)
                            {
                                // sorted[i] = data[order[i]]; for example, order [2, 0, 1] turns
                                // values [a, b, c] into [c, a, b]. Every array kind of every
                                // channel, including X, gets the same permutation so the points
                                // stay aligned.
                                sortedDoubleData[i] = channel.DoubleData[order[i]];
                            }
                            channel.DoubleData = sortedDoubleData;
                        }
                        if (channel.StringData != null)
                        {
                            var sortedStringData = new string[channel.StringData.Length];
                            for (var i = 0; i < channelLength; i++)
                            {
                                sortedStringData[i] = channel.StringData[order[i]];
                            }
                            channel.StringData = sortedStringData;
                        }
                        if (channel.TimeData != null)
                        {
                            var sortedTimeData = new tUsiTime[channel.TimeData.Length];
                            for (var i = 0; i < channelLength; i++)
                            {
                                sortedTimeData[i] = channel.TimeData[order[i]];
                            }
                            channel.TimeData = sortedTimeData;
                        }
                    }
                }
                // The count passed is the Y channel count minus the number of sort channels, the
                // same split point used for s indexes in ParseSortString.
                DeleteSpecialChannelsFromEnd(groupingItem, allChannels, grouping, finalResult, groupingItem.DataWindow?.SortChannels,
                    groupingItem.Ychannels.Count -
                    ChannelCountFromOptionalList(groupingItem.DataWindow?.SortChannels));
            }

            /// <summary>
            /// Turns a comma-separated sort string into one SortChannel per key, in priority order.
            /// An optional leading - makes a key descending. x means the X channel, yN means real Y
            /// channel N, and sN means sort channel N. A bad index throws BadValue, and a
            /// non-numeric N throws from Convert.ToInt32.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
            private SortChannel[] ParseSortString(string sort, XYChannels groupingItem, List<ChannelAndOutput> allChannels, long channelLength, bool hasX, int originalYChannels, int sortChannelCount)
            {
                SortChannel[] sortData = null;
                {
                    {
                        // Without an X, one extra key is allowed because x can still be named, and
                        // it then maps to a null channel.
                        var channels = allChannels.Count;
                        if (!hasX)
                        {
                            channels++;
                        }
                        var parsed = sort.Split(',');
                        // For example, with two Y channels and an X, "y0,y1,x" is accepted, while
                        // four keys would throw.
                        if (parsed.Length > channels)
                        {
                            // bogus string which specifies more sorts than channels available...
                            Debug.Assert(hasX || allChannels.Count > 1, "sort string needs channels to work with.");
                            throw new SkylineException(new Error(TDMReaderErrorCodes.BadValue, sort));
                        }
                        sortData = new SortChannel[parsed.Length];
                        for (var i = 0; i < parsed.Length; i++)
                        {
                            var increasing = true;
                            var channelIndex = 0;
                            var str = parsed[i];
                            // For example, "-y1" sorts Y channel 1 in descending order.
                            if (str.StartsWith("-", StringComparison.Ordinal))
                            {
                                increasing = false;
                                str = str.Substring(1);
                            }
                            if (string.Equals(str, "x", StringComparison.Ordinal))
                            {
                                // A present X is the last entry of allChannels; -1 marks that
                                // there is no X yet.
                                channelIndex = hasX ? allChannels.Count - 1 : -1;
                            }
                            else if (str.StartsWith("y", StringComparison.Ordinal))
                            {
                                // Only the real Y channels can be named with y. Indexes at or
                                // above originalYChannels belong to group, filter or sort channels
                                // and are rejected.
                                var index = Convert.ToInt32(str.Substring(1));
                                if (index < originalYChannels)
                                {
                                    channelIndex = index;
                                }
                                else
                                {
                                    throw new SkylineException(new Error(TDMReaderErrorCodes.BadValue, sort));
                                }
                            }
                            else if (str.StartsWith("s", StringComparison.Ordinal))
                            {
                                // Sort-channel numbers are relative to the first sort channel, which
                                // comes last in Ychannels. For example, with 3 Y, group or filter
                                // channels before 2 sort channels, "s1" maps to index 4.
                                var index = Convert.ToInt32(str.Substring(1)) + groupingItem.Ychannels.Count - sortChannelCount;
                                // Anything outside the sort channels' block at the end of
                                // Ychannels, such as s2 when there are only 2 sort channels, is
                                // rejected.
                                if (index >= groupingItem.Ychannels.Count - sortChannelCount && index < groupingItem.Ychannels.Count)
                                {
                                    channelIndex = index;
                                }
                                else
                                {
                                    throw new SkylineException(new Error(TDMReaderErrorCodes.BadValue, sort));
                                }
                            }

                            SortChannel sortChannel;
                            {
                                // A key that starts with none of x, y or s keeps channelIndex 0,
                                // and so sorts on the first Y channel.
                                sortChannel = new SortChannel(channelIndex == -1 ? null : allChannels[channelIndex], increasing);
                            }

                            sortData[i] = sortChannel;
                        }
                    }
                }
                return sortData;
            }
        }
    }
}
