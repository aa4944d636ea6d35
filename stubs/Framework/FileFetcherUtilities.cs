// Stand-in for the service framework's file-fetcher utilities
// (NationalInstruments.Skyline.FileFetcherUtilities): file ids with their API key, file moves and
// deletes that never throw, and base32 names.
using System;
using System.IO;
using System.Text;

namespace NationalInstruments.Skyline.FileFetcherUtilities
{
    public sealed class FileFetcherFileId
    {
        private FileFetcherFileId(string fileId, string apiKey)
        {
            FileId = fileId;
            ApiKey = apiKey;
        }

        public string FileId { get; }
        public string ApiKey { get; }

        public static FileFetcherFileId Create(string fileId, string apiKey) => new FileFetcherFileId(fileId, apiKey);

        public static implicit operator string(FileFetcherFileId id) => id?.FileId;
    }

    public static class FileFetcherShared
    {
        /// <summary>Moves the temporary file into place; if another writer got there first, keeps theirs and drops ours.</summary>
        public static void MoveTempFileToDestinationOrVerifyDestination(string destination, string tempPath)
        {
            try
            {
                File.Move(tempPath, destination);
            }
            catch (IOException)
            {
                if (!File.Exists(destination))
                {
                    throw;
                }

                DeleteFile(tempPath);
            }
        }

        public static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
                // Deleting is best effort.
            }
        }

        public static void DeleteFolder(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (Exception)
            {
                // Deleting is best effort.
            }
        }
    }

    public static class Base32EncodingHelper
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>RFC 4648 base32 without padding, so the result can be used as a file name.</summary>
        public static string ToBase32String(byte[] data)
        {
            var result = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0, bits = 0;
            foreach (var b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    result.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }

            if (bits > 0)
            {
                result.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            }

            return result.ToString();
        }
    }
}

namespace NationalInstruments.Restricted
{
    /// <summary>Stand-in for the licence registration: it accepts the call and does nothing else.</summary>
    public static class LicenseProviderBase
    {
        public static void RegisterNIAssembly(string key)
        {
        }
    }
}
