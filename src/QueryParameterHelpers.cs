using NationalInstruments.Skyline.MessageBus;
using System;
using System.Collections.Specialized;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// Each Get returns the default for a missing or empty value and throws BadValue, naming the
    /// key, for a value that does not parse. Malformed input never silently falls back to the
    /// default.
    /// </summary>
    public static class QueryParameterHelpers
    {
        /// <summary>
        /// Try to get int from <see cref="NameValueCollection"/> by specified key.
        /// </summary>
        /// <param name="queryParameters">Collection of value pairs</param>
        /// <param name="name">The key to search in the collection</param>
        /// <param name="defaultValue">Value to return if collection has null or empty string as a value for specified key, or there is no such key</param>
        /// <returns>Integer representation of the parameter value</returns>
        public static int Get(NameValueCollection queryParameters, string name, int defaultValue)
        {
            // NameValueCollection.Get joins repeated keys with commas. For example,
            // "take=1&take=2" yields "1,2", which fails to parse and throws.
            var resultString = queryParameters.Get(name);
            if (string.IsNullOrEmpty(resultString))
            {
                return defaultValue;
            }
            int result;
            // Out-of-range numbers also fail to parse. For example, "3000000000" exceeds int and
            // throws BadValue.
            if (int.TryParse(resultString, out result))
            {
                return result;
            }
            
            throw new SkylineException(new Error(TDMReaderErrorCodes.BadValue, name));
        }

        /// <summary>
        /// Try to get bool from <see cref="NameValueCollection"/> by specified key.
        /// </summary>
        /// <param name="queryParameters">Collection of value pairs</param>
        /// <param name="name">The key to search in the collection</param>
        /// <param name="defaultValue">Value to return if collection has null or empty string as a value for specified key, or there is no such key</param>
        /// <returns>Bool representation of the parameter value</returns>
        public static bool Get(NameValueCollection queryParameters, string name, bool defaultValue)
        {
            var resultString = queryParameters.Get(name);
            if (string.IsNullOrEmpty(resultString))
            {
                return defaultValue;
            }
            bool result;
            // Accepts "true" or "false" in any letter case. Values like "1" or "yes" throw.
            if (bool.TryParse(resultString, out result))
            {
                return result;
            }
            throw new SkylineException(new Error(TDMReaderErrorCodes.BadValue, name));
        }

        /// <summary>
        /// Try to get double from <see cref="NameValueCollection"/> by specified key.
        /// </summary>
        /// <param name="queryParameters">Collection of value pairs</param>
        /// <param name="name">The key to search in the collection</param>
        /// <param name="defaultValue">Value to return if collection has null or empty string as a value for specified key, or there is no such key</param>
        /// <returns>Double representation of the parameter value</returns>
        public static double Get(NameValueCollection queryParameters, string name, double defaultValue)
        {
            var resultString = queryParameters.Get(name);
            if (string.IsNullOrEmpty(resultString))
            {
                return defaultValue;
            }
            double result;
            // Parses with the current culture, so the expected decimal separator depends on the
            // server's culture setting.
            if (double.TryParse(resultString, out result))
            {
                return result;
            }
            throw new SkylineException(new Error(TDMReaderErrorCodes.BadValue, name));
        }
    }
}
