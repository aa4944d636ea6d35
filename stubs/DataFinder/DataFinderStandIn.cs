// Stand-in for the DataFinder server's ASAM ODS HTTP API (protobuf bodies, application/x-asamods+protobuf): a
// loopback HttpListener serving the TDMS files of one folder, read through the TDMS library stand-in, as ODS
// instances: a Test (AoTest) per file, a Measurement (AoMeasurement) per group, a MeaQuantity
// (AoMeasurementQuantity) per channel and a LocalColumn (AoLocalColumn) holding its values; TDMS properties are
// instance attributes. POST /ods opens a connection (trusted: any X-User-Name/X-API-Key; session: Basic
// authentication with the one user name and password, ContextVariables "datafinder" = its name);
// POST /ods/{n}/model-read, POST /ods/{n}/data-read (SelectStatement on one entity: "*", named and instance
// attributes, "=" conditions, row_start/row_limit, values_start/values_limit), DELETE /ods/{n}. Errors: ErrorInfo, 4xx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Google.Protobuf;
using NationalInstruments;
using NationalInstruments.Tdms;
using Ods;
using Column = Ods.DataMatrix.Types.Column;
using Condition = Ods.SelectStatement.Types.ConditionItem.Types.Condition;
using ErrorCode = Ods.ErrorInfo.Types.ErrorCodeEnum;

