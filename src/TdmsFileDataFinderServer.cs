/*
 * Implements the TDM data model over a remote query service reached through a file helper. The
 * constructor only reads the base URL, the query and the openSession flag from the file-id URI.
 * OpenSession creates the helper on first need, either through a session built from URI
 * credentials or directly from the caller's authentication. Populate runs the query once, keeps
 * the first result as the root element and sets _rootId, which the group collection relies on. The
 * nested classes use the static filter sets and the type mappers, and Dispose releases the helper
 * and session.
 */
using NationalInstruments.TDMReader.DataNavigatorServiceHttpApi;
using Ods;
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Tdms;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Skyline.TDMReader
{
    public partial class TdmsFileDataFinderServer : TdmDataModel, ITdmDataModel, IDisposable
    {
        #region Fields

        private DecomposeFileIdUri _id;
        private readonly HttpAuthentication _authentication;
        private bool _createSession;
        private ISession _session;
        private IFileHelper _fileHelper;
        private bool _initialized = false;
        private long _rootId;
        /// <summary>
        /// Keys hidden from root, group and channel properties respectively; each filter also hides
        /// id and version.
        /// </summary>
        private static readonly HashSet<string> _filterAll = new HashSet<string>(new[] { "id", "version" });
        private static readonly HashSet<string> _filterGroup = new HashSet<string>(new[] { "id", "version", "test" });
        private static readonly HashSet<string> _filterChannel = new HashSet<string>(new[] { "id", "version", "measurement", "unit" });
        /// <summary>
        /// Root element from the first query result; set only by Populate.
        /// </summary>
        private Dictionary<string, Tuple<object, DataTypeEnum>> _element;
        private string _baseUrl;
        private string _query;
        private bool _disposed;

        #endregion

        #region Properties

        /// <summary>
        /// Needs only the helper, not the query result; a null hash from the helper is requested
        /// again on the next read.
        /// </summary>
        public string CachingHash
        {
            get
            {
                if (_cachingHash == null)
                {
                    OpenSession();
                    _cachingHash = _fileHelper.GetCachingHash();
                }

                return _cachingHash;
            }
        }

        private string _cachingHash = null;

        #endregion

        #region Initialization

        public TdmsFileDataFinderServer(DecomposeFileIdUri id, HttpAuthentication authentication)
            : base(null)
        {
            // Reading root properties calls Populate, so the query runs on the first property
            // access rather than in the constructor.
            Properties = new PropertyCollection(
                () =>
                {
                    Populate();
                    return _element;
                },
                _filterAll);
            this._id = id;
            _authentication = authentication;
            _baseUrl = Uri.UnescapeDataString(_id.QueryParameters[DecomposeFileIdUri.DataFinderQueryParameterUrl]);
            _query = Uri.UnescapeDataString(_id.QueryParameters[DecomposeFileIdUri.DataFinderQueryParameterQuery]);
            // Any exception while reading openSession leaves _createSession false, and only the
            // exact lowercase "true" enables it, so "True" does not.
            try
            {
                string openSession = _id.QueryParameters["openSession"];
                if (string.Equals(openSession, "true", StringComparison.Ordinal))
                {
                    _createSession = true;
                }
            }
            catch (Exception)
            {
                // ignore, means "false"
            }
        }

        /// <summary>
        /// Unmapped types fall back to DoubleFloat; DtEnum, for example, gives DoubleFloat here but
        /// String in MapOdsPropertyTypeToTdms.
        /// </summary>
        private static TdmsDataType MapOdsTypeToTdms(DataTypeEnum dataTypeEnum)
        {
            switch (dataTypeEnum)
            {
                case DataTypeEnum.DtString:
                    return TdmsDataType.String;
                case DataTypeEnum.DtShort:
                    return TdmsDataType.I16;
                case DataTypeEnum.DtFloat:
                    return TdmsDataType.Single;
                case DataTypeEnum.DtBoolean:
                    return TdmsDataType.Boolean;
                case DataTypeEnum.DtByte:
                    return TdmsDataType.I8;
                case DataTypeEnum.DtLong:
                    return TdmsDataType.I32;
                case DataTypeEnum.DtDouble:
                    return TdmsDataType.DoubleFloat;
                case DataTypeEnum.DtLonglong:
                    return TdmsDataType.I64;
                case DataTypeEnum.DtDate:
                    return TdmsDataType.TimeStamp;
            }

            return TdmsDataType.DoubleFloat;
        }

        private static TdmsPropertyDataType MapOdsPropertyTypeToTdms(DataTypeEnum dataTypeEnum)
        {
            switch (dataTypeEnum)
            {
                case DataTypeEnum.DtString:
                    return TdmsPropertyDataType.String;
                case DataTypeEnum.DtShort:
                    return TdmsPropertyDataType.I16;
                case DataTypeEnum.DtFloat:
                    return TdmsPropertyDataType.Single;
                case DataTypeEnum.DtBoolean:
                    return TdmsPropertyDataType.Boolean;
                case DataTypeEnum.DtByte:
                    return TdmsPropertyDataType.I8;
                case DataTypeEnum.DtLong:
                    return TdmsPropertyDataType.I32;
                case DataTypeEnum.DtDouble:
                    return TdmsPropertyDataType.Double;
                case DataTypeEnum.DtLonglong:
                    return TdmsPropertyDataType.I64;
                case DataTypeEnum.DtDate:
                    return TdmsPropertyDataType.TimeStamp;
                case DataTypeEnum.DtEnum:
                    return TdmsPropertyDataType.String;
            }

            // Any unmapped property type, such as a type outside the cases above, is reported as
            // Double.
            return TdmsPropertyDataType.Double;
        }

        private void OpenSession()
        {
            // Either branch creates the helper at most once per instance; _session is set only in
            // session mode, where the credentials come from the URI.
            if (_createSession)
            {
                if (_fileHelper == null)
                {
                    string userName = Uri.UnescapeDataString(_id.QueryParameters["userName"]);
                    string password = Uri.UnescapeDataString(_id.QueryParameters["password"]);
                    string dataFinder = Uri.UnescapeDataString(_id.QueryParameters["dataFinder"]);

                    _session = ISessionFactory.Create(_baseUrl, userName, password, dataFinder);
                    _fileHelper = IFileHelperFactory.CreateWithSession(_session.Url().Item2, _session.Url().Item1);
                }
            }
            else
            {
                if (_fileHelper == null)
                {
                    _fileHelper = IFileHelperFactory.CreateTrustedLocal(_baseUrl, _authentication.UserName, _authentication.ApiKey);
                }
            }
        }

        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        private static long GetId(Dictionary<string, Tuple<object, DataTypeEnum>> element)
        {
            // Requires an "id" entry convertible to long; a missing key throws
            // KeyNotFoundException.
            return Convert.ToInt64(element["id"].Item1);
        }

        private void Populate()
        {
            if (_initialized)
                return;
            OpenSession();
            var queryResult = _fileHelper.ExecuteQuery(_query);
            // An empty result throws FileNotFound with the URI, and _initialized stays false, so
            // the next call runs the query again; with several results only the first is used.
            if (!queryResult.Item2.Any())
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.FileNotFound, _id.Uri.ToString()));
            }
            _element = queryResult.Item2.First();
            _rootId = GetId(_element);
            _initialized = true;
        }

        public ITdmChannelGroup GetChannelGroup(string name)
        {
            return GetChannelGroups()[name];
        }

        public ITdmChannelGroupCollection GetChannelGroups()
        {
            // Populate must run before the collection is built so that _rootId is set when its own
            // Populate fetches the groups.
            Populate();
            return new ChannelGroupCollection(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The file helper closes its connection; a session closes the connection it opened.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing; the helper is disposed only if it
            // implements IDisposable, and the session only if one was created.
            if (!_disposed)
            {
                if (disposing)
                {
                    (_fileHelper as IDisposable)?.Dispose();
                    _session?.Dispose();
                }
                _disposed = true;
            }
        }

        #endregion
    }
}
