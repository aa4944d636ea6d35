/*
 * Answers a channel query with a list of FileInformation under "files", or with an error; the
 * error constructor leaves Files null. Json.NET can build it through the parameterless constructor
 * and then fill its properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryChannelsResponse : ResponseMessage
    {
        public TDMReaderQueryChannelsResponse()
        {
        }

        public TDMReaderQueryChannelsResponse(IRoutingSource source, List<FileInformation> files) : base(source)
        {
            Files = files;
        }

        public TDMReaderQueryChannelsResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        [JsonProperty("files")]
        public List<FileInformation> Files { get; set; }
    }
}