namespace TDMReader.Stubs
{
    public sealed class DataFinderStandIn : IDisposable
    {
        private const string ContentType = "application/x-asamods+protobuf";
        private static readonly string[] Names = { "Test", "Measurement", "MeaQuantity", "LocalColumn" };  // aid = index + 1
        private static readonly string[] BaseNames = { "AoTest", "AoMeasurement", "AoMeasurementQuantity", "AoLocalColumn" };
        private static readonly string[] Parents = { null, "test", "measurement", "measurement_quantity" };  // to entity index - 1
        private static readonly Dictionary<string, DataTypeEnum>[] Attributes =
        {
            Common(),
            Common(),
            Common(("description", DataTypeEnum.DtString), ("datatype", DataTypeEnum.DtEnum), ("ni_bulk_length", DataTypeEnum.DtLonglong)),
            Common(("values", DataTypeEnum.DtUnknown)),
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder, _userName, _password, _dataFinder;
        private readonly HashSet<string> _connections = new HashSet<string>();
        private int _lastConnection;

        /// <summary>Serves folder on 127.0.0.1:port (0: a free port) until disposed.</summary>
        public DataFinderStandIn(string folder, int port, string userName, string password, string dataFinder)
        {
            _folder = folder;
            _userName = userName;
            _password = password;
            _dataFinder = dataFinder;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public void Dispose() => _listener.Close();

        private static Dictionary<string, DataTypeEnum> Common(params (string Name, DataTypeEnum Type)[] more)
        {
            var attributes = new Dictionary<string, DataTypeEnum> { { "id", DataTypeEnum.DtLonglong }, { "name", DataTypeEnum.DtString }, { "version", DataTypeEnum.DtString } };
            foreach (var attribute in more) attributes.Add(attribute.Name, attribute.Type);
            return attributes;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (var response = context.Response)
                {
                    byte[] body;
                    try
                    {
                        body = Answer(context.Request, response);
                    }
                    catch (Exception e)
                    {
                        var ods = e as OdsException;
                        response.StatusCode = ods?.Status ?? 500;
                        body = new ErrorInfo { ErrCode = ods?.Code ?? ErrorCode.AoSystemProblem, Reason = e.Message }.ToByteArray();
                    }
                    response.ContentType = ContentType;
                    response.ContentLength64 = body.Length;
                    response.KeepAlive = false;   // a connection per request: under Mono a kept one can go stale between calls
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private byte[] Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var input = new MemoryStream();
            request.InputStream.CopyTo(input);
            var path = request.Url.AbsolutePath.TrimEnd('/').Split('/');
            if (path.Length == 2 && path[1] == "ods" && request.HttpMethod == "POST")
            {
                Login(request.Headers["Authorization"], ContextVariables.Parser.ParseFrom(input.ToArray()));
                var id = (++_lastConnection).ToString(CultureInfo.InvariantCulture);
                _connections.Add(id);
                response.StatusCode = 201;
                response.AddHeader("Location", Url + "/ods/" + id);
                return new byte[0];
            }
            if (path.Length < 3 || path[1] != "ods" || !_connections.Contains(path[2]))
            {
                throw new OdsException(404, ErrorCode.AoSessionNotActive, "No connection at " + request.Url.AbsolutePath);
            }
            switch (path.Length == 3 ? request.HttpMethod : path[3])
            {
                case "DELETE":
                    _connections.Remove(path[2]);
                    response.StatusCode = 204;
                    return new byte[0];
                case "model-read":
                    return Model().ToByteArray();
                case "data-read":
                    return DataRead(SelectStatement.Parser.ParseFrom(input.ToArray())).ToByteArray();
                default:
                    throw new OdsException(404, ErrorCode.AoNotImplemented, "Unknown request " + request.HttpMethod + " " + request.Url.AbsolutePath);
            }
        }

        /// <summary>A session login (basic authentication) must name the one user, password and DataFinder.</summary>
        private void Login(string authorization, ContextVariables variables)
        {
            if (authorization == null)
            {
                return;
            }
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring("Basic ".Length)));
            var dataFinder = variables.Variables.TryGetValue("datafinder", out var value) ? value.StringArray?.Values.FirstOrDefault() : null;
            if (credentials != _userName + ":" + _password || dataFinder != _dataFinder)
            {
                throw new OdsException(401, ErrorCode.AoAccessDenied, "Login of '" + credentials.Split(':')[0] + "' on '" + dataFinder + "' refused");
            }
        }

        private static Model Model()
        {
            var model = new Model();
            for (int e = 0; e < Names.Length; e++)
            {
                var entity = new Model.Types.Entity { Name = Names[e], BaseName = BaseNames[e], Aid = e + 1 };
                foreach (var attribute in Attributes[e])
                {
                    entity.Attributes.Add(attribute.Key, new Model.Types.Attribute { Name = attribute.Key, BaseName = attribute.Key == "ni_bulk_length" ? "" : attribute.Key, DataType = attribute.Value });
                }
                if (e > 0)
                {
                    entity.Relations.Add(Parents[e], new Model.Types.Relation { Name = Parents[e], BaseName = Parents[e], EntityName = Names[e - 1], EntityBaseName = BaseNames[e - 1], EntityAid = e, RangeMin = 1, RangeMax = 1 });
                }
                model.Entities.Add(entity.Name, entity);
            }
            return model;
        }

        private sealed class Instance
        {
            public Dictionary<string, object> Values;
            public List<TdmsProperty> Properties = new List<TdmsProperty>();
            public TdmsChannel Channel;
        }

        /// <summary>The instances of every entity, numbered in file (by name), group and channel order.</summary>
        private List<Instance>[] Load(List<TdmsFile> open)
        {
            var all = Names.Select(n => new List<Instance>()).ToArray();
            foreach (var path in Directory.GetFiles(_folder, "*.tdms").OrderBy(p => p, StringComparer.Ordinal))
            {
                var file = new TdmsFile(path, new TdmsFileOptions(TdmsFileFormat.ExpandedTdms, TdmsFileAccess.Read));
                open.Add(file);
                var test = Add(all, 0, 0, Path.GetFileName(path), file.GetProperties());
                test.Values["version"] = File.GetLastWriteTimeUtc(path).Ticks + "-" + new FileInfo(path).Length;
                foreach (var group in file.GetChannelGroups())
                {
                    var measurement = Add(all, 1, (long)test.Values["id"], group.Name, group.GetProperties());
                    foreach (var channel in group.GetChannels())
                    {
                        var quantity = Add(all, 2, (long)measurement.Values["id"], channel.Name, channel.GetProperties());
                        quantity.Values["datatype"] = (int)OdsType(channel.TdmsDataType);
                        quantity.Values["ni_bulk_length"] = channel.DataCount;
                        Add(all, 3, (long)quantity.Values["id"], channel.Name, null).Channel = channel;
                    }
                }
            }
            return all;
        }

        /// <summary>TDMS properties named like an application attribute give its value; the others are instance attributes.</summary>
        private static Instance Add(List<Instance>[] all, int entity, long parent, string name, IEnumerable<TdmsProperty> properties)
        {
            var instance = new Instance { Values = Attributes[entity].ToDictionary(a => a.Key, a => a.Value == DataTypeEnum.DtString ? (object)"" : 0L) };
            instance.Values["id"] = all[entity].Count + 1L;
            instance.Values["name"] = name;
            if (entity > 0) instance.Values[Parents[entity]] = parent;
            foreach (var property in properties ?? new TdmsProperty[0])
            {
                if (Attributes[entity].ContainsKey(property.Name)) instance.Values[property.Name] = property.GetValue();
                else instance.Properties.Add(property);
            }
            all[entity].Add(instance);
            return instance;
        }

        private DataMatrices DataRead(SelectStatement statement)
        {
            var open = new List<TdmsFile>();
            try
            {
                // Joined queries are refused here: every selected and conditioned attribute must
                // belong to one entity. The ASAM ODS API lets a select statement join several
                // entities.
                var aids = statement.Columns.Select(c => c.Aid).Concat(statement.Where.Where(w => w.Condition != null).Select(w => w.Condition.Aid)).Distinct().ToList();
                if (aids.Count != 1 || aids[0] < 1 || aids[0] > Names.Length)
                {
                    throw new OdsException(400, ErrorCode.AoInvalidElement, "Expected one known entity, got aids " + string.Join(",", aids));
                }
                int entity = (int)aids[0] - 1;
                // Where items without a condition (the conjunctions) are skipped, so all
                // conditions must hold. The ODS API instead combines conditions as the given AND,
                // OR, NOT and parentheses say. No order_by or group_by is read, so rows keep their
                // load order.
                IEnumerable<Instance> rows = Load(open)[entity].Where(i => statement.Where.All(w => w.Condition == null || Matches(entity, i, w.Condition))).Skip((int)statement.RowStart);
                var list = (statement.RowLimit > 0 ? rows.Take((int)statement.RowLimit) : rows).ToList();
                var matrix = new DataMatrix { Name = Names[entity], BaseName = BaseNames[entity], Aid = entity + 1, ValuesStart = statement.ValuesStart };
                foreach (var item in statement.Columns)
                {
                    matrix.Columns.AddRange(Columns(entity, item, list, statement));
                }
                return new DataMatrices { Matrices = { matrix } };
            }
            finally
            {
                open.ForEach(f => f.Dispose());
            }
        }

        private static void CheckAttribute(int entity, string name)
        {
            if (!Attributes[entity].ContainsKey(name) && name != Parents[entity])
            {
                throw new OdsException(400, ErrorCode.AoNotFound, "Unknown attribute '" + name + "' of " + Names[entity]);
            }
        }

        private static bool Matches(int entity, Instance instance, Condition condition)
        {
            CheckAttribute(entity, condition.Attribute);
            // Equality is the only operator this stub serves, and it answers any other with a 400
            // error. The ODS API defines further operators, such as less-than, like and in-set.
            if (condition.Operator != Condition.Types.OperatorEnum.OpEq)
            {
                throw new OdsException(400, ErrorCode.AoQueryInvalid, "Only '=' is supported, not " + condition.Operator);
            }
            var array = (IMessage)Condition.Descriptor.Oneofs[0].Accessor.GetCaseFieldDescriptor(condition)?.Accessor.GetValue(condition);
            var values = array?.Descriptor.FindFieldByNumber(1).Accessor.GetValue(array) as IList;
            return values?.Count > 0 && string.Equals(Convert.ToString(instance.Values[condition.Attribute], CultureInfo.InvariantCulture), Convert.ToString(values[0], CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }

        private static IEnumerable<Column> Columns(int entity, SelectStatement.Types.AttributeItem item, List<Instance> rows, SelectStatement statement)
        {
            if (item.Attribute == "*" && item.Aggregate == AggregateEnum.AgInstanceAttribute)
            {
                return rows.SelectMany(r => r.Properties.Select(p => p.Name)).Distinct().Select(name => InstanceColumn(name, rows)).ToList();
            }
            // Of the ODS aggregates, only none and instance attribute are served here. Others,
            // such as count, minimum, maximum or distinct, get a 400 error in this stub.
            if (item.Aggregate != AggregateEnum.AgNone)
            {
                throw new OdsException(400, ErrorCode.AoQueryInvalid, "Aggregate " + item.Aggregate + " is not supported");
            }
            var names = item.Attribute == "*" ? Attributes[entity].Keys.ToArray() : new[] { item.Attribute };
            return names.Select(name =>
            {
                CheckAttribute(entity, name);
                if (name == "values")
                {
                    return ValuesColumn(rows, statement);
                }
                var type = name == Parents[entity] ? DataTypeEnum.DtLonglong : Attributes[entity][name];
                var column = new Column { Name = name, BaseName = name, DataType = type };
                Put(column, ArrayOf(type, rows.Select(r => r.Values[name])), false);
                return column;
            }).ToList();
        }

        /// <summary>One value per row, each of its own type (unknown arrays); null where the row lacks it.</summary>
        private static Column InstanceColumn(string name, List<Instance> rows)
        {
            var column = new Column { Name = name, Aggregate = AggregateEnum.AgInstanceAttribute, DataType = DataTypeEnum.DtUnknown, UnknownArrays = new Column.Types.UnknownArrays() };
            foreach (var property in rows.Select(r => r.Properties.FirstOrDefault(p => p.Name == name)))
            {
                var cell = new Column.Types.UnknownArray { DataType = property == null ? DataTypeEnum.DtUnknown : OdsType((TdmsDataType)property.TdmsDataType) };
                if (property != null) Put(cell, ArrayOf(cell.DataType, new[] { property.GetValue() }), false);
                column.IsNull.Add(property == null);
                column.UnknownArrays.Values.Add(cell);
            }
            return column;
        }

        /// <summary>Each row's channel values from values_start, at most values_limit of them (0: all), as a sequence.</summary>
        private static Column ValuesColumn(List<Instance> rows, SelectStatement statement)
        {
            var column = new Column { Name = "values", BaseName = "values", DataType = DataTypeEnum.DsDouble };
            foreach (var channel in rows.Select(r => r.Channel))
            {
                var type = OdsType(channel.TdmsDataType);
                column.DataType = type == DataTypeEnum.DtDate ? DataTypeEnum.DsDate : type + 14;
                long start = Math.Min(statement.ValuesStart, channel.DataCount);
                long count = channel.DataCount - start;
                Put(column, ArrayOf(type, channel.GetData((int)start, (int)(statement.ValuesLimit > 0 ? Math.Min(statement.ValuesLimit, count) : count)).Cast<object>()), true);
            }
            return column;
        }

        /// <summary>Sets the array into the oneof field of its type (string_array), or adds it to the sequence field (string_arrays).</summary>
        private static void Put(IMessage target, IMessage array, bool sequence)
        {
            var field = target.Descriptor.FindFieldByName(Regex.Replace(array.Descriptor.Name, "(?<!^)(?=[A-Z])", "_").ToLowerInvariant() + (sequence ? "s" : ""));
            if (sequence)
            {
                var arrays = (IMessage)field.Accessor.GetValue(target) ?? (IMessage)Activator.CreateInstance(field.MessageType.ClrType);
                ((IList)arrays.Descriptor.FindFieldByNumber(1).Accessor.GetValue(arrays)).Add(array);
                array = arrays;
            }
            field.Accessor.SetValue(target, array);
        }

        private static IMessage ArrayOf(DataTypeEnum type, IEnumerable<object> values)
        {
            switch (type)
            {
                case DataTypeEnum.DtString:
                    return new StringArray { Values = { values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)) } };
                case DataTypeEnum.DtDate:
                    return new StringArray { Values = { values.Select(v => OdsDate((PrecisionDateTime)v)) } };
                case DataTypeEnum.DtShort:
                case DataTypeEnum.DtLong:
                case DataTypeEnum.DtEnum:
                    return new LongArray { Values = { values.Select(v => Convert.ToInt32(v, CultureInfo.InvariantCulture)) } };
                case DataTypeEnum.DtFloat:
                    return new FloatArray { Values = { values.Select(v => Convert.ToSingle(v, CultureInfo.InvariantCulture)) } };
                case DataTypeEnum.DtBoolean:
                    return new BooleanArray { Values = { values.Select(v => Convert.ToBoolean(v, CultureInfo.InvariantCulture)) } };
                case DataTypeEnum.DtByte:
                    return new ByteArray { Values = ByteString.CopyFrom(values.Select(v => unchecked((byte)Convert.ToSByte(v, CultureInfo.InvariantCulture))).ToArray()) };
                case DataTypeEnum.DtDouble:
                    return new DoubleArray { Values = { values.Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)) } };
                default:
                    return new LonglongArray { Values = { values.Select(v => Convert.ToInt64(v, CultureInfo.InvariantCulture)) } };
            }
        }

