using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Specialized;
using NationalInstruments.Skyline.MessageBus;
using System.Web;
using MessageBusError = NationalInstruments.Skyline.MessageBus.Error;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// Splits a file id or URI into a service kind, an id and query parameters.
    /// </summary>
    public class DecomposeFileIdUri
    {
        public enum ServiceType
        {
            Unknown,
            FileIngestionService,
            FileSystemUri,
            DataFinderServerUri
        }

        public const string DataFinderQueryParameterQuery = "query";
        public const string DataFinderQueryParameterUrl = "url";

        public ServiceType Service { get; private set; }
        public string Id { get; private set; }
        public Uri Uri { get; private set; }

        /// <summary>
        /// allow the user to configure whether or not "file:///" URIs should be honored.
        /// If this hasn't been set, false will be considered its default value.
        /// </summary>
        public static bool AllowFileUris { get; set; }

        /// <summary>
        /// allow the user to configure whether or not "dfs" protocol DataFinderServer URIs should be honored.
        /// If this hasn't been set, false will be considered its default value.
        /// </summary>
        public static bool AllowDataFinderServerUris { get; set; }

        public NameValueCollection QueryParameters { get; private set; }

        /// <summary>
        /// If no branch matches, Service stays Unknown and Id and QueryParameters stay null.
        /// </summary>
        internal DecomposeFileIdUri(string rawUri, bool allowDataFinder)
        {
            try
            {
                try
                {
                    Uri = new Uri(rawUri);
                }
                catch (UriFormatException)
                {
                    Uri = new Uri("fis" + Uri.SchemeDelimiter + "/" + rawUri);
                }
            }
            catch (UriFormatException exception)
            {
                // Both parse attempts failed, so the raw text is reported as InvalidIdFormat.
                throw new SkylineException(new MessageBusError(TDMReaderErrorCodes.InvalidIdFormat, rawUri), exception);
            }

            if (Uri.Scheme.Equals("fis", StringComparison.Ordinal)
                && Uri.Segments != null
                && Uri.Segments.Length > 1)
            {
                Service = ServiceType.FileIngestionService;
                // The first path segment is the id, and any host part is ignored.
                Id = Uri.Segments[1];
                QueryParameters = HttpUtility.ParseQueryString(Uri.Query);
            }
            else if (AllowFileUris
                     && Uri.Scheme.Equals("file", StringComparison.Ordinal)
                     && Uri.Segments != null
                     && Uri.Segments.Length > 1)
            {
                // File URIs are honored only when AllowFileUris is set, and the id is the local
                // path.
                Service = ServiceType.FileSystemUri;
                Id = Uri.LocalPath;
                QueryParameters = HttpUtility.ParseQueryString(Uri.Query);
            }
            else if (allowDataFinder && Uri.Scheme.Equals("dfs", StringComparison.Ordinal))
            {
                Service = ServiceType.DataFinderServerUri;
                // For dfs, the id is taken from the host part, not the path.
                Id = Uri.DnsSafeHost;
                QueryParameters = HttpUtility.ParseQueryString(Uri.Query);
            }
        }

        /// <summary>
        /// Creator of DecomposeFileIdUri objects
        /// </summary>
        /// <param name="rawUri">uri in either file-id form or fis:// protocol</param>
        [SuppressMessage(
            "Design", 
            "CA1054:Uri parameters should not be strings",
            Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public DecomposeFileIdUri(string rawUri) : this(rawUri, AllowDataFinderServerUris)
        {
        }
    }
}
