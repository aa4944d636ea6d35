/*
 * Answers a data query with ReturnedXYData or with an error, and also holds an untyped
 * TransposedData. The success constructor fills only ReturnedXYData, so TransposedData has to be
 * set on the instance afterwards.
 */
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryDataResponse : ResponseMessage
    {
        public TDMReaderQueryDataResponse()
        {
        }

        public TDMReaderQueryDataResponse(IRoutingSource source, ReturnedXYData returnedXYData) : base(source)
        {
            ReturnedXYData = returnedXYData;
        }

        public TDMReaderQueryDataResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        /// <summary>
        /// Written even when null unless the serializer is set to drop nulls. TransposedData
        /// differs: its attribute drops it whenever it is null.
        /// </summary>
        [JsonProperty("returnedXYData")]
        public ReturnedXYData ReturnedXYData { get; set; }

        /// <summary>
        /// The rows of a query that names output objects (DataWindow.OutputObjectNames), instead of ReturnedXYData.
        /// </summary>
        [JsonProperty("transposedData", NullValueHandling = NullValueHandling.Ignore)]
        public object TransposedData { get; set; }
    }
}
