/*
 * Caches decimated XY query results as single-group TDMS files whose names come from a hash of the
 * channel identities and window settings, and reads them back into the result. GetDecimatingHash
 * produces the key, returning null when caching does not apply. StuffOrFetch then either writes
 * one grouping of the result into the cache through WriteToTempFileThenIntoCache and
 * WriteToNewTdmsFile, or resolves the cached file and rebuilds that grouping from it. The nested
 * helpers turn time and string channels into doubles for decimation and back, compare data rows
 * for sorting, and work out which index range of a channel falls inside an X window.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using NationalInstruments.Skyline.FileFetcherUtilities;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.TDMReader;
using NationalInstruments.Skyline.TDMReader.Decimation;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.TDMReader.DataNavigatorServiceHttpApi;
using NationalInstruments.Tdms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Skyline.TDMReader.USI;
using ReturnedCachePath = System.Collections.Generic.Dictionary<string, string>;

namespace NationalInstruments.Skyline.TDMReader
{
    public partial class TdmsProcessing : IDisposable
    {
        /// <summary>
        /// Internal form of an XY query result, serialized with Newtonsoft JSON and converted to
        /// the public ReturnedXYData by ToReturnedXYData.
        /// </summary>
        internal class ReturnedXYDataInternal
        {
            [JsonProperty("data")]
            public List<XYDataInternal> Data { get; set; }

            public double TimeUtcOffsetHours { get; set; }

            [JsonProperty("error")]
            public XYDataError Error { get; set; }

            /// <summary>
            /// Newtonsoft's ShouldSerialize convention: the "error" property is left out of the
            /// JSON whenever Error is null.
            /// </summary>
            public bool ShouldSerializeError()
            {
                return Error != null;
            }

            /// <summary>
            /// Copies the offset, converts the data list element by element, and turns Error into a
            /// top-level error entry with one per-group entry for each inner error.
            /// </summary>
            internal ReturnedXYData ToReturnedXYData()
            {
                ReturnedXYData toReturn = new ReturnedXYData();
                toReturn.TimeUtcOffsetHours = TimeUtcOffsetHours;
                if (Data != null)
                {
                    toReturn.Data = new List<XYData>(Data.Count);
                    foreach (XYDataInternal d in Data)
                    {
                        // A null element stays null instead of being dropped, so list positions
                        // still match grouping numbers, which StuffOrFetch uses directly as
                        // indexes.
                        toReturn.Data.Add(d?.ToXYData());
                    }
                }
                if (Error != null)
                {
                    List<PerGroupErrorEntry> perGroupEntries = new List<PerGroupErrorEntry>();
                    // The top-level name, code and message always come from this fixed error code;
                    // only the inner errors carry the specific details.
                    ErrorCode error = SkylineErrorCodes.OneOrMoreErrorsOccurred;
                    toReturn.Error = new ErrorEntry()
                    {
                        Name = error.Name,
                        Code = (int)error.NumericCode,
                        Message = error.Message,
                        InnerErrors = perGroupEntries,
                        Args = new List<string>(),
                    };
                    // Each inner error becomes a PerGroupErrorEntry, and a missing group number
                    // becomes group 0.
                    foreach (XYDataError innerError in Error.InnerErrors)
                    {
                        perGroupEntries.Add(new PerGroupErrorEntry()
                        {
                            Name = innerError.Name,
                            Code = innerError.Code,
                            Message = innerError.Message,
                            Group = innerError.Group ?? 0,
                            Args = new List<string>(),
                        });
                    }
                }
                return toReturn;
            }
        }

        internal partial class CacheDataGroup
        {
            /// <summary>
            /// With stuff set, it writes finalResult.Data[grouping] into the cache file for hash;
            /// otherwise it reads that file back into the same slot. It returns false only when the
            /// fetcher gives no cache path, or when stuffing meets a channel with string data.
            /// Write failures are logged and still return true. The channel written as "0" is X,
            /// and Y channels follow as "1", "2" and so on; fetching depends on that naming.
            /// </summary>
            [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
            private bool StuffOrFetch(bool stuff, string hash, ReturnedXYDataInternal finalResult, int grouping, 
                List<IUnknown> refCountedFiles, bool useX, HttpAuthentication authentication)
            {
                if (stuff)
                {
                    // An empty path means the fetcher offers no place for this hash, so nothing is
                    // written.
                    string cachePath = _fileFetcher.GetDownloadedLocalFileWithDesiredExtension(hash, ".tdms");
                    if (string.IsNullOrEmpty(cachePath))
                        return false;

                    try
                    {
                        // The grouping number is used directly as an index into the result list;
                        // any exception from here on is caught below.
                        XYDataInternal internalData = finalResult.Data[grouping];
                        List<List<KeyValuePair<string, object>>> properties = new List<List<KeyValuePair<string, object>>>();
                        if (internalData.Y != null)
                        {
                            List<ChannelAndOutput> channelData = new List<ChannelAndOutput>();
                            // X goes through the loop first, but a null X is skipped. The name
                            // callback therefore adds one to the index when there is no X.
                            // Example: X present with two Y channels gives names "0", "1", "2"; X
                            // missing gives "1", "2". Either way "0" means X.
                            bool hasX = internalData.X != null;
                            foreach (OneChannelDataInternal data in new OneChannelDataInternal[] { internalData.X }.Concat(internalData.Y))
                            {
                                if (data != null)
                                {
                                    // String-valued channels are not cached, and returning here
                                    // happens before any file is written.
                                    if (data.StringData != null && data.StringData.Any())
                                    {
                                        return false;
                                    }
                                    channelData.Add(new ChannelAndOutput() { Data = data });
                                    List<KeyValuePair<string, object>> currentProperties = new List<KeyValuePair<string, object>>();
                                    // Properties and channelData are appended in the same branch,
                                    // so properties[i] describes channelData[i], which is how
                                    // WriteToNewTdmsFile pairs them.
                                    properties.Add(currentProperties);
                                    // These four property names are the ones the fetch branch
                                    // reads back. The length is stored as a double because
                                    // WriteToNewTdmsFile only writes bool, double or string
                                    // properties, and fetch reads it as double and casts it back
                                    // to int.
                                    currentProperties.Add(new KeyValuePair<string, object>("CachedDataType", data.DataType));
                                    currentProperties.Add(new KeyValuePair<string, object>("CachedDecimated", data.Decimated));
                                    currentProperties.Add(new KeyValuePair<string, object>("LossyDecimation", data.LossyDecimation));
                                    currentProperties.Add(new KeyValuePair<string, object>("CachedUndecimatedLength", (double)data.UndecimatedLength));
                                }
                            }

                            WriteToTempFileThenIntoCache(hash, cachePath, _fileFetcher, _traceLogger, _tracePoint, (tempPath) =>
                            {
                                WriteToNewTdmsFile(null, channelData, tempPath, "0", (i) => (hasX ? i : i + 1).ToString(), 
                                                   perChannelProperties: properties);
                            });

                            TraceLogger.Log(_tracePoint, "Stuffed: " + cachePath);
                        }
                        else
                        {
                            TraceLogger.Log(_tracePoint, "no y channels: " + stuff + ", " + hash + ", " + grouping);
                        }
                    }
                    catch
                    {
                        // Removes any partly written cache file so a later fetch cannot pick it
                        // up. The method still returns true after this.
                        DeleteWithoutException(cachePath);
                        TraceLogger.Log(_tracePoint, "Failed to stuff: " + cachePath);
                    }
                }
                else
                {
                    // Fetch only looks up a file that is already present for the hash and the
                    // caller's API key; an empty path is a cache miss.
                    string cachePath = _fileFetcher.GetAlreadyDownloadedFile(FileFetcherFileId.Create(hash, authentication.ApiKey), ".tdms");
                    if (string.IsNullOrEmpty(cachePath))
                        return false;

                    OneChannelDataInternal xChannel = null;
                    List<OneChannelDataInternal> yChannels = new List<OneChannelDataInternal>();

                    // The cache file is opened through the service's normal file resolution, using
                    // the file path as the specifier, with refCountedFiles passed along as for any
                    // other source file.
                    ChannelSpecifierInternal temporarySpecifier = new ChannelSpecifierInternal(null, cachePath);
                    var resolved = _service.ResolveFile(refCountedFiles, temporarySpecifier, string.Empty, authentication);
                    // Only the first channel group is read, since the write path puts every
                    // channel into a single group named "0".
                    foreach (ITdmChannel channel in resolved.File.GetChannelGroups()[0].GetChannels())
                    {
                        // The channel named "0" is the cached X. It is dropped when useX is false,
                        // so the rebuilt grouping has only Y channels.
                        bool isX = string.Equals(channel.Name, "0", StringComparison.Ordinal);
                        if(useX || !isX)
                        { 
                            OneChannelDataInternal currentChannel = new OneChannelDataInternal();
                            // When the channel cannot be read as doubles, NumericData stays unset
                            // and only the cached metadata is filled in.
                            double[] asDouble = channel.GetData<double>();
                            if (asDouble != null)
                            {
                                currentChannel.NumericData = asDouble;
                            }
                            currentChannel.DataType = channel.GetProperty("CachedDataType").GetValue<string>(); 
                            currentChannel.Decimated = channel.GetProperty("CachedDecimated").GetValue<bool>();
                            currentChannel.LossyDecimation = channel.GetProperty("LossyDecimation").GetValue<bool>();
                            currentChannel.UndecimatedLength = (int)channel.GetProperty("CachedUndecimatedLength").GetValue<double>();
                            if (isX)
                                xChannel = currentChannel;
                            else
                                yChannels.Add(currentChannel);
                        }
                    }

                    // The slot is replaced with a fresh XYDataInternal rather than merged into. X
                    // is set only when the file had a "0" channel and useX allowed it.
                    finalResult.Data[grouping] = new XYDataInternal(grouping);
                    XYDataInternal result = finalResult.Data[grouping];
                    result.Y = yChannels;
                    if (xChannel != null)
                        result.X = xChannel;
                }

                return true;
            }

            /// <summary>
            /// Gets a per-instance temp folder inside the cache and empties and recreates it. It
            /// then lets writePath produce temp.tdms there, moves the file to cachePath (or checks
            /// the file already there), and registers it with the fetcher. Exceptions are logged
            /// and swallowed, so callers never see a failure. The finally block removes the temp
            /// folder on every path.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We catch and then return an appropriate response.")]
            internal static void WriteToTempFileThenIntoCache(string fileName, string cachePath, IFileFetcher fileFetcher, ITraceLogger traceLogger, TracePoint tracePoint, Action<string> writePath)
            {
                string tempFolderInstanceInCachePath = string.Empty;
                try
                {
                    tempFolderInstanceInCachePath = fileFetcher.GetTempFolderInstanceInCachePath();
                    string tempPath = Path.Combine(tempFolderInstanceInCachePath, "temp.tdms");
                    // Clearing the folder first makes sure files left by an earlier run cannot be
                    // moved into the cache by mistake.
                    DeleteFolderWithoutException(tempFolderInstanceInCachePath);
                    Directory.CreateDirectory(tempFolderInstanceInCachePath);

                    writePath(tempPath);
                    FileFetcherShared.MoveTempFileToDestinationOrVerifyDestination(cachePath, tempPath);
                    // The fetcher is told about the file only after the move, so a failed write or
                    // move never registers a cache entry.
                    fileFetcher.AddedLocalFile(cachePath);
                }
                catch (Exception e)
                {
                    traceLogger?.Log(tracePoint, "Error writing to temp file: {0}", e.ToString());
                }
                finally
                {
                    traceLogger?.Log(tracePoint, "Successful write: {0}, {1}", cachePath, tempFolderInstanceInCachePath);
                    DeleteFolderWithoutException(tempFolderInstanceInCachePath);
                }
            }
            /// <summary>
            /// Creates a TDMS streaming file opened for writing at path, lets addProperties add
            /// file-level properties, and adds one channel group with optional group properties.
            /// One channel is added for each ChannelAndOutput, in order. Each channel's type is
            /// picked by what data is present: TimeData, then StringData, then Data.StringData, and
            /// doubles last. The file is disposed before path is returned.
            /// </summary>
            internal static string WriteToNewTdmsFile(Action<TdmsFile> addProperties, List<ChannelAndOutput> channelData, 
                                                        string path, string channelGroupName, Func<int, string> channelName, 
                                                        List<List<KeyValuePair<string, object>>> perChannelProperties = null,
                                                        List<KeyValuePair<string, object>> groupProperties = null)
            {
                using (TdmsFile file = new TdmsFile(path, new TdmsFileOptions(TdmsFileFormat.NI_Streaming, TdmsFileAccess.Write)))
                {
                    if (addProperties != null)
                        addProperties(file);
                    TdmsChannelGroup group = file.AddChannelGroup(channelGroupName);
                    if (groupProperties != null)
                    {
                        foreach (KeyValuePair<string, object> property in groupProperties)
                        {
                            object propValue = property.Value;
                            // Group properties are written as Boolean for bool values and as
                            // String for everything else, doubles included.
                            TdmsPropertyDataType valueType = TdmsPropertyDataType.String;
                            if (propValue != null && propValue.GetType() == typeof(bool))
                                valueType = TdmsPropertyDataType.Boolean;
                            group.AddProperty(property.Key, valueType, propValue); 
                        }
                    }

                    List<TdmsChannel> channels = new List<TdmsChannel>();
                    int index = 0;
                    foreach (ChannelAndOutput channelAndOutput in channelData)
                    {
                        TdmsChannel newChannel = null;
                        bool foundData = false;
                        bool hasDoubleData = channelAndOutput.DoubleData?.Any() == true;
                        // The lambda captures index, so each channel gets its name from the
                        // callback with the position it has when it is added.
                        Action<TdmsDataType> addChannel = (type) =>
                        {
                            newChannel = new TdmsChannel(channelName(index), type);
                            group.AddChannel(newChannel);
                            channels.Add(newChannel);
                        };

                        if (channelAndOutput.TimeData?.Any() == true)
                        {
                            PrecisionDateTime[] times = new PrecisionDateTime[channelAndOutput.TimeData.Length];
                            for (int t = 0; t < channelAndOutput.TimeData.Length; t++)
                            {
                                var time = channelAndOutput.TimeData[t];
                                // Each sec/fraction pair is turned into a timestamp with
                                // DateTimeKind.Local.
                                times[t] = PrecisionDateTime.FromLabViewTime(time.sec, time.fraction, DateTimeKind.Local);
                            }
                            addChannel(TdmsDataType.TimeStamp);
                            newChannel.AppendData(times);
                            foundData = true;
                        }

                        if (!foundData && channelAndOutput.StringData?.Any() == true)
                        {
                            addChannel(TdmsDataType.String);
                            newChannel.AppendData(channelAndOutput.StringData);
                            foundData = true;
                        }

                        if(!foundData)
                        {
                            var innerData = channelAndOutput.Data?.StringData;
                            if (innerData?.Any() == true)
                            {
                                // Inner string data is written as timestamps only when the stored
                                // data type text exactly matches the TimeStamp enum name;
                                // otherwise it is written as strings.
                                if (string.Equals(channelAndOutput.Data.DataType, (TdmsDataType.TimeStamp).ToString(), StringComparison.Ordinal))
                                {
                                    PrecisionDateTime[] times = new PrecisionDateTime[innerData.Length];
                                    for (int t = 0; t < innerData.Length; t++)
                                    {
                                        // Each string is converted by GetTime_ into a sec/fraction
                                        // pair, which is then treated like TimeData.
                                        var time = IFileHelperFactory.FileHelperImpl.GetTime_(innerData[t]);
                                        times[t] = PrecisionDateTime.FromLabViewTime(time.sec, time.fraction, DateTimeKind.Local);
                                    }
                                    addChannel(TdmsDataType.TimeStamp);
                                    newChannel.AppendData(times);
                                }
                                else
                                {
                                    addChannel(TdmsDataType.String);
                                    newChannel.AppendData(innerData);
                                }
                                foundData = true;
                            }
                        }

                        // When no other kind of data matched, a double channel is still added,
                        // even if it gets no values. foundData then stays false, so no properties
                        // are written for that empty channel.
                        if (!foundData)
                        {
                            addChannel(TdmsDataType.DoubleFloat);
                            if (hasDoubleData)
                            {
                                newChannel.AppendData(channelAndOutput.DoubleData);
                                foundData = true;
                            }
                            else
                            {
                                if (channelAndOutput.Data?.NumericData?.Any() == true)
                                {
                                    newChannel.AppendData(channelAndOutput.Data.NumericData.ToArray());
                                    foundData = true;
                                }
                            }
                        }

                        // Per-channel properties are matched by position. index goes up for every
                        // entry, including empty ones, so later channels stay lined up with their
                        // property lists.
                        if (foundData && perChannelProperties != null && perChannelProperties.Count > index && perChannelProperties[index] != null)
                        {
                            foreach (KeyValuePair<string, object> property in perChannelProperties[index])
                            {
                                object propValue = property.Value;
                                TdmsPropertyDataType valueType = TdmsPropertyDataType.String;
                                // Channel properties are written as Boolean for bool, Double for
                                // double, and String for any other value.
                                if (propValue != null && propValue.GetType() == typeof(bool))
                                    valueType = TdmsPropertyDataType.Boolean;
                                else if (propValue != null && propValue.GetType() == typeof(double))
                                    valueType = TdmsPropertyDataType.Double;
                                newChannel.AddProperty(property.Key, valueType, propValue);
                            }
                        }

                        ++index;
                    }
                }
                return path;
            }

            /// <summary>
            /// Returns null, so nothing is cached, when hashing is off, when the window uses a
            /// filter, function, output object names, GroupBy or a positive GroupStride, or when
            /// there is no visual decimation. Otherwise it builds a key from the window fields and
            /// each channel, and hashes it. Example: two Y channels and no X give "B" + window
            /// fields + "\ty1\ty2\tnull\t" before hashing.
            /// </summary>
            private string GetDecimatingHash(XYChannels groupingItem, DataWindow window, bool calculateDecimatingHash,
                                             List<IUnknown> refCountedFiles, HttpAuthentication authentication)
            {
                if (!calculateDecimatingHash ||
                    !string.IsNullOrEmpty(window?.Filter) ||
                    !string.IsNullOrEmpty(window?.Function) ||
                    groupingItem.DataWindow?.OutputObjectNames != null ||
                    !string.IsNullOrEmpty(window?.GroupBy) ||
                    (window?.GroupStride ?? 0) > 0)
                {
                    return null; // Currently unsupported
                }

                bool shouldCache = false;
                // Caching is tied to visual decimation, which needs a non-null, non-zero
                // Decimatex.
                if (SpecifierHasVisualDecimation(window))
                {
                    shouldCache = true;
                }

                if (!shouldCache)
                {
                    TraceLogger.Log(_tracePoint, "no decimation, so not hashing");
                    return null;
                }

                string hash = "\t";
                // Y channels come first and X last. A missing channel adds the literal "null", so
                // "no X" gives a different key from any real channel.
                foreach (OneChannelSpecifier specifier in groupingItem.Ychannels.Concat(new OneChannelSpecifier[] { groupingItem.Xchannel }))
                {
                    if (specifier == null)
                    {
                        hash += "null\t";
                    }
                    else
                    {
                        hash += GetDecimatingHashForChannel(specifier, refCountedFiles, authentication) + "\t";
                    }
                }

                // Changing the "B" prefix or the field order changes every key, and files stored
                // under earlier keys would no longer be found.
                hash = "B" + GetDecimatingWindowHash(window) + hash;
                TraceLogger.Log(_tracePoint, "Hashing: " + hash);
                return HashStringToBase32(hash);
            }

            /// <summary>
            /// Hashes the UTF-8 bytes of the key with SHA-256 and base32-encodes the 32-byte
            /// digest. The same key text always gives the same cache file name.
            /// </summary>
            public static string HashStringToBase32(string hash)
            {
                using (SHA256 sha256Hash = SHA256.Create())
                {
                    byte[] data = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(hash));
                    return Base32EncodingHelper.ToBase32String(data);
                }
            }

            /// <summary>
            /// Joins fifteen window fields with commas. string.Join writes null values as empty
            /// text, so an unset field still keeps its position.
            /// </summary>
            private string GetDecimatingWindowHash(DataWindow window)
            {
                return string.Join(",", new object[] { window.Decimatex, window.Xmin, window.Xmax, window.ShowLines,
                                                      window.ShowPoints, window.Xlog, window.Ylog, window.Ymin,
                                                      window.Ymax, window.Decimatey, window.Sort, window.IgnoreXforDecimation,
                                                      window.UseWaveformProperties, window.XminStringData, window.XmaxStringData });
            }

            /// <summary>
            /// Builds "FileId_GroupName_ChannelName". When the service flag is set and the resolved
            /// file has a non-empty CachingHash, it appends "_" plus that hash, so the key also
            /// depends on that file-level hash.
            /// </summary>
            public string GetDecimatingHashForChannel(OneChannelSpecifier specifier, List<IUnknown> refCountedFiles, HttpAuthentication authentication)
            {
                string specifierHash = string.Empty;
                if (_service._cacheDataFinder)
                {
                    var resolvedFile = _service.ResolveFile(refCountedFiles, specifier, authentication);
                    string currentSpecifierHash = resolvedFile?.File?.CachingHash;
                    if (!string.IsNullOrEmpty(currentSpecifierHash))
                    {
                        specifierHash ="_" + currentSpecifierHash;
                        _service.TraceLogger.Log(_service._tracePoint, "Using service hash: " + specifierHash);
                    }
                }

                return specifier.FileId + "_" + specifier.GroupName + "_" + specifier.ChannelName + specifierHash;
            }

            /// <summary>
            /// Any non-zero Decimatex, negative values included, counts as decimation requested.
            /// </summary>
            private static bool SpecifierHasVisualDecimation(DataWindow window)
            {
                return window?.Decimatex != null && window.Decimatex != 0;
            }

            /// <summary>
            /// Compares two row indexes of one sort channel. A null channel stands for the implicit
            /// row order, and descending order is done by swapping the indexes. When a channel has
            /// both string and time data, strings win; doubles are used only when neither is set.
            /// </summary>
            private class SortChannel
            {
                private readonly ChannelAndOutput _channel; // Null = implicit index
                private readonly bool _isString;
                private readonly bool _ascending;
                private readonly bool _implicit;

                // Sorting these will be handled differently
                private readonly bool _isTime;

                public SortChannel(ChannelAndOutput channel, bool ascending)
                {
                    _channel = channel;
                    _implicit = channel == null;
                    // These flags test for null, not emptiness, so an empty StringData array still
                    // selects string comparison.
                    _isString = channel?.StringData != null;
                    _isTime = channel?.TimeData != null;
                    _ascending = ascending;
                }

                public int Compare(int index1, int index2)
                {
                    if(!_ascending)
                    {
                        int temp = index1;
                        index1 = index2;
                        index2 = temp;
                    }

                    if(_implicit)
                    {
                        return index1.CompareTo(index2);
                    }
                    else if(_isString)
                    {
                        return string.CompareOrdinal(_channel.StringData[index1], _channel.StringData[index2]);
                    }
                    else if(_isTime)
                    {
                        return tUsiTime.Compare(_channel.TimeData[index1], _channel.TimeData[index2]);
                    }
                    else
                    {
                        // double.CompareTo puts NaN before every number, so NaN rows come first in
                        // ascending order.
                        return _channel.DoubleData[index1].CompareTo(_channel.DoubleData[index2]);
                    }
                }

                /// <summary>
                /// Checks if every item in index1 is equal to its respective item in index2.  Sorted channels must be
                /// in order of priority.
                /// </summary>
                public static int CompareAll(SortChannel[] sorts, int index1, int index2)
                {
                    // The result is the first non-zero comparison in priority order. It is zero
                    // when all channels tie or when the array is empty.
                    int toReturn = 0;
                    foreach (SortChannel s in sorts)
                    {
                        if (s == null) // End of the list of sort channels
                            break;
                        toReturn = s.Compare(index1, index2);
                        if (toReturn != 0)
                            break;
                    }

                    return toReturn;
                }
            }

            /// <summary>
            /// Converts timestamps into double offsets from the earliest time, so they can be
            /// decimated as numbers, and converts decimated offsets back. The minimum is taken over
            /// both the data and the extra min/max times, so both arrays share one origin.
            /// </summary>
            private class OffsetTime
            {
                /// <summary>
                /// These start at the extreme values so the first timestamp seen replaces both.
                /// </summary>
                private tUsiTime _min = new tUsiTime() { fraction = 0xFFFFFFFFFFFFFFFF, sec = long.MaxValue };
                private tUsiTime _max = new tUsiTime() { fraction = 0x0000000000000000, sec = long.MinValue };

                public OffsetTime(tUsiTime[] time, tUsiTime[] minMaxTimes, out double[] asDouble, out double[] minMaxAsDouble)
                {
                    int count = time.Length;
                    asDouble = new double[count];
                    int minMaxCount = minMaxTimes?.Length ?? 0;
                    minMaxAsDouble = minMaxCount > 0 ? new double[minMaxCount] : null;
                    for (int i = 0; i < count + minMaxCount; i++)
                    {
                        // The first count indexes read from time, and the rest read from
                        // minMaxTimes, so both arrays go through one loop.
                        var t = i < count ? time[i] : minMaxTimes[i - count];
                        if (t.sec < _min.sec)
                        {
                            _min = t;
                        }
                        else if (t.sec == _min.sec && t.fraction < _min.fraction)
                        {
                            _min = t;
                        }

                        if (t.sec > _max.sec)
                        {
                            _max = t;
                        }
                        else if (t.sec == _max.sec && t.fraction > _max.fraction)
                        {
                            _max = t;
                        }
                    }

                    for (int i = 0; i < count + minMaxCount; i++)
                    {
                        var t = i < count ? time[i] : minMaxTimes[i - count];
                        // The offset is whole seconds from the minimum plus fraction divided by
                        // ulong.MaxValue. The minimum's own fraction is not subtracted, so offsets
                        // count from the start of its second. Example: min sec 100, t sec 103 with
                        // half the maximum fraction gives 3.5.
                        double diffAsDouble = (t.sec - _min.sec) + (((double)t.fraction) / ((double)0xFFFFFFFFFFFFFFFF));
                        if (i < count)
                            asDouble[i] = diffAsDouble;
                        else
                            minMaxAsDouble[i - count] = diffAsDouble;
                    }
                }

                public void FromDoubleToTime(double[] decimatedDouble, out tUsiTime[] asTime)
                {
                    int count = decimatedDouble.Length;
                    asTime = new tUsiTime[count];
                    for (int i = 0; i < count; i++)
                    {
                        double currentD = decimatedDouble[i];
                        asTime[i] = new tUsiTime();
                        // Offsets are non-negative, so the cast gives the floor. Example: 3.5
                        // becomes sec min+3 with a fraction of half of ulong.MaxValue, which
                        // undoes the forward mapping.
                        long wholeSecondDiff = (long)currentD;
                        asTime[i].sec = _min.sec + wholeSecondDiff;
                        double remainingDiff = currentD - wholeSecondDiff;
                        asTime[i].fraction = (ulong)(remainingDiff * 0xFFFFFFFFFFFFFFFF);
                    }
                }
            }

            /// <summary>
            /// Maps each distinct string to an integer code, in order of first appearance, so a
            /// string channel can be decimated as doubles and the codes turned back into strings
            /// afterwards.
            /// </summary>
            private class StringDecimation
            {
                private string[] _strings;
                private Dictionary<string, int> _map = new Dictionary<string, int>();

                public StringDecimation(string[] stringData, out double[] asDouble)
                {
                    int count = stringData.Length;
                    // Sized to the input length, which is the most distinct strings there can be;
                    // only the first _map.Count slots are filled.
                    _strings = new string[count];
                    asDouble = new double[count];
                    for (int i = 0; i < count; i++)
                    {
                        string s = stringData[i];
                        // Example: ["a","b","a"] gives codes 0, 1, 0, with _strings[0] = "a" and
                        // _strings[1] = "b".
                        if (!_map.TryGetValue(s, out int index))
                        {
                            // new one
                            index = _map.Count;
                            _map[s] = index;
                        }
                        _strings[index] = s;
                        asDouble[i] = index;
                    }
                }

                public void FromDoubleToString(double[] decimatedDouble, out string[] asString)
                {
                    int count = decimatedDouble.Length;
                    asString = new string[count];
                    for (int i = 0; i < count; i++)
                    {
                        double currentD = decimatedDouble[i];
                        // The (int) cast drops any fractional part, so each decimated value has to
                        // be one of the codes made by the constructor.
                        asString[i] = _strings[(int)currentD];
                    }
                }
            }
        }

        /// <summary>
        /// Holds a channel's cache path, hash and load state; it has no logic of its own.
        /// </summary>
        private class CachingChannelData
        {
            public string CachePath { get; set; }

            public string Hash { get; set; }

            public TdmsDataType OriginalDataTypeIfLoaded { get; set; }

            public long ChannelLengthIfLoaded { get; set; }

            public bool FileLoadedFromLocalCache { get; set; }

            public ITdmChannel CachedBulkData { get; set; }
        }

        private class DataTypeDeconstructed
        {
            public bool IsDouble { get; set; }
            public bool IsFloat { get; set; }
            public bool IsString { get; set; }
            public bool IsDateTime { get; set; }

            /// <summary>
            /// At most one flag is set. Data types other than these four leave all flags false.
            /// </summary>
            public DataTypeDeconstructed(TdmsDataType type)
            {
                switch (type)
                {
                    case TdmsDataType.Single:
                        IsFloat = true;
                        break;
                    case TdmsDataType.DoubleFloat:
                        IsDouble = true;
                        break;
                    case TdmsDataType.String:
                        IsString = true;
                        break;
                    case TdmsDataType.TimeStamp:
                        IsDateTime = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Works out the index range [OffsetStart, Max) of a channel that falls inside the X
        /// window, with Count = Max − OffsetStart. HasOffset means the range is a strict, non-empty
        /// part of the data, or that the result must be empty. PositiveMonotonic means X never
        /// decreases.
        /// </summary>
        private class DataSubset
        {
            /// <summary>
            /// Without an X channel, the row index is the X value. Xmin is rounded up and clamped
            /// at 0, and Xmax is rounded up and clamped at count. Example: count 10, Xmin 2.3, Xmax
            /// 5.5 gives rows 3..6 (Count 3), or 2..7 (Count 5) when decimating. With an X channel
            /// or no window, all data is returned and HasOffset stays false.
            /// </summary>
            public void CalculateUndefinedX(int count, DataWindow window, bool hasX)
            {
                DataCountAll = count;
                Count = count;
                Max = count;
                if (!hasX && window != null)
                {
                    double min = window.Xmin ?? 0;
                    OffsetStart = (int)Math.Ceiling(Math.Max(0, min));
                    double max = window.Xmax ?? count;
                    Max = (int)Math.Min(Math.Ceiling(max), count);
                    // The emptiness check uses the raw window bounds. Example: count 10 with Xmin
                    // 10, or any negative Xmax, returns no data.
                    if (max < 0 || min >= count)
                    {
                        SetEmpty();
                        return;
                    }
                    //  x[2] = 1 = xMax  for 3 elements in x between 0 and 3, should output 2 elements (x[0],x[1])
                    AddOnePointOutsideWindow(window?.Decimatex);
                }
                PositiveMonotonic = true;
            }

            private void NoSingleSubsetPossible()
            {
                SetEmpty();
                HasOffset = false;
                PositiveMonotonic = false;
            }

            /// <summary>
            /// In one pass, start is the first index with x ≥ Min and end is the first with x ≥ Max
            /// (exclusive). A NaN or any decrease means no single range can be found. Example: x =
            /// [0,1,2,3,4] with Min 1 and Max 3 gives indexes 1..3 (Count 2), or 0..4 (Count 4)
            /// with positive Bins.
            /// </summary>
            public void CalculateGivenX(double[] x, DecimationConstraints constraints)
            {
                DataCountAll = x.Length;
                Count = x.Length;
                Max = Count;
                int start = 0;
                int end = x.Length;
                bool foundStart = false;
                bool foundEnd = false;
                bool couldHaveOffset = false;
                for (int i = 0; i < x.Length; i++)
                {
                    double val = x[i];
                    if (double.IsNaN(val))
                    {
                        NoSingleSubsetPossible();
                        return;
                    }
                    if (!foundStart && val >= constraints.X.Min)
                    {
                        foundStart = true;
                        start = i;
                    }
                    if (!couldHaveOffset)
                    {
                        // This is set once any value lies in [Min, Max). If none does, the result
                        // is empty even when start and end were found, such as values that jump
                        // over the window.
                        couldHaveOffset = val >= constraints.X.Min && val < constraints.X.Max;
                    }
                    if (!foundEnd && val >= constraints.X.Max)
                    {
                        foundEnd = true;
                        end = i;
                    }
                    if (i > 0 && val < x[i - 1])
                    {
                        NoSingleSubsetPossible();
                        return;
                    }
                }
                PositiveMonotonic = true;
                // end − start ≤ 0 also covers windows where Max is not above Min.
                if (!couldHaveOffset || end - start <= 0)
                {
                    SetEmpty();
                    return;
                }
                OffsetStart = start;
                Max = end;
                AddOnePointOutsideWindow(constraints.X?.Bins);
            }

            private void SetEmpty()
            {
                Count = 0;
                Max = 0;
                OffsetStart = 0;
                HasOffset = true; // we must return empty floats
            }

            /// <summary>
            /// When decimating, this widens the range by one index on each side, within the data
            /// bounds, and then sets Count and HasOffset. Count still holds the full data length on
            /// entry, so it is used as the upper bound.
            /// </summary>
            private void AddOnePointOutsideWindow(int? decimateX)
            {
                int originalCount = Count;
                // Count is still the full length here, so zero means the channel has no data at
                // all.
                if (Count == 0)
                {
                    SetEmpty();
                    return; // no changes since window is empty
                }
                else if (decimateX > 0)
                {
                    if (OffsetStart > 0)
                    {
                        OffsetStart--;
                    }
                    if (Max < originalCount) // arithmethic comparison because max is count at this point
                    {
                        Max++;
                    }
                }

                Count = Max - OffsetStart;
                // HasOffset ends up false when the range covers all the data, or when widening
                // leaves it empty.
                HasOffset = Count != originalCount && Count > 0;
            }

            /// <summary>
            /// True only when there is no offset and the range ends at the full length. After
            /// NoSingleSubsetPossible, Max is 0, so this is false unless the data is empty.
            /// </summary>
            public bool ReturningAllData { get { return !HasOffset && Max == DataCountAll; } }
            public bool HasOffset { get; private set; }
            public int Count { get; private set; }
            public int OffsetStart { get; private set; }
            public int Max { get; private set; }
            public bool PositiveMonotonic { get; private set; }
            private int DataCountAll { get; set; }
        }
    }
}
