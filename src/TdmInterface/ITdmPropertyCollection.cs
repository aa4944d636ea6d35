using System.Collections.Generic;

namespace NationalInstruments.Skyline.TDMReader.TdmInterface
{
    /// <summary>
    /// Interface that represents a read-only collection of properties.
    /// </summary>
    public interface ITdmPropertyCollection : IReadOnlyList<ITdmProperty>
    {
        /// <summary>
        /// Gets the property by the specified name
        /// </summary>
        /// <param name="name"></param>
        ITdmProperty this[string name] { get; }

        /// <summary>
        /// Checks if this provider contains the specified name
        /// </summary>
        /// <param name="name">The property name</param>
        /// <returns>True if it contains this name</returns>
        bool Contains(string name);

        /// <summary>
        /// Returns the contained names 
        /// </summary>
        string[] GetNames();
    }
}
