using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages;

namespace NationalInstruments.Skyline.TDMReader
{
	public interface IFileFetcher : IDisposable
	{
        /// <summary>
        /// Registers a file with the cache size tracking; has no effect when caching is off.
        /// </summary>
        void AddedLocalFile(string path);

        /// <summary>
        /// Call this method when you are done with the file. The file is deleted unless the configuration item
        /// "UseLocalFileCache" is set to true, in which case it stays in the local file cache.
        /// </summary>
        /// <param name="filePath">The file to have its tracking released.</param>
		void DoneWithLocalFile(string filePath);

        /// <summary>
        /// This function ensures that a given fileId has been downloaded at least once at any time since the process started with the specified extension.
        /// </summary>
        /// <param name="fileId">The ID of the file.</param>
        /// <param name="desiredExtension">The desired file extension.</param>
        /// <returns>An absolute path to the file.</returns>
        /// <exception cref="SkylineErrorException">With Error of type TDMReaderErrorCodes.DownloadTimedOut if didn't download in time specified in constructor, or</exception>
        /// <exception cref="SkylineErrorException">With Error of type TDMReaderErrorCodes.DownloadFailed if file not save-able or other issues writing, or</exception>
        /// <exception cref="SkylineErrorException">With Error of type TDMReaderErrorCodes.FileServiceFailed if can't publish request to server, or</exception>
        /// <exception cref="SkylineErrorException">With the file service's own Error if it replies with an error.</exception>
		string DownloadOrGetFile(string fileId, string desiredExtension);
        /// <summary>
        /// Returns null when no cached copy with that extension exists.
        /// </summary>
        string GetAlreadyDownloadedFile(string fileId, string desiredExtension);
        string GetDownloadedLocalFileWithDesiredExtension(string fileId, string desiredExtension);
        /// <summary>
        /// A new folder path inside the local cache, not yet created, for one write's temporary files.
        /// </summary>
        string GetTempFolderInstanceInCachePath();
        Error TrySetConfiguration(List<SectionKeyValues> sections, string configurationName);
    }
}
