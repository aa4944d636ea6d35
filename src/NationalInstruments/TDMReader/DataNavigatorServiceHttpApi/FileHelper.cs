using System;
using System.Collections.Generic;
using Google.Protobuf;
using Newtonsoft.Json;
using Ods;

namespace NationalInstruments.TDMReader.DataNavigatorServiceHttpApi
{
    /// <summary>
    /// Implements the file operations API as an HTTP service
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1411:Attribute constructor should not use unnecessary parenthesis", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    public interface IFileHelper
    {
        /// <summary>
        /// Execute a query and return the result as a JSON string
        /// </summary>
        /// <param name="jsonQuery">The JSON representation of a query in the same format expected by ExecuteQueryJsonPost</param>
        /// <returns>The JSON representation of the query results in the same format returned by ExecuteQueryJsonPost</returns>
        Tuple<string, Dictionary<string, Tuple<object, DataTypeEnum>>[]> ExecuteQuery(string jsonQuery);

        /// <summary>
        /// Return a file with the ID given
        /// </summary>
        /// <param name="fileId">The ID of the file</param>
        /// <returns>A dictionary of the file properties mapped to their values</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>> GetRoot(long fileId);

        /// <summary>
        /// Return all groups within a file
        /// </summary>
        /// <param name="rootId">The ID of the file</param>
        /// <returns>An array of dictionay of the properties of each group mapped to their values.  THe array order
        /// matches the order in file.</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>>[] GetGroups(long rootId);

        /// <summary>
        /// Return a limited number of groups within a file
        /// </summary>
        /// <param name="rootId">The ID of the file</param>
        /// <param name="maxCount">The maximum number of groups to return</param>
        /// <returns>An array of dictionay of the properties of each group mapped to their values.  THe array order
        /// matches the order in file.</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>>[] GetGroups(long rootId, long maxCount);

        /// <summary>
        /// Return all channels within a group
        /// </summary>
        /// <param name="groupId">The ID of the group</param>
        /// <returns>An array of dictionay of the properties of each channel mapped to their values.  THe array order
        /// matches the order in the group.</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfGroup(long groupId);

        /// <summary>
        /// Return a limited number of channels within a group
        /// </summary>
        /// <param name="groupId">The ID of the group</param>
        /// <param name="maxCount">The maximum number of channels to return</param>
        /// <returns>An array of dictionay of the properties of each channel mapped to their values.  THe array order
        /// matches the order in the group.</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfGroup(long groupId, long maxCount);

        /// <summary>
        /// Return all channels within a group, and the number of values in each channel
        /// </summary>
        /// <param name="groupId">The ID of the group</param>
        /// <returns>An array of dictionay of the properties of each channel mapped to their values.  THe array order
        /// matches the order in the group.  Each dictionary has an additional 'length' value with the number of values</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfGroupWithLength(long groupId);

        /// <summary>
        /// Return a limited number of channels within a group, and the number of values in each channel
        /// </summary>
        /// <param name="groupId">The ID of the group</param>
        /// <param name="maxCount">The maximum number of channels to return</param>
        /// <returns>An array of dictionay of the properties of each channel mapped to their values.  THe array order
        /// matches the order in the group.  Each dictionary has an additional 'length' value with the number of values</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfGroupWithLength(long groupId, long maxCount);

        /// <summary>
        /// Return all channels within a file
        /// </summary>
        /// <param name="fileId">The ID of the file</param>
        /// <returns>An array of dictionay of the properties of each channel mapped to their values.  THe array order.</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfFile(long fileId);

        /// <summary>
        /// Return a limited number of channels within a file
        /// </summary>
        /// <param name="fileId">The ID of the group</param>
        /// <param name="maxCount">The maximum number of channels to return</param>
        /// <returns>An array of dictionay of the properties of each channel mapped to their values.  THe array order</returns>
        Dictionary<string, Tuple<object, DataTypeEnum>>[] GetChannelsOfFile(long fileId, long maxCount);

        /// <summary>
        /// Get channel data from a channel
        /// </summary>
        /// <param name="channelId">The ID of the channel</param>
        /// <param name="skip">The index of the first value to return</param>
        /// <param name="limit">The maximum number of values to return</param>
        /// <returns>The values of the channel</returns>
        object ChannelGetValues(long channelId, ulong skip, ulong limit);

        /// <summary>
        /// Returns the cached hash of the open file, if any.
        /// </summary>
        /// <returns></returns>
        string GetCachingHash();
    }

    /// <summary>
    /// Represents an OpenSearch session.  Disconnect or close the session when finished with it.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1411:Attribute constructor should not use unnecessary parenthesis", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    public interface ISession : IDisposable
    {
        /// <summary>
        /// The URL of the OpenSearch service.  The first element is the protocol, e.g. http or https, while the second
        /// element is the server and port.
        /// </summary>
        /// <returns>The URL segments</returns>
        Tuple<string, string> Url();
    }
}
