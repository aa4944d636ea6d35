using NationalInstruments.Tdms;

namespace NationalInstruments.Skyline.TDMReader.TdmInterface
{
    /// <summary>
    /// Base interface for all objects to implement
    /// </summary>
    public interface ITdmObject
    {
        /// <summary>
        /// This is the variable used for storing the name of the object
        /// </summary>
        string Name { get; }

        /// <summary>
        /// This is the variable used for storing the parent of the object
        /// </summary>
        ITdmObjectWithProperties Parent { get; }
    }

    /// <summary>
    /// Base interface for all objects containing properties to implement
    /// </summary>
    public interface ITdmObjectWithProperties : ITdmObject
    {
        /// <summary>
        /// A collection of properties
        /// </summary>
        /// <returns></returns>
        ITdmPropertyCollection GetProperties();

        /// <summary>
        /// Variable used for storing the description of the object
        /// </summary>
        string Description { get; }

        /// <summary>
        /// A method to retrieve a single property by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ITdmProperty GetProperty(string name);
    }

    /// <summary>
    /// Interface that represents a channel group, a named object that contains a set of channels.
    /// </summary>
    public interface ITdmChannelGroup : ITdmObjectWithProperties
    {
        /// <summary>
        /// Returns the channel object for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ITdmChannel GetChannel(string name);

        /// <summary>
        /// Returns the channel collection for the group on which it was called.
        /// </summary>
        /// <returns></returns>
        ITdmChannelCollection GetChannels();
    }

    /// <summary>
    /// Interface that represents a channel, a named object that contains data and properties.
    /// </summary>
    public interface ITdmChannel : ITdmObjectWithProperties
    {
        /// <summary>
        /// Gets the data type of the channel’s data values.
        /// </summary>
        TdmsDataType TdmsDataType { get; }

        /// <summary>
        /// Gets the number of values in the data channel.
        /// </summary>
        long DataCount { get; }

        /// <summary>
        /// Returns the specific subset of the channel’s data values
        /// </summary>
        /// <typeparam name="TData"></typeparam>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        TData[] GetData<TData>(int index, int count);

        /// <summary>
        /// Returns an array of the data type read.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        System.Array GetData(int index, int count);

        /// <summary>
        /// Returns the data values of the channel.
        /// </summary>
        /// <typeparam name="TData"></typeparam>
        /// <returns></returns>
        TData[] GetData<TData>();

        /// <summary>
        /// Gets the data values of the channel.
        /// </summary>
        /// <returns></returns>
        System.Array GetData();
    }

    /// <summary>
    /// Interface that represents a data model, which represents a composition of channel groups.
    /// </summary>
    public interface ITdmDataModel : ITdmObjectWithProperties, System.IDisposable
    {
        /// <summary>
        /// Returns the channel group for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ITdmChannelGroup GetChannelGroup(string name);

        /// <summary>
        /// Returns the channel group collection for the data model.
        /// </summary>
        /// <returns></returns>
        ITdmChannelGroupCollection GetChannelGroups();

        /// <summary>
        /// Gets or sets whether to calculate each channel’s length when returning it by name or as part of a channel collection.
        /// </summary>
        bool CalculateChannelLength { get; set; }

        /// <summary>
        /// Returns the hash of the data model
        /// </summary>
        string CachingHash { get; }
    }

    /// <summary>
    /// Interface that represents a property, which is a named value.
    /// </summary>
    public interface ITdmProperty : ITdmObject
    {
        /// <summary>
        /// Gets the data type of the property’s value.  The property’s value will be an integral type if the property’s value is Integer32.
        /// </summary>
        TdmsPropertyDataType TdmsDataType { get; }

        /// <summary>
        /// Get the value of the property
        /// </summary>
        /// <returns></returns>
        object GetValue();

        /// <summary>
        /// Gets the value of the property
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <returns></returns>
        TValue GetValue<TValue>();
    }
}
