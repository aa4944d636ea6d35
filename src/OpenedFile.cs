/*
 * Wraps a locally available copy of a file obtained through an IFileFetcher. Instances are shared
 * per file id through a reference-counted dictionary.
 */
using System;
using NationalInstruments.Skyline.FileFetcherUtilities;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader
{
    public class OpenedFile : IDisposable, IHasKey
    {
        private IFileFetcher _fileFetcher;
        private bool _disposed;

        public string FilePath { get; private set; }
        public string Key { get; private set; }

        /// <summary>
        /// Keys the shared entry by fileId.FileId, and the factory sets Key to the same id. The
        /// constructor, and with it the download, only runs through this factory.
        /// </summary>
        public static IRefCountedDisposable<OpenedFile> GetOrOpenFile(FileFetcherFileId fileId, 
                                                                      string desiredExtension,
                                                                      IFileFetcher fileFetcher)
        {
            return DictionaryOfRefCountedDisposableItems<OpenedFile>.GetOrCreateItem(
                fileId.FileId, false, () => new OpenedFile(fileId, desiredExtension, fileFetcher) { Key = fileId.FileId });
        }
        private OpenedFile(FileFetcherFileId fileId, string desiredExtension, IFileFetcher fileFetcher)
        {
            _fileFetcher = fileFetcher;
            try
            {
                FilePath = _fileFetcher.DownloadOrGetFile(fileId, desiredExtension);
            }
            catch (SkylineException exception) when (exception.Error.Name == "FileIngestion.IdNotFound")
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.FileNotFound, fileId.FileId));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeated Dispose calls return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }
    }
}
