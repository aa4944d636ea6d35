using System.Collections.Generic;

namespace NationalInstruments.Skyline.TDMReader.TdmInterface
{
    /// <summary>
    /// Interface that represents a collection of channel groups.
    /// </summary>
    public interface ITdmChannelGroupCollection : IReadOnlyList<ITdmChannelGroup>
    {
        /// <summary>
        /// Indexer that returns a channel group from the collection given a group name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ITdmChannelGroup this[string name] { get; }
    }
}
