/*
 * Six one-line extensions on GenericMessage each pass the message to ConvertTo with one TDMReader
 * request type. Code that receives an untyped message can then read it as the request it expects.
 */
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// Reads a received message as the TDMReader request it was published as; the header of
    /// the received message is kept.
    /// </summary>
    public static class TDMReaderMessageExtensions
    {
        /// <summary>
        /// Only request types have a converter here, and no response type does. Each method only
        /// chooses the ConvertTo target, so a new request type needs its own one-line entry.
        /// </summary>
        public static TDMReaderQueryDataRequest ToTDMReaderQueryDataRequest(this GenericMessage message) => message.ConvertTo<TDMReaderQueryDataRequest>();
        public static TDMReaderQueryUniqueValuesRequest ToTDMReaderQueryUniqueValuesRequest(this GenericMessage message) => message.ConvertTo<TDMReaderQueryUniqueValuesRequest>();
        public static TDMReaderQueryFilesRequest ToTDMReaderQueryFilesRequest(this GenericMessage message) => message.ConvertTo<TDMReaderQueryFilesRequest>();
        public static TDMReaderQueryChannelsRequest ToTDMReaderQueryChannelsRequest(this GenericMessage message) => message.ConvertTo<TDMReaderQueryChannelsRequest>();
        public static TDMReaderGetGroupsRequest ToTDMReaderGetGroupsRequest(this GenericMessage message) => message.ConvertTo<TDMReaderGetGroupsRequest>();
        public static TDMReaderGetChannelsRequest ToTDMReaderGetChannelsRequest(this GenericMessage message) => message.ConvertTo<TDMReaderGetChannelsRequest>();
    }
}
