/*
 * Carries the answer to a get-channels request: either a list of channel names under "channels" or
 * an error, depending on which constructor builds it. The error constructor leaves Channels null.
 */
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderGetChannelsResponse : ResponseMessage
    {
        public TDMReaderGetChannelsResponse()
        {
        }

        public TDMReaderGetChannelsResponse(IRoutingSource source, NamesList channels) : base(source)
        {
            Channels = channels;
        }

        public TDMReaderGetChannelsResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        [JsonProperty("channels")]
        public NamesList Channels { get; set; }
    }
}
