/*
 * Answers a file query with a list of FileInformation under "files", or with an error; the error
 * constructor leaves Files null. Its shape matches TDMReaderQueryChannelsResponse field for field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryFilesResponse : ResponseMessage
    {
        public TDMReaderQueryFilesResponse()
        {
        }

        public TDMReaderQueryFilesResponse(IRoutingSource source, List<FileInformation> files) : base(source)
        {
            Files = files;
        }

        public TDMReaderQueryFilesResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        [JsonProperty("files")]
        public List<FileInformation> Files { get; set; }
    }
}
