/*
 * Answers a get-groups request with a list of group names under "groups", or with an error. The
 * error constructor leaves Groups null.
 */
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderGetGroupsResponse : ResponseMessage
    {
        public TDMReaderGetGroupsResponse()
        {
        }

        public TDMReaderGetGroupsResponse(IRoutingSource source, NamesList groups) : base(source)
        {
            Groups = groups;
        }

        public TDMReaderGetGroupsResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        [JsonProperty("groups")]
        public NamesList Groups { get; set; }
    }
}
