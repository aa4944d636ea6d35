/*
 * Reads measurement data through an ASAM ODS HTTP connection by exchanging protobuf messages. A
 * helper either opens its own connection and deletes it on Dispose, or reuses a session's
 * connection URL. Each operation POSTs to {connection}/{operation} through one shared HttpClient,
 * and any non-2xx answer becomes a SkylineException. The model is fetched lazily once and used to
 * find entities and relations by base name. Queries go out as SelectStatements, and Rows flattens
 * the returned matrices into one dictionary per instance. GetChannels must run before
 * ChannelGetValues for that channel's doubles to come back as tUsiTime.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Google.Protobuf;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.TDMReader;
using NationalInstruments.Skyline.TDMReader.USI;
using Ods;
using AttributeItem = Ods.SelectStatement.Types.AttributeItem;
using Column = Ods.DataMatrix.Types.Column;
using Condition = Ods.SelectStatement.Types.ConditionItem.Types.Condition;
using ConditionItem = Ods.SelectStatement.Types.ConditionItem;

namespace NationalInstruments.TDMReader.DataNavigatorServiceHttpApi
{
    /// <summary>
    /// Creates the helpers that read files from a DataFinder through its ASAM ODS HTTP API.
    /// </summary>
    public static class IFileHelperFactory
    {
        /// <summary>
        /// Opens a connection of its own, sending the caller's user name and API key; the helper closes it.
        /// </summary>
        public static IFileHelper CreateTrustedLocal(string baseUrl, string userName, string apiKey)
        {
            // The prepare callback adds the identity headers to the connect request only, and a
            // null name or key is left out. Later requests on the connection go through Post
            // without them.
            return new FileHelperImpl(FileHelperImpl.Connect(baseUrl, null, request =>
            {
                if (userName != null) request.Headers.Add("X-User-Name", userName);
                if (apiKey != null) request.Headers.Add("X-API-Key", apiKey);
            }), true);
        }

        /// <summary>
        /// Reads through the connection of a session (ISession.Url()); the session closes it.
        /// </summary>
        public static IFileHelper CreateWithSession(string serverAndPort, string protocol)
        {
            return new FileHelperImpl(protocol + "://" + serverAndPort, false);
        }

        /// <summary>
        /// One ODS connection: model-read once, then data-read with a SelectStatement per call. HttpClient is
        /// thread-safe, so values can be read in parallel.
        /// </summary>
        public sealed class FileHelperImpl : IFileHelper, IDisposable
        {
            /// <summary>
            /// Used both as the Accept header and as the content type of every request body.
            /// </summary>
            internal const string ContentType = "application/x-asamods+protobuf";
            /// <summary>
            /// The bulk length attribute is requested only when a channel length is wanted.
            /// </summary>
            private const string BulkLength = "ni_bulk_length";
            /// <summary>
            /// One client is shared by all helpers and sessions, so Send can run on many threads at
            /// once.
            /// </summary>
            private static readonly HttpClient Client = new HttpClient();
            /// <summary>
            /// Ticks of 1904-01-01, the zero point of tUsiTime seconds. The DateTime has no kind,
            /// so no time-zone shift applies.
            /// </summary>
            private static readonly long LabviewEpoch = new DateTime(1904, 1, 1).Ticks;
            /// <summary>
            /// Gives the element type for each scalar ODS type and is used to build the typed array
            /// of a sequence column. DtByte maps to sbyte to match the cast in Scalar.
            /// </summary>
            private static readonly Dictionary<DataTypeEnum, Type> ElementTypes = new Dictionary<DataTypeEnum, Type>
            {
                { DataTypeEnum.DtString, typeof(string) }, { DataTypeEnum.DtShort, typeof(short) }, { DataTypeEnum.DtFloat, typeof(float) },
                { DataTypeEnum.DtBoolean, typeof(bool) }, { DataTypeEnum.DtByte, typeof(sbyte) }, { DataTypeEnum.DtLong, typeof(int) },
                { DataTypeEnum.DtDouble, typeof(double) }, { DataTypeEnum.DtLonglong, typeof(long) }, { DataTypeEnum.DtDate, typeof(tUsiTime) },
            };

            private readonly string _connection;
            private readonly bool _ownsConnection;
            /// <summary>
            /// Lazy uses its default thread-safe mode, so parallel first callers share one
            /// model-read. If that read fails, the exception is cached and rethrown on every later
            /// use.
            /// </summary>
            private readonly Lazy<Model> _model;
            /// <summary>
            /// Holds the ids of channels whose display type is Time. It is concurrent so that
            /// parallel GetChannels calls can add to it, and entries are never removed.
            /// </summary>
            private readonly ConcurrentDictionary<long, bool> _timeChannels = new ConcurrentDictionary<long, bool>();

            internal FileHelperImpl(string connection, bool ownsConnection)
            {
                _connection = connection;
                _ownsConnection = ownsConnection;
                // The constructor sends no request; the first call that needs the model triggers
                // model-read.
                _model = new Lazy<Model>(() => Model.Parser.ParseFrom(Post("model-read", null)));
            }

            /// <summary>
            /// POST {baseUrl}/ods; returns the connection's URL from the Location of the 201 answer.
            /// </summary>
            internal static string Connect(string baseUrl, IMessage body, Action<HttpRequestMessage> prepare)
            {
                // TrimEnd stops a base URL ending in a slash from producing //ods.
                using (var response = Send(HttpMethod.Post, baseUrl.TrimEnd('/') + "/ods", body, prepare))
                {
                    return new Uri(response.RequestMessage.RequestUri, response.Headers.Location).AbsoluteUri;
                }
            }

            /// <summary>
            /// An answer other than 2xx carries an ErrorInfo, whose reason becomes a DataFinderError.
            /// </summary>
            internal static HttpResponseMessage Send(HttpMethod method, string url, IMessage body, Action<HttpRequestMessage> prepare = null)
            {
                var request = new HttpRequestMessage(method, url);
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(ContentType));
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body.ToByteArray());
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue(ContentType);
                }
                // prepare runs last, so it can add authentication headers or replace anything set
                // above.
                prepare?.Invoke(request);
                // Blocks on the asynchronous send. On success the caller owns the returned
                // response and must dispose it.
                var response = Client.SendAsync(request).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    // The error body is parsed as a protobuf ErrorInfo. An empty reason falls back
                    // to the HTTP reason phrase.
                    var reason = ErrorInfo.Parser.ParseFrom(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult()).Reason;
                    // The response is disposed here because the caller never receives it.
                    response.Dispose();
                    throw new SkylineException(new Error(TDMReaderErrorCodes.DataFinderError, string.IsNullOrEmpty(reason) ? response.ReasonPhrase : reason));
                }
                return response;
            }

            private byte[] Post(string operation, IMessage body)
            {
                // Each operation is a POST to {connection}/{operation}, such as
                // .../ods/12/data-read. The body is read in full before the response is disposed.
                using (var response = Send(HttpMethod.Post, _connection + "/" + operation, body))
                {
                    return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
            }

            private DataMatrices Read(SelectStatement statement)
            {
                return DataMatrices.Parser.ParseFrom(Post("data-read", statement));
            }

            private Model.Types.Entity Entity(string baseName)
            {
                // Matches the base name case-insensitively. First throws if the server's model has
                // no such entity.
                return _model.Value.Entities.Values.First(e => string.Equals(e.BaseName, baseName, StringComparison.OrdinalIgnoreCase));
            }

            private static string Relation(Model.Types.Entity entity, string baseName)
            {
                // Returns the relation's own name, which the where clause needs instead of its
                // base name.
                return entity.Relations.Values.First(r => string.Equals(r.BaseName, baseName, StringComparison.OrdinalIgnoreCase)).Name;
            }

            /// <summary>
            /// The instances of entity whose relation (or attribute) equals id: the attributes named, and all
            /// instance attributes; values_limit 0 reads all values.
            /// </summary>
            private Dictionary<string, Tuple<object, DataTypeEnum>>[] Select(Model.Types.Entity entity, IEnumerable<string> attributes, string relation, long id, long valuesStart = 0, long valuesLimit = 0)
            {
                // ChannelGetValues passes its skip and limit in here; the defaults of 0 and 0 read
                // everything.
                var statement = new SelectStatement { ValuesStart = valuesStart, ValuesLimit = valuesLimit };
                statement.Columns.AddRange(attributes.Select(a => new AttributeItem { Aid = entity.Aid, Attribute = a }));
                // Adds all instance attributes of each instance after the named columns.
                statement.Columns.Add(new AttributeItem { Aid = entity.Aid, Attribute = "*", Aggregate = AggregateEnum.AgInstanceAttribute });
                // Returns only the instances whose relation or attribute equals id; the id is sent
                // as a one-element long-long array.
                statement.Where.Add(new ConditionItem { Condition = new Condition { Aid = entity.Aid, Attribute = relation, LonglongArray = new LonglongArray { Values = { id } } } });
                return Rows(Read(statement));
            }

            private static Dictionary<string, Tuple<object, DataTypeEnum>>[] Rows(DataMatrices matrices)
            {
                // A matrix's row count is the value count of its first column, and a matrix with
                // no columns adds no rows. Rows from all matrices are concatenated.
                return matrices.Matrices.SelectMany(m => Enumerable.Range(0, m.Columns.Count == 0 ? 0 : Values(m.Columns[0]).Count)
                    .Select(row => m.Columns.Where(c => c.IsNull.Count <= row || !c.IsNull[row])
                        .ToDictionary(c => c.Name.ToLowerInvariant(), c => Cell(c, row)))).ToArray();
            }

            /// <summary>
            /// One row of a column: a scalar, a typed array (a sequence type), or, for instance attributes, a
            /// value of its own type.
            /// </summary>
            private static Tuple<object, DataTypeEnum> Cell(Column column, int row)
            {
                var values = Values(column);
                // An UnknownArray cell carries its own data type, and its first value is taken as
                // the scalar.
                if (values[row] is Column.Types.UnknownArray unknown)
                {
                    return Tuple.Create(Scalar(unknown.DataType, Values(unknown), 0), unknown.DataType);
                }
                // Any other message in a cell is a sequence; its items become an array of the
                // element type found in ElementTypes.
                if (values[row] is IMessage array)
                {
                    // A date sequence holds ODS date strings, so its elements are converted
                    // through DtDate.
                    var type = column.DataType == DataTypeEnum.DsDate ? DataTypeEnum.DtDate : column.DataType - 14;
                    var items = Values(array);
                    var typed = Array.CreateInstance(ElementTypes[type], items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        typed.SetValue(Scalar(type, items, i), i);
                    }
                    // The tuple keeps the column's sequence type, not the element type.
                    return Tuple.Create((object)typed, column.DataType);
                }
                return Tuple.Create(Scalar(column.DataType, values, row), column.DataType);
            }

            /// <summary>
            /// The values of the array a oneof holds, or of an array message itself (byte[] for ByteArray).
            /// </summary>
            private static IList Values(IMessage message)
            {
                // A message with a oneof holds its array in whichever case is set; a message
                // without a oneof is itself the array.
                var oneof = message.Descriptor.Oneofs.FirstOrDefault();
                if (oneof != null)
                {
                    message = (IMessage)oneof.Accessor.GetCaseFieldDescriptor(message)?.Accessor.GetValue(message);
                    // When no case is set the list is empty, so the column yields zero rows.
                    if (message == null) return new object[0];
                }
                // The values always come from field number 1 of the array message.
                var values = message.Descriptor.FindFieldByNumber(1).Accessor.GetValue(message);
                // ByteString becomes byte[], which implements IList, so Scalar indexes bytes like
                // any other values.
                return values is ByteString bytes ? bytes.ToByteArray() : (IList)values;
            }

            private static object Scalar(DataTypeEnum type, IList values, int index)
            {
                var value = values[index];
                switch (type)
                {
                    case DataTypeEnum.DtDate:
                        return GetTime_((string)value);
                    case DataTypeEnum.DtShort:
                        // Shorts arrive boxed as int, so they must be unboxed as int before
                        // narrowing.
                        return (short)(int)value;
                    case DataTypeEnum.DtByte:
                        // Bytes come from a byte[] and are reinterpreted as signed, so 200 becomes
                        // -56.
                        return unchecked((sbyte)(byte)value);
                    default:
                        return value;
                }
            }

            public Tuple<string, Dictionary<string, Tuple<object, DataTypeEnum>>[]> ExecuteQuery(string jsonQuery)
            {
                // Parses the caller's JSON with the protobuf JSON parser and sends it unchanged.
                // The result is returned both as JSON text and as rows.
                var matrices = Read(JsonParser.Default.Parse<SelectStatement>(jsonQuery));
                return Tuple.Create(JsonFormatter.Default.Format(matrices), Rows(matrices));
            }

            public Dictionary<string, Tuple<object, DataTypeEnum>>[] GetGroups(long rootId)
            {
                var measurement = Entity("AoMeasurement");
                // The groups are the measurements whose test relation equals rootId, with all of
                // their attributes.
                return Select(measurement, new[] { "*" }, Relation(measurement, "test"), rootId);
            }

            public Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfGroup(long groupId)
            {
                return GetChannels(groupId, false);
            }

            public Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfGroupWithLength(long groupId)
            {
                return GetChannels(groupId, true);
            }

            /// <summary>
            /// Notes the double channels shown as time, whose values ChannelGetValues turns into tUsiTime.
            /// </summary>
            private Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannels(long groupId, bool withLength)
            {
                var quantity = Entity("AoMeasurementQuantity");
                // Takes every model attribute except the bulk length, which is added back at the
                // end only when withLength is set.
                var attributes = quantity.Attributes.Keys.Where(a => a != BulkLength).Concat(withLength ? new[] { BulkLength } : new string[0]);
                var rows = Select(quantity, attributes, Relation(quantity, "measurement"), groupId);
                // Records only rows whose displaytype is exactly "Time"; the comparison is ordinal
                // and case-sensitive.
                foreach (var row in rows.Where(r => r.TryGetValue("displaytype", out var display) && Equals(display.Item1, "Time")))
                {
                    // The id may arrive as any numeric type, so it is converted to long with the
                    // invariant culture.
                    _timeChannels[Convert.ToInt64(row["id"].Item1, CultureInfo.InvariantCulture)] = true;
                }
                return rows;
            }

            /// <summary>
            /// The channel's local column values from skip, at most limit of them. Doubles shown as time count
            /// seconds since 1904-01-01 on the wall clock, as tUsiTime does.
            /// </summary>
            public object ChannelGetValues(long channelId, ulong skip, ulong limit)
            {
                var column = Entity("AoLocalColumn");
                // Reads the values attribute of the local column related to the channel. Indexing
                // [0] takes the first row and throws when there is none.
                var values = (Array)Select(column, new[] { column.Attributes.Values.First(a => a.BaseName == "values").Name },
                    Relation(column, "measurement_quantity"), channelId, (long)skip, (long)Math.Min(limit, int.MaxValue))[0]["values"].Item1;
                // Values are converted only when they are doubles and GetChannels has already seen
                // the channel as Time.
                if (values is double[] doubles && _timeChannels.ContainsKey(channelId))
                {
                    // Splits each value into whole seconds and a fraction scaled by 2^64. For
                    // example, 3.25 gives sec 3 and fraction 2^62, and -0.5 gives sec -1 and
                    // fraction 2^63.
                    return Array.ConvertAll(doubles, d => new tUsiTime { sec = (long)Math.Floor(d), fraction = (ulong)((d - Math.Floor(d)) * 18446744073709551616.0) });
                }
                return values;
            }

            /// <summary>
            /// Changes whenever a file of the DataFinder changes: a digest of every test's id and version.
            /// </summary>
            public string GetCachingHash()
            {
                var test = Entity("AoTest");
                var statement = new SelectStatement();
                // Selects only the id and version of every test, with no where clause.
                statement.Columns.Add(new AttributeItem { Aid = test.Aid, Attribute = test.Attributes.Values.First(a => a.BaseName == "id").Name });
                statement.Columns.Add(new AttributeItem { Aid = test.Aid, Attribute = test.Attributes.Values.First(a => a.BaseName == "version").Name });
                // Joins every value of every row in the order returned. Test 1 at version 3 and
                // test 2 at version 5 give "1;3;2;5".
                var text = string.Join(";", Rows(Read(statement)).SelectMany(r => r.Values.Select(v => Convert.ToString(v.Item1, CultureInfo.InvariantCulture))));
                using (var sha = SHA1.Create())
                {
                    // Produces the SHA-1 digest as upper-case hex without dashes, which is 40
                    // characters.
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
                }
            }

            /// <summary>
            /// An ODS date: YYYYMMDDhhmmss and any fraction digits, counted on the wall clock (no time zone).
            /// </summary>
            public static tUsiTime GetTime_(string odsDate)
            {
                // The first 14 characters hold the date and time; a shorter string makes Substring
                // throw.
                var wallClock = DateTime.ParseExact(odsDate.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                var digits = odsDate.Substring(14);
                // Any remaining characters are read as fraction digits, at most 28 of them. An
                // input of "20200101120000" followed by "5" gives 0.5.
                var fraction = digits.Length == 0 ? 0m : decimal.Parse("0." + digits.Substring(0, Math.Min(digits.Length, 28)), CultureInfo.InvariantCulture);
                // Counts seconds from 1904 on the same wall clock, and a fraction of 0.5 becomes
                // 2^63.
                return new tUsiTime { sec = (wallClock.Ticks - LabviewEpoch) / TimeSpan.TicksPerSecond, fraction = (ulong)(fraction * 18446744073709551616m) };
            }

            public Dictionary<string, Tuple<object, DataTypeEnum>> GetRoot(long fileId) => throw new NotSupportedException();

            public Dictionary<string, Tuple<object, DataTypeEnum>>[] GetGroups(long rootId, long maxCount) => throw new NotSupportedException();

            public Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfGroup(long groupId, long maxCount) => throw new NotSupportedException();

            public Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfGroupWithLength(long groupId, long maxCount) => throw new NotSupportedException();

            public Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfFile(long fileId) => throw new NotSupportedException();

            public Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfFile(long fileId, long maxCount) => throw new NotSupportedException();

            public void Dispose()
            {
                // Only a helper that opened its own connection deletes it; a session-based helper
                // leaves that to the session.
                if (_ownsConnection)
                {
                    // Sends a DELETE on the connection URL; a failure throws out of Dispose.
                    Send(HttpMethod.Delete, _connection, null).Dispose();
                }
            }
        }
    }
}
