using System.Collections.Generic;

namespace NationalInstruments.Skyline.TDMReader.TdmInterface
{
    /// <summary>
    /// Interface that represents a collection of channels.
    /// </summary>
    public interface ITdmChannelCollection : IReadOnlyList<ITdmChannel>
    {
        /// <summary>
        /// Gets whether the collection contains a channel by the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool Contains(string name);

        /// <summary>
        /// Gets the channel by the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ITdmChannel this[string name] { get; }
    }
}
