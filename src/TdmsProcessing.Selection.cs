/*
 * Answers queries for channel and group metadata in TDMS files and turns channel and property
 * metadata into reply messages. It also fills XY data selections and converts between DateTime and
 * USI time values. Each query handler checks read-metadata permission before any file is opened,
 * then wraps its work so a failure becomes an error reply. File, group and channel specifiers
 * resolve through ref-counted file handles held in a caller-supplied list. Selections are filled
 * in parallel, one task per grouping. When output names are requested, each grouping's columns are
 * turned into row objects of a class compiled at run time for that list of names.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Microsoft.CSharp;
using Newtonsoft.Json;
using NationalInstruments.Skyline.FileFetcherUtilities;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.USI;
using NationalInstruments.Tdms;

namespace NationalInstruments.Skyline.TDMReader
{
	public partial class TdmsProcessing : IDisposable
	{
		#region readCommand
		/// <summary>
		/// Runs the channel query through HandleAmqpCall: success yields a response holding the
		/// file information list, and any failure is routed to the error lambda so a response is
		/// always built for the routing source.
		/// </summary>
		internal void HandleAmqpQueryChannels(IRoutingSource generic, TDMReaderMessages.TDMReaderQueryChannelsRequest request,
			Action<ResponseMessage> publishResponse, AuthResult authResult)
		{
			HandleAmqpCall(false, publishResponse,
				() =>
				{
					// Permission is checked inside the work lambda, so a denial becomes an error
					// response instead of an unhandled exception.
					AllowedReadMetadata(authResult);

					// Only the channel specifications are copied into a fresh request body;
					// credentials come from the message header's user and API key.
					List<TDMReaderMessages.FileInformation> fileInformationList =
						QueryChannels(new TDMReaderMessages.TDMReaderQueryChannelsRequestBody {ChannelSpecifications = request.ChannelSpecifications},
							HttpAuthentication.Create(request.Header.User(), request.Header.ApiKey));
					return new TDMReaderMessages.TDMReaderQueryChannelsResponse(generic, fileInformationList);
				},
				error => new TDMReaderMessages.TDMReaderQueryChannelsResponse(generic, error));
		}

		/// <summary>
		/// Unpacks a raw bus message into a typed request and replies through the service's
		/// publisher with the message's own auth result.
		/// </summary>
		internal void HandleAmqpQueryChannels(GenericMessage generic)
		{
			HandleAmqpQueryChannels(generic, generic.ToTDMReaderQueryChannelsRequest(), _service.MessageService.PublishResponse, generic.AuthResult);
		}

		internal void HandleAmqpGetGroups(GenericMessage generic)
		{
			HandleAmqpGetGroups(generic, generic.ToTDMReaderGetGroupsRequest(), _service.MessageService.PublishResponse, generic.AuthResult);
		}

		/// <summary>
		/// Same pattern as the channel query: check permission, read the group names of one file
		/// within the requested limits, then reply with either the names or the error.
		/// </summary>
		internal void HandleAmqpGetGroups(IRoutingSource generic, TDMReaderMessages.TDMReaderGetGroupsRequest request,
			Action<ResponseMessage> publishResponse,
			AuthResult authResult)
		{
			HandleAmqpCall(false, publishResponse,
				() =>
				{
					AllowedReadMetadata(authResult);

					TDMReaderMessages.NamesList groupsResult = GetGroupsInternal(request.FileId,
						new SkipTakeReturnCountInternal(request.Limits), HttpAuthentication.Create(request.Header.User(), request.Header.ApiKey));
					return new TDMReaderMessages.TDMReaderGetGroupsResponse(generic, groupsResult);
				},
				error => new TDMReaderMessages.TDMReaderGetGroupsResponse(generic, error));
		}

		/// <summary>
		/// A filter whose ChannelName is null yields null instead of a list. An empty name matches
		/// every channel. Any other name keeps only channels whose names match exactly and
		/// case-sensitively.
		/// </summary>
		private List<TDMReaderMessages.ChannelInformation> GetChannelInformation(ITdmChannelCollection channels,
			TDMReaderMessages.OneChannelSpecifier channelFilter)
		{
			if (channelFilter != null && channelFilter.ChannelName == null)
			{
				return null;
			}

			var channelInformations = new List<TDMReaderMessages.ChannelInformation>();
			foreach (ITdmChannel tdmsChannel in channels)
			{
				if (!string.IsNullOrEmpty(channelFilter?.ChannelName) &&
				    !string.Equals(channelFilter?.ChannelName, tdmsChannel.Name, StringComparison.Ordinal))
				{
					continue;
				}

				var channelInformation = new TDMReaderMessages.ChannelInformation();
				channelInformations.Add(channelInformation);
				channelInformation.Name = tdmsChannel.Name;
				channelInformation.DataCount = tdmsChannel.DataCount;
				channelInformation.DataType = TdmsDataTypeToString(tdmsChannel.TdmsDataType);

				// Every property of each returned channel is read, because the default skip of 0
				// and take of -1 are used.
				channelInformation.Properties = ReadProperties(tdmsChannel.GetProperties());
			}
			return channelInformations;
		}

		/// <summary>
		/// TotalCount is always the full property count, even when skip and take return only a
		/// slice, so callers can page through properties.
		/// </summary>
		private TDMReaderMessages.PropertiesAndCount ReadProperties(ITdmPropertyCollection tdmsPropertyCollection, int skip = 0,
			int take = -1)
		{
			var propertyEnvelope = new TDMReaderMessages.PropertiesAndCount {Properties = new List<TDMReaderMessages.Property>()};
			propertyEnvelope.TotalCount = tdmsPropertyCollection.Count;
			long maxIndexToTake = SkipTakeReturnCountInternal.GetMaxIndexToTake(tdmsPropertyCollection.Count, skip, take);
			// Indices run from skip up to, but not including, the bound computed from count, skip
			// and take.
			for (int i = skip; i < maxIndexToTake; i++)
			{
				ITdmProperty tdmsProperty = tdmsPropertyCollection[i];

				propertyEnvelope.Properties.Add(ReadProperty(tdmsProperty));
			}

			return propertyEnvelope;
		}

		/// <summary>
		/// Splits a DateTime into whole seconds since LabviewEpoch and a 64-bit binary fraction
		/// built from the millisecond part only.
		/// </summary>
		internal static tUsiTime DateTimeToUsi(DateTime dt)
		{
			//floor the time sice usi time is in integer precision seconds. 
			DateTime dtFloor = dt - new TimeSpan(0, 0, 0, 0, dt.Millisecond);


			tUsiTime usiTime = new tUsiTime();
			long ticksSinceLvEpoch = dtFloor.Ticks - LabviewEpoch;
			// Integer division drops any ticks below a whole second.
			usiTime.sec = ticksSinceLvEpoch / TimeSpan.TicksPerSecond;

			var fractionalSeconds = dt.Millisecond / 1000.0;
			// The fraction scales ulong.MaxValue by the milliseconds; 500 ms gives 0.5, about half
			// of ulong.MaxValue.
			usiTime.fraction = (ulong) (fractionalSeconds * (double) ulong.MaxValue);

			return usiTime;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1305:Specify IFormatProvider",
			Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
		internal static string UsiTimeToString(tUsiTime timeLocal)
		{
			// The seconds are read as local time since LabviewEpoch and turned into DateTime
			// ticks.
			long ticks = timeLocal.sec * TimeSpan.TicksPerSecond + LabviewEpoch;
			long yearsToRewind = 0;
			const long rewindTicks = 315360000000000; //rewind time by 365 days
			// Values earlier than one day of ticks (TimeSpan.TicksPerDay) are moved forward in
			// whole 365-day steps so DateTime can hold them. For ticks equal to minus one day, the
			// step count is ceil(2 days / 365 days) = 1.
			if (ticks < 864000000000)
			{
				yearsToRewind = (long) Math.Ceiling((-ticks + 864000000000) / (double) rewindTicks);
				ticks += yearsToRewind * rewindTicks;
			}

			// The local value is converted to UTC, and Json.NET renders it as a quoted ISO 8601
			// string ending in Z; the quotes are then stripped.
			var dtl = new DateTime(ticks, DateTimeKind.Local);
			DateTime dt = dtl.ToUniversalTime();
			string extraLengthString = JsonConvert.SerializeObject(dt);
			extraLengthString = extraLengthString.Substring(1, extraLengthString.Length - 2);
			var fractionalSeconds = timeLocal.fraction / (double) ulong.MaxValue;
			// F16 text has its trailing zeros and the dot trimmed. A zero fraction becomes "0",
			// and Substring(1) turns it into an empty string, so no fraction is inserted before
			// the Z.
			string fraction = fractionalSeconds.ToString("F16", CultureInfo.InvariantCulture)
				.TrimEnd('0').TrimEnd('.');
			string insertedString = extraLengthString.Replace("Z", fraction.Substring(1) + "Z");

			// After a rewind, the four-digit year at the start of the text is replaced by the real
			// year. Negative years are written with six digits and a leading minus sign.
			if (yearsToRewind > 0)
			{
				long year = dt.Year - yearsToRewind;
				if (year < 0)
				{
					insertedString = Math.Abs(year).ToString("D6") + insertedString.Substring(4);
					insertedString = "-" + insertedString;
				}
				else
				{
					insertedString = Math.Abs(year).ToString("D4") + insertedString.Substring(4);
				}
			}

			return insertedString;
		}

		/// <summary>
		/// Strings pass through unchanged and USI times become ISO text. Every other value, null
		/// included, is JSON-serialized, so null becomes "null".
		/// </summary>
		private TDMReaderMessages.Property ReadProperty(ITdmProperty property)
		{
			var propertyValue = new TDMReaderMessages.Property();

			propertyValue.Name = property.Name;
			propertyValue.Type = TdmsDataTypeToString(property.TdmsDataType);
			object value = property.GetValue();
			if (value != null && value.GetType() == typeof(string))
			{
				propertyValue.Value = (string) value;
			}
			else if (value is tUsiTime)
			{
				propertyValue.Value = UsiTimeToString((tUsiTime) value);
			}
			else
			{
				propertyValue.Value = JsonConvert.SerializeObject(value);
			}

			return propertyValue;
		}

		/// <summary>
		/// Resolves the file, then the group, then the channel; a missing group or channel raises a
		/// SkylineException naming it.
		/// </summary>
		private ITdmChannel ResolveChannel(List<IUnknown> refCountedFiles, TDMReaderMessages.OneChannelSpecifier channelSpecifier,
			HttpAuthentication authentication)
		{
			ITdmChannel channel = ResolveGroup(refCountedFiles, channelSpecifier, authentication).GetChannel(channelSpecifier.ChannelName);
			if (channel == null)
			{
				throw new SkylineException(new Error(TDMReaderErrorCodes.ChannelNotFound, channelSpecifier.ChannelName));
			}

			return channel;
		}

		private ITdmChannelGroup ResolveGroup(List<IUnknown> refCountedFiles, TDMReaderMessages.OneChannelSpecifier channelSpecifier,
			HttpAuthentication authentication)
		{
			ITdmChannelGroup group = ResolveFile(refCountedFiles, channelSpecifier, authentication).File.GetChannelGroup(channelSpecifier.GroupName);
			if (group == null)
			{
				throw new SkylineException(new Error(TDMReaderErrorCodes.GroupNotFound, channelSpecifier.GroupName));
			}

			return group;
		}

		/// <summary>
		/// Resolving by specifier alone passes an empty file name and does not request a unique
		/// open.
		/// </summary>
		private OpenedTdmsFile ResolveFile(List<IUnknown> refCountedFiles, TDMReaderMessages.OneChannelSpecifier channelSpecifier,
			HttpAuthentication authentication)
		{
			string fileName = "";
			return ResolveFile(refCountedFiles, channelSpecifier, fileName, authentication);
		}

		private OpenedTdmsFile ResolveFile(List<IUnknown> refCountedFiles, TDMReaderMessages.OneChannelSpecifier channelSpecifier,
			string fileName, HttpAuthentication authentication, bool openUniqueItem)
		{
			// The opened file is wrapped as a ref-counted disposable and added to refCountedFiles,
			// which ties its lifetime to whoever owns that list.
			IRefCountedDisposable<OpenedTdmsFile> refCountedFile = refCountedFiles.CreateAndAddRefCountedDisposableItemToList(
				() => OpenedTdmsFile.GetOpenedFile(channelSpecifier, _fileFetcher, _useUsi, fileName, authentication, openUniqueItem));

			return refCountedFile.Item;
		}

		private OpenedTdmsFile ResolveFile(List<IUnknown> refCountedFiles, TDMReaderMessages.OneChannelSpecifier channelSpecifier,
			string fileName, HttpAuthentication authentication)
		{
			bool openUniqueItem = false;
			return ResolveFile(refCountedFiles, channelSpecifier, fileName, authentication, openUniqueItem);
		}

		/// <summary>
		/// Builds a specifier that carries only the file id, for callers that have no group or
		/// channel.
		/// </summary>
		private OpenedTdmsFile ResolveFile(List<IUnknown> refCountedFiles, string fileId,
			string fileName, HttpAuthentication authentication, bool openUniqueItem)
		{
			TDMReaderMessages.OneChannelSpecifier specifier = new TDMReaderMessages.OneChannelSpecifier {FileId = fileId };
			return ResolveFile(refCountedFiles, specifier, fileName, authentication, openUniqueItem);
		}

		/// <summary>
		/// Only the data type is filled in; the data arrays are set later by the reading code.
		/// </summary>
		private OneChannelDataInternal AllocateAndInitializeData(ITdmChannel channel)
		{
			return new OneChannelDataInternal
			{
				DataType = TdmsDataTypeToString(channel.TdmsDataType)
			};
		}


		/// <summary>
		/// UndecimatedLength is set only while it is still 0, so repeated decimation passes keep
		/// the first, original length. LossyDecimation takes the value from the most recent call.
		/// </summary>
		private static void AddDecimationInfo(OneChannelDataInternal oneChannelData, int undecimatedLength, bool lossyDecimation)
		{
			oneChannelData.Decimated = true;
			if (oneChannelData.UndecimatedLength == 0)
			{
				oneChannelData.UndecimatedLength = undecimatedLength;
			}

			oneChannelData.LossyDecimation = lossyDecimation;
		}

		/// <summary>
		/// Both overloads return the enum member's name as text.
		/// </summary>
		private static string TdmsDataTypeToString(TdmsDataType tdmsDataType)
		{
			return tdmsDataType.ToString();
		}

		private string TdmsDataTypeToString(TdmsPropertyDataType tdmsPropertyDataType)
		{
			return tdmsPropertyDataType.ToString();
		}

		#region WriteSpecificCommands

		/// <summary>
		/// Fills finalResult with one XY entry per requested grouping, then appends any extra
		/// entries the groupings produced. objectOut stays null unless at least one grouping asked
		/// for output names, in which case it receives the transposed form.
		/// </summary>
		private void FillInDataFromSelection(TDMReaderMessages.ChannelSpecifications channelSpecifications, ReturnedXYDataInternal finalResult,
			TDMReaderMessages.TDMReaderQueryUniqueValuesRequestBody request, HttpAuthentication authentication,
			AsyncStatusResult status, CancellationToken cancellationToken, out object objectOut)
		{
			objectOut = null;
			if (channelSpecifications == null || channelSpecifications.XYChannels == null)
			{
				return;
			}

			int groupingsCount = channelSpecifications.XYChannels.Count;

			//allocate the space to hold the outputs
			finalResult.Data = new List<XYDataInternal>();
			// Slots are pre-filled with nulls so that each parallel worker writes its own index; a
			// grouping with no Y channels leaves its slot null.
			finalResult.Data.AddRange(new XYDataInternal[groupingsCount]);

			bool transpose = false;
			// Extra results are gathered per grouping and appended afterwards in grouping order,
			// no matter which worker finishes first.
			var allExtraDataReturned = new List<XYDataInternal>[groupingsCount];
			RefCountedUtilities.ManageRefCountedFiles(refCountedFiles =>
			{
				try
				{
					Parallel.For(0, groupingsCount, grouping =>
					{
						// Cancellation is checked once per grouping, before that grouping starts
						// its work.
						cancellationToken.ThrowIfCancellationRequested();

						TDMReaderMessages.XYChannels groupingItem = channelSpecifications.XYChannels[grouping];
						TDMReaderMessages.DataWindow window = groupingItem.DataWindow;

						if (groupingItem.Ychannels == null)
						{
							return;
						}

						try
						{
							var extraDataReturned = new List<XYDataInternal>();
							allExtraDataReturned[grouping] = extraDataReturned;

							CacheFillInDataForOneGrouping(groupingItem, finalResult, window,
								refCountedFiles, grouping, request, authentication, status,
								extraDataReturned, cancellationToken);
							
							//check if we are transposing
							if (groupingItem.DataWindow?.OutputObjectNames != null)
							{
								// The flag is only ever set to true, so a single grouping with
								// output names turns on transposition for the whole result.
								transpose = true;
							}
						}
						catch (SkylineException ex)
						{
							// X and Y length mismatches are kept as per-grouping errors so the
							// other groupings still return data; every other SkylineException ends
							// the whole request.
							if (ex.Error.Code == TDMReaderErrorCodes.XAndYDifferentLengths)
							{
								finalResult.Data[grouping].AddException(ex);
							}
							else
							{
								throw;
							}
						}
					});
				}
				catch (AggregateException ae)
				{
					// Rethrows the first inner exception so callers see the original
					// SkylineException instead of the AggregateException wrapper.
					throw ae.InnerException ?? ae;
				}
			});

			//add extraData to end of results
			foreach (List<XYDataInternal> extraData in allExtraDataReturned)
			{
				if (extraData?.Any() == true)
				{
					finalResult.Data.AddRange(extraData);
				}
			}

			// BaseUtcOffset ignores daylight saving, so this is the zone's standard offset.
			finalResult.TimeUtcOffsetHours = TimeZoneInfo.Local.BaseUtcOffset.TotalHours;

			//Want to return any exceptions from per group processing
			CapturePerGroupExceptions(finalResult, groupingsCount);

			if (transpose)
			{
				objectOut = TransposeData(channelSpecifications, finalResult, groupingsCount);
			}
		}
		#endregion

		/// <summary>
		/// Collects the errors recorded on each requested grouping into one OneOrMoreErrorsOccurred
		/// error with inner errors. An error already on the result is reused. Only the first
		/// groupingsCount entries are scanned, not the appended extras.
		/// </summary>
		private static void CapturePerGroupExceptions(ReturnedXYDataInternal finalResult, int groupingsCount)
		{
			XYDataError exception = finalResult.Error;
			for (int i = 0; i < groupingsCount; i++)
			{
				IList<SkylineException> groupingExceptions = finalResult.Data[i]?.Exceptions;
				if (groupingExceptions != null && groupingExceptions.Any())
				{
					if (exception == null)
					{
						exception = new XYDataError();
						finalResult.Error = exception;
						exception.Name = SkylineErrorCodes.OneOrMoreErrorsOccurred.Name;
						exception.Code = SkylineErrorCodes.OneOrMoreErrorsOccurred.NumericCode;
						exception.Message = SkylineErrorCodes.OneOrMoreErrorsOccurred.Message;
						exception.InnerErrors = new List<XYDataError>();
					}
					foreach (SkylineException groupingException in groupingExceptions)
					{
						var innerException = new XYDataError();
						innerException.Name = groupingException.Error.Name;
						innerException.Message = groupingException.Error.Code.Message;
						innerException.Code = groupingException.Error.Code.NumericCode;
						// Group holds the grouping's index so a client can tell which request
						// entry failed.
						innerException.Group = i;
						exception.InnerErrors.Add(innerException);
					}
				}
			}
		}
		/// <summary>
		/// Turns each grouping's column arrays into an array of row objects whose properties carry
		/// the requested output names. Entries that are null or have no output names are copied
		/// through unchanged.
		/// </summary>
		private static object TransposeData(TDMReaderMessages.ChannelSpecifications channelSpecifications, ReturnedXYDataInternal finalResult,
			int groupingsCount)
		{
			var newResult = new TransposedResults
			{
				TimeUtcOffsetHours = finalResult.TimeUtcOffsetHours
			};

			int returnedGroupCount = finalResult.Data.Count;
			newResult.Data = new List<object>(new object[returnedGroupCount]);
			newResult.DataDescriptions =
				new List<List<OneChannelDataInternal>>(
					new List<OneChannelDataInternal>[returnedGroupCount]);
			Parallel.For(0, returnedGroupCount, grouping =>
			{
				// Appended extra entries use RequestIndex to find the request that produced them;
				// entries without it are assumed to sit at their own request index.
				TDMReaderMessages.XYChannels groupingItem =
					channelSpecifications.XYChannels[finalResult.Data[grouping]?.RequestIndex ?? grouping];
				List<string> outputs = groupingItem.DataWindow?.OutputObjectNames;

				XYDataInternal result = finalResult?.Data[grouping];
				if (result == null || outputs == null)
				{
					newResult.Data[grouping] = result;
					return;
				}

				int outputItems = outputs.Count;
				// The column count includes X when present. The row count is the longest Y
				// channel; X does not extend it.
				int numOfItems = (result.X != null ? 1 : 0) + result.Y.Count;
				int maxLength = 0;
				foreach (OneChannelDataInternal numChannel in result.Y)
				{
					maxLength = Math.Max(maxLength, GetLengthOfDataChannel(numChannel));
				}

				if (outputItems != numOfItems)
				{
					//special case of x-channel null and the user deletes the only letter in outputs that is not null
					if (result.X != null && groupingItem.Xchannel == null && outputItems == numOfItems - 1)
					{
						// With outputs ["v"], no requested X channel and a returned X plus one Y,
						// the X channel is dropped so the single name maps to Y.
						result.X = null;
						numOfItems--;
					}
					else
					{
						throw new SkylineException(new Error(TDMReaderErrorCodes.MismatchedOutputObjectNames));
					}
				}

				// Rows past a shorter channel's length leave that property unset, so it stays
				// null.
				var transposed = new object[maxLength];
				newResult.Data[grouping] = transposed;

				// A class is compiled once for each list of output names. Its properties a0, a1 and
				// so on are serialized under the requested output names.
				Func<object> newInstanceFunc = _customClasses.GetOrAdd(JsonConvert.SerializeObject(outputs), names => GenerateCustomClass(outputs));
				// Property lookups are done once per grouping, from a sample instance, and reused
				// for every row.
				List<PropertyInfo> properties = GetPropertiesOfCustomClass(outputItems, newInstanceFunc.Invoke());
				List<OneChannelDataInternal> channels = GetListOfChannelsInOrder(result, outputItems);
				newResult.DataDescriptions[grouping] = channels;
				// Column order is X first, then the Y channels in order, matching the order of the
				// output names.
				Func<int, int, object> getItemFromChannel = (outputIndex, x) => GetItemFromChannel(channels, outputIndex, x);

				for (int rowIndex = 0; rowIndex < maxLength; rowIndex++)
				{
					object newTransposedInstance = newInstanceFunc.Invoke();
					transposed[rowIndex] = newTransposedInstance;
					for (int columnIndex = 0; columnIndex < outputItems; columnIndex++)
					{
						object dataItem = getItemFromChannel(columnIndex, rowIndex);
						if (dataItem != null)
						{
							properties[columnIndex].SetValue(newTransposedInstance, dataItem);
						}
					}
				}
				// After the rows are built, the bulk arrays are released and the descriptions keep
				// only per-channel metadata such as the data type.
				ClearBulkDataFromReturnedChannels(channels);
			});


			return newResult;
		}

		private static void ClearBulkDataFromReturnedChannels(List<OneChannelDataInternal> channels)
		{
			foreach (OneChannelDataInternal channel in channels)
			{
				channel.NumericData = null;
				channel.StringData = null;
			}
		}

		private static int GetLengthOfDataChannel(OneChannelDataInternal result)
		{
			int length = 0;
			if (result.NumericData != null)
			{
				length = result.NumericData.Length;
			}
			else if (result.StringData != null)
			{
				length = result.StringData.Length;
			}

			return length;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1305:Specify IFormatProvider",
			Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
		private static string CustomGeneratedPropertyNameFromIndex(int index)
		{
			// Index 0 gives a0 and index 2 gives a2; these names must match the properties that
			// GenerateCustomClass emits.
			return "a" + index;
		}

		private static List<PropertyInfo> GetPropertiesOfCustomClass(int outputItems, object resultInstance)
		{
			var properties = new List<PropertyInfo>();
			for (int i = 0; i < outputItems; i++)
			{
				PropertyInfo property = resultInstance.GetType().GetProperty(CustomGeneratedPropertyNameFromIndex(i));
				properties.Add(property);
			}

			return properties;
		}

		/// <summary>
		/// The order here decides which output name each channel appears under in the transposed
		/// rows.
		/// </summary>
		private static List<OneChannelDataInternal> GetListOfChannelsInOrder(XYDataInternal result, int outputItems)
		{
			var channels = new List<OneChannelDataInternal>(outputItems);
			if (result.X != null)
			{
				channels.Add(result.X);
			}
			channels.AddRange(result.Y);
			return channels;
		}

		/// <summary>
		/// Numeric data is used before string data. An index past the end gives null, which the
		/// caller skips.
		/// </summary>
		private static object GetItemFromChannel(List<OneChannelDataInternal> channels, int outputIndex, int x)
		{
			OneChannelDataInternal channel = channels[outputIndex];
			if (channel.NumericData != null && x < channel.NumericData.Length)
			{
				return channel.NumericData[x];
			}

			if (channel.StringData != null && x < channel.StringData.Length)
			{
				return channel.StringData[x];
			}

			return null;
		}

		/// <summary>
		/// The compiled classes by their output names as JSON; a compiled assembly is never unloaded.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Func<object>> _customClasses = new ConcurrentDictionary<string, Func<object>>();

		/// <summary>
		/// Compiles a class named Transposed with one object property per output name, each tagged
		/// with JsonProperty, and returns a factory that creates a new instance on each call.
		/// </summary>
		private static Func<object> GenerateCustomClass(List<string> objectNames)
		{
			int numOfYchannels = objectNames.Count;

			var codeProvider = new CSharpCodeProvider();

			//Generate the assembly and compile it in memory.
			//Since we will get the instance once and keep it around we should not be leaking memory.
			string location = typeof(JsonPropertyAttribute).Assembly.Location;
			// The only assembly referenced is the one that defines JsonPropertyAttribute, which is
			// what the generated source needs.
			var compileParameters = new System.CodeDom.Compiler.CompilerParameters(new[] {location}) {GenerateInMemory = true};
			string className = @"Transposed";
			string classFactoryString = className + "{";
			string classInitialization = "using Newtonsoft.Json;" + "public class " + classFactoryString + "}";

			// Each pass inserts a property straight after the opening brace, so going from the
			// last name to the first leaves a0, a1 and so on in order. Double quotes in names are
			// doubled to fit the verbatim string literal.
			for (int i = numOfYchannels - 1; i >= 0; i--)
			{
				classInitialization = classInitialization.Replace(classFactoryString,
					classFactoryString + "[JsonProperty(@\"" + objectNames[i]?.Replace("\"", "\"\"") + "\")]" + " public " + "object " +
					CustomGeneratedPropertyNameFromIndex(i) + "{get;set;}");
			}

			var results = codeProvider.CompileAssemblyFromSource(compileParameters, new[] {classInitialization});
			// Compilation runs once per distinct list of names; the returned delegate only creates
			// instances from the compiled assembly.
			return () => results.CompiledAssembly.CreateInstance(className);
		}

		/// <summary>
		/// Appends the extra channel specifiers to the grouping's own Y channel list, which changes
		/// the request object in place.
		/// </summary>
		private static void AddSpecialChannels(TDMReaderMessages.XYChannels groupingItem, List<TDMReaderMessages.OneChannelSpecifier> list)
		{
			if (list?.Any() == true)
			{
				groupingItem.Ychannels.AddRange(list);
			}
		}

		private void CacheFillInDataForOneGrouping(TDMReaderMessages.XYChannels groupingItem, ReturnedXYDataInternal finalResult,
			TDMReaderMessages.DataWindow window, List<IUnknown> refCountedFiles,
			int grouping, TDMReaderMessages.TDMReaderQueryUniqueValuesRequestBody request,
			HttpAuthentication authentication, AsyncStatusResult status, List<XYDataInternal> extraDataReturned, CancellationToken cancellationToken)
		{
			//add any specified channels to data processing pipelines
			AddSpecialChannels(groupingItem, window?.GroupChannels);
			// Filter channels are read only when a filter expression is present; group and sort
			// channels are always added.
			if (!string.IsNullOrEmpty(window?.Filter))
			{
				AddSpecialChannels(groupingItem, window?.FilterChannels);
			}
			AddSpecialChannels(groupingItem, window?.SortChannels);

			// A new CacheDataGroup is created for each grouping and does the actual reading into
			// finalResult and the extra-data list.
			var cacheDataGroup = new CacheDataGroup(TraceLogger, _fileFetcher, this);
			cacheDataGroup.CacheFillInDataForOneGrouping(groupingItem, finalResult, window,
				refCountedFiles, grouping, true, request, authentication, status, extraDataReturned, cancellationToken);
		}
		#endregion
	}
}
