//
// Auto generated from an OpenAPI spec (https://github.com/swagger-api/swagger-codegen)
// Version: niwsamqp-openapi-generator 2.1.4
// </auto-generated>
//


using System;
using System.Collections.Generic;
using System.Net;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using Newtonsoft.Json;
using NationalInstruments.Skyline.SkylineMessageLibrary;
namespace NationalInstruments.Skyline.TDMReader.Http.V1
{
    /// <summary>
    /// Interface used by a client to make HTTP requests
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
    public interface ITDMReaderWebService
    {
	        /// <summary>
	        /// Gets unique values for given channel
	        /// </summary>
	        /// <remarks>
	        /// Gets unique values for given channel
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="channelSpecifications"> Specifies both time range and channel to return data for </param>	
	        /// <returns><see cref="ReturnedUniqueValues"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			[HttpAuth]
			 ReturnedUniqueValues CreateCalculatedResult(IHttpRequest request, [HttpRequestData]CreateCalculatedResultSpecifier channelSpecifications);
		
	        /// <summary>
	        /// Gets the file information (channel and group counts as well as the name) for each fileId.
	        /// </summary>
	        /// <remarks>
	        /// Gets the file information (channel and group counts as well as the name) for each fileId.
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="fileId"> </param>	
	        /// <returns><see cref="FileInformation"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			[HttpAuth]
			 FileInformation GetAllFileInfo(IHttpRequest request, string fileId);
		
	        /// <summary>
	        /// Gets all channels within a single group
	        /// </summary>
	        /// <remarks>
	        /// Gets allchannels within a single group
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="fileId"> </param>
	        /// <param name="groupName"> </param>
	        /// <param name="skip">  (optional, default to 0)</param>
	        /// <param name="take">  (optional, default to -1)</param>
	        /// <param name="returnCount">  (optional, default to false)</param>	
	        /// <returns><see cref="NamesList"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			[HttpAuth]
			 NamesList GetChannels(IHttpRequest request, string fileId, string groupName, int skip = 0, int take = -1, bool returnCount = false);
		
	        /// <summary>
	        /// Gets all groups within a file
	        /// </summary>
	        /// <remarks>
	        /// Gets all groups within a file
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="fileId"> </param>
	        /// <param name="skip">  (optional, default to 0)</param>
	        /// <param name="take">  (optional, default to -1)</param>
	        /// <param name="returnCount">  (optional, default to false)</param>	
	        /// <returns><see cref="NamesList"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			[HttpAuth]
			 NamesList GetGroups(IHttpRequest request, string fileId, int skip = 0, int take = -1, bool returnCount = false);
		
	        /// <summary>
	        /// Gets the file information (channel and group counts as well as the name) for each fileId.
	        /// </summary>
	        /// <remarks>
	        /// Gets the file information (channel and group counts as well as the name) for each fileId.
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="fileIds"> </param>	
	        /// <returns><see cref="System.Collections.Generic.List{FileInformation}"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			[HttpAuth]
			 System.Collections.Generic.List<FileInformation> GetMultipleFileInfo(IHttpRequest request, [HttpRequestData]FileList fileIds);
		
	        /// <summary>
	        /// Run a given channels query, which returns all channels that match the specification.
	        /// </summary>
	        /// <remarks>
	        /// Run a given channels query, which returns all channels that match the specification.
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="queryChannelsRequest"> Specifies the files and conditions for retrieving the desired channels. </param>	
	        /// <returns><see cref="System.Collections.Generic.List{FileInformation}"/>The query executed successfully.</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			[HttpAuth]
			 System.Collections.Generic.List<FileInformation> QueryChannels(IHttpRequest request, [HttpRequestData]QueryChannelsRequest queryChannelsRequest);
		
	        /// <summary>
	        /// Gets channel specific data for timestamp and channel specified.
	        /// </summary>
	        /// <remarks>
	        /// Gets channel specific data for timestamp and channel specified.
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="channelSpecifications"> Specifies both time range and channel to return data for </param>	
	        /// <returns><see cref="ReturnedXYData"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			[HttpAuth]
			 ReturnedXYData QueryData(IHttpRequest request, [HttpRequestData]QueryDataSpecifier channelSpecifications);
		
	        /// <summary>
	        /// Gets unique values for given channel
	        /// </summary>
	        /// <remarks>
	        /// Gets unique values for given channel
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="channelSpecifications"> Specifies both time range and channel to return unique values for </param>	
	        /// <returns><see cref="ReturnedUniqueValues"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			[HttpAuth]
			 ReturnedUniqueValues QueryUniqueValues(IHttpRequest request, [HttpRequestData]UniqueValuesSpecifier channelSpecifications);
		
	        /// <summary>
	        /// Returns the latest and supported versions
	        /// </summary>
	        /// <remarks>
	        /// Returns the latest and supported versions
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>	
	        /// <returns><see cref="RootEndpointResponse"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			 RootEndpointResponse RootEndpoint(IHttpRequest request);
		
	        /// <summary>
	        /// Returns the supported operations for a given version
	        /// </summary>
	        /// <remarks>
	        /// Returns the supported operations for a given version
	        /// </remarks>
	        /// <param name="request"> <see cref="IHttpRequest"/> object that contains HTTP request details </param>
	        /// <param name="version"> Version </param>	
	        /// <returns><see cref="V1Operations"/>Successful Response</returns>	
			[HttpResponseData(HttpStatusCode.OK)]
			 V1Operations RootEndpointWithVersion(IHttpRequest request, string version);
		
    }
}
