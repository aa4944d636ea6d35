using NationalInstruments.Skyline.FileFetcherUtilities;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.USI;
using NationalInstruments.Tdms;
using System;
using System.Web;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// Wraps one opened TDMS, USI or DataFinder file model. Instances are shared by Key, which
    /// GetOpenedFile sets to the channel specifier's FileId, so readers of the same file use one
    /// object.
    /// </summary>
    public class OpenedTdmsFile : IDisposable, IHasKey
    {
        /// <summary>
        /// Set only for file-ingestion IDs, where it keeps the fetched local copy referenced while
        /// this object is alive. Released on dispose or on a failed construction.
        /// </summary>
        private IRefCountedDisposable<OpenedFile> _openedFile;
        public const string TdmsExtension = ".tdms";

        public ITdmDataModel File { get; private set; }
        public string Key { get; private set; }

        private bool _disposed;

        #region constructors
        private OpenedTdmsFile(OneChannelSpecifier channelSpecifier, IFileFetcher fileFetcher, bool useUsi, string fileName, HttpAuthentication authentication)
        {
            // Stays true until the last step of the try. Any exception before that releases the
            // fetched file and disposes File, because the caller never receives an instance to
            // dispose.
            var cleanUpOnExit = true;
            try
            {
                var internalSpecifier = channelSpecifier as ChannelSpecifierInternal;
                DecomposeFileIdUri decomposedUri = null;
                var id = channelSpecifier.FileId;
                decomposedUri = new DecomposeFileIdUri(id);

                // A local cache path on a ChannelSpecifierInternal bypasses resolving the file ID
                // entirely. Any other specifier type yields null here.
                var cachePath = internalSpecifier?.LocalCachePath;
                if (String.IsNullOrEmpty(cachePath))
                {
                    if (decomposedUri.Service == DecomposeFileIdUri.ServiceType.FileIngestionService)
                    {
                        _openedFile = OpenedFile.GetOrOpenFile(FileFetcherFileId.Create(decomposedUri.Id, authentication.ApiKey), TdmsExtension, fileFetcher);
                        cachePath = _openedFile.Item.FilePath;
                    }
                    else if (decomposedUri.Service == DecomposeFileIdUri.ServiceType.FileSystemUri)
                    {
                        cachePath = decomposedUri.Id;
                    }
                    else if (decomposedUri.Service == DecomposeFileIdUri.ServiceType.DataFinderServerUri)
                    {
                        var dataFinderServer = new TdmsFileDataFinderServer(decomposedUri, authentication);
                        // No cache path is set on this branch, so the local-file open below is
                        // skipped and this model is kept as File.
                        File = dataFinderServer;
                        // The value is discarded and only the getter is evaluated. Because this is
                        // inside the try, a throw from it still disposes File.
                        _ = dataFinderServer.CachingHash;
                    }
                    else
                    {
                        throw new SkylineException(new Error(TDMReaderErrorCodes.UnknownIdService, id));
                    }
                }

                // Empty only on the DataFinder branch, where File is already assigned.
                if (!String.IsNullOrEmpty(cachePath))
                {
                    if (useUsi)
                    {
                        // Default plugin unless the file ID carries a dataPlugin query parameter.
                        string dataReaderPlugin = "TDMS";
                        if (decomposedUri?.QueryParameters != null)
                        {
                            var name = decomposedUri.QueryParameters.Get("dataPlugin");
                            if (name != null)
                            {
                                dataReaderPlugin = name;
                            }
                        }
                        File = USITdmFile.Create(cachePath, fileName, dataReaderPlugin);
                        // Create can return null instead of throwing. Null is reported with the
                        // plugin name, so a wrong dataPlugin value shows up in the error.
                        if (File == null)
                        {
                            throw new SkylineException(new Error(TDMReaderErrorCodes.UnableToOpenFile, id, dataReaderPlugin));
                        }
                    }
                    else
                    {
                        // The non-USI path opens the file read-only.
                        File = new TdmsFileConcrete(new TdmsFile(cachePath, new TdmsFileOptions(TdmsFileFormat.ExpandedTdms, TdmsFileAccess.Read)));
                    }
                }
                cleanUpOnExit = false;
            }
            finally 
            {
                if (cleanUpOnExit)
                {
                    ((IUnknown)_openedFile)?.Release();
                    _openedFile = null;
                    File?.Dispose();
                    File = null;
                }
            }
        }
        #endregion

        #region GetOpenedFile

        /// <summary>
        /// Gets a new or existing <see cref="OpenedTdmsFile"/> using the file path for this
        /// channel specifier as the ID of the file and ensuring we have a reference to the
        /// (possibly shared) file, which is returned to the caller. The reference must be
        /// disposed of after use.
        /// </summary>
        /// <param name="fileFetcher">A <see cref="IFileFetcher"/> used to find files to read.</param>
        /// <param name="file">A <see cref="OneChannelSpecifier"/> used get the <see cref="OpenedTdmsFile"/>.</param>
        /// <param name="useUsi"><see langword="true"/> to get and return a USI TDMS file; otherwise, a legacy TDMS file.</param>
        /// <param name="fileName">Original fileName</param>
        /// <param name="authentication">Parsed-out API key</param>
        /// <param name="openUniqueItem">
        /// <see langword="true"/> to ensure that the file is not shared with any other match. This
        /// would be a file that we planned to modify, like build a secondary index for. <see
        /// langword="false"/> to open the file, or return the existing file if the file has
        /// already been opened. This must be <see langword="true"/> unless all matches that use
        /// the file are read-only.
        /// </param>
        /// <returns>
        /// An <see cref="IRefCountedDisposable{OpenedTdmsFile}"/> of <see cref="OpenedTdmsFile"/>
        /// that can't expire, and the caller must dispose at the end of the search.
        /// </returns>
        public static IRefCountedDisposable<OpenedTdmsFile> GetOpenedFile(OneChannelSpecifier file, IFileFetcher fileFetcher, bool useUsi, string fileName, HttpAuthentication authentication, bool openUniqueItem)
        {
            // The Tdms lazy-loads the index from the file, so just share the object so they don't
            // trample each other which would mess up the file.
            return DictionaryOfRefCountedDisposableItems<OpenedTdmsFile>.GetOrCreateItem(file.FileId, openUniqueItem, () => new OpenedTdmsFile(file, fileFetcher, useUsi, fileName, authentication) { Key = file.FileId });
        }
        #endregion

        #region Finalizer/Dispose methods
        /// <summary>
        /// Passes false so the managed File is not touched from the finalizer. The reference on the
        /// fetched file is still released.
        /// </summary>
        ~OpenedTdmsFile()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _disposed because _openedFile is not nulled. A second call would otherwise
        /// release the shared fetched file twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                File?.Dispose();
            }
            ((IUnknown)_openedFile)?.Release();
            _disposed = true;
        }
        #endregion
    }
}
