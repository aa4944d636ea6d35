/*
 * A NamesList whose TotalCount is serialized only after SetTotalCount has been called.
 */
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;

namespace NationalInstruments.Skyline.TDMReader
{
    class NamesListConditionalCount : NamesList
    {
        private bool _isTotalCountSet;
        public void SetTotalCount(int count)
        {
            _isTotalCountSet = true;
            TotalCount = count;
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern honoured by serializers such as Json.NET.
        /// Setting TotalCount directly does not make it serialize.
        /// </summary>
        public bool ShouldSerializeTotalCount()
        {
            return _isTotalCountSet;
        }
    }
}