        private static DataTypeEnum OdsType(TdmsDataType type)
        {
            switch (type)
            {
                case TdmsDataType.I8: return DataTypeEnum.DtByte;
                case TdmsDataType.Uint8: case TdmsDataType.I16: return DataTypeEnum.DtShort;
                case TdmsDataType.Uint16: case TdmsDataType.I32: return DataTypeEnum.DtLong;
                case TdmsDataType.Single: return DataTypeEnum.DtFloat;
                case TdmsDataType.DoubleFloat: return DataTypeEnum.DtDouble;
                case TdmsDataType.String: return DataTypeEnum.DtString;
                case TdmsDataType.Boolean: return DataTypeEnum.DtBoolean;
                case TdmsDataType.TimeStamp: return DataTypeEnum.DtDate;
                default: return DataTypeEnum.DtLonglong;
            }
        }

        /// <summary>YYYYMMDDhhmmss on the local wall clock, then the fraction's decimal digits.</summary>
        private static string OdsDate(PrecisionDateTime time)
        {
            var local = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time.LabViewSeconds).ToLocalTime();
            var fraction = (time.LabViewFraction / 18446744073709551616m).ToString(CultureInfo.InvariantCulture);
            return local.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + (fraction.Length > 2 ? fraction.Substring(2) : "");
        }

        private sealed class OdsException : Exception
        {
            public OdsException(int status, ErrorCode code, string reason) : base(reason)
            {
                Status = status;
                Code = code;
            }

            public int Status { get; }

            public ErrorCode Code { get; }
        }
    }
}
