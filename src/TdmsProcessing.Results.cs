using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Skyline.TDMReader.USI;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace NationalInstruments.Skyline.TDMReader
{
    public partial class TdmsProcessing : IDisposable
    {
        /// <summary>
        /// This class or one of its members will be moved to a different
        /// namespace or file location without notice causing code dependent on this version to break.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
        Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public class XYDataError
        {
            /// <summary>
            /// This class or one of its members will be moved to a different
            /// namespace or file location without notice causing code dependent on this version to break.
            /// </summary>
            [JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// This class or one of its members will be moved to a different
            /// namespace or file location without notice causing code dependent on this version to break.
            /// </summary>
            [JsonProperty("code")]
            public int? Code { get; set; }

            /// <summary>
            /// This class or one of its members will be moved to a different
            /// namespace or file location without notice causing code dependent on this version to break.
            /// </summary>
            [JsonProperty("message")]
            public string Message { get; set; }

            /// <summary>
            /// This class or one of its members will be moved to a different
            /// namespace or file location without notice causing code dependent on this version to break.
            /// </summary>
            public bool ShouldSerializeInnerErrors()
            {
                // Newtonsoft.Json calls this by naming convention, so a null InnerErrors leaves
                // the "innerErrors" key out of the output instead of writing null; renaming the
                // property breaks the pairing.
                return InnerErrors != null;
            }

            /// <summary>
            /// This class or one of its members will be moved to a different
            /// namespace or file location without notice causing code dependent on this version to break.
            /// </summary>
            public bool ShouldSerializeGroup()
            {
                // Same naming convention as above: "group" is written only when it holds a value.
                return Group.HasValue;
            }

            /// <summary>
            /// This class or one of its members will be moved to a different
            /// namespace or file location without notice causing code dependent on this version to break.
            /// </summary>
            [JsonProperty("group")]
            public int? Group { get; set; }

            /// <summary>
            /// This class or one of its members will be moved to a different
            /// namespace or file location without notice causing code dependent on this version to break.
            /// </summary>
            [JsonProperty("args")]
            public List<string> Args { get; set; }

            /// <summary>
            /// This class or one of its members will be moved to a different
            /// namespace or file location without notice causing code dependent on this version to break.
            /// </summary>
            [JsonProperty("innerErrors")]
            public List<XYDataError> InnerErrors { get; set; }
        }

        /// <summary>
        /// This class or one of its members will be moved to a different
        /// namespace or file location without notice causing code dependent on this version to break.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
        Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public class XYDataInternal
        {
            /// <summary>
            /// Left null until the first AddException, so Exceptions returns null, not an empty
            /// list, for a request that had no errors.
            /// </summary>
            private List<SkylineException> _exceptions;

            /// <summary>
            /// XYDataInternal
            /// </summary>
            /// <param name="requestIndex">request index</param>
            public XYDataInternal(int requestIndex)
            {
                // The index ties this result back to its position in the caller's request list, so
                // results can be matched even when some requests fail.
                RequestIndex = requestIndex;
            }

            /// <summary>
            /// X
            /// </summary>
            [JsonProperty("x")]
            public OneChannelDataInternal X { get; set; }

            /// <summary>
            /// Y
            /// </summary>
            [JsonProperty("y")]
            public List<OneChannelDataInternal> Y { get; set; }

            /// <summary>
            /// RequestIndex
            /// </summary>
            [JsonProperty("requestIndex")]
            public int RequestIndex { get; set; }

            /// <summary>
            /// AddException
            /// </summary>
            /// <param name="e">exception to add</param>
            public void AddException(SkylineException e)
            {
                // The check-then-create is unsynchronized, so two threads adding the first
                // exception at once can lose one; callers adding from several threads must
                // serialize the calls.
                if (_exceptions == null)
                {
                    _exceptions = new List<SkylineException>();
                }
                _exceptions.Add(e);
            }

            /// <summary>
            /// Exceptions
            /// </summary>
            [JsonIgnore]
            public IList<SkylineException> Exceptions
            {
                // Exposes the live list rather than a copy, so changes made through it show up
                // here.
                get { return _exceptions; }
            }

            /// <summary>
            /// Convert to XYData
            /// </summary>
            /// <returns></returns>
            internal XYData ToXYData()
            {
                // A null X stays null in the output rather than becoming an empty channel.
                return new XYData
                {
                    X = X?.ToOneChannelData(),
                    RequestIndex = RequestIndex,
                    Y = ToYData()
                };
            }

            /// <summary>
            /// Convert to OneChannelData
            /// </summary>
            /// <returns></returns>
            internal List<OneChannelData> ToYData()
            {
                // A null Y gives a null list, while an empty Y gives an empty list, so callers can
                // tell "not requested" from "no channels".
                if (Y != null)
                {
                    var list = new List<OneChannelData>(Y.Count);
                    // Order and count are preserved one-to-one, so Y[i] in the result still
                    // matches Y[i] here.
                    foreach (OneChannelDataInternal internalData in Y)
                    {
                        // A null entry is kept as a null element instead of being skipped, which
                        // keeps positions aligned.
                        list.Add(internalData?.ToOneChannelData());
                    }

                    return list;
                }
                return null;
            }
        }

        /// <summary>
        /// This class or one of its members will be moved to a different
        /// namespace or file location without notice causing code dependent on this version to break.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public class OneChannelDataInternal
        {
            /// <summary>
            /// DataType
            /// </summary>
            [JsonProperty("dataType")]
            public string DataType { get; set; }

            /// <summary>
            /// NumericData
            /// </summary>
            [JsonProperty("numericData")]
            [SuppressMessage("Performance", "CA1819:Properties should not return arrays",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
            public double[] NumericData { get; set; }

            /// <summary>
            /// StringData
            /// </summary>
            [JsonProperty("stringData")]
            [SuppressMessage("Performance", "CA1819:Properties should not return arrays",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
            public string[] StringData { get; set; }

            /// <summary>
            /// Decimated
            /// </summary>
            [JsonProperty("decimated")]
            public bool Decimated { get; set; }

            /// <summary>
            /// UndecimatedLength
            /// </summary>
            [JsonProperty("undecimatedLength")]
            public int UndecimatedLength { get; set; }

            /// <summary>
            /// LossyDecimation
            /// </summary>
            [JsonProperty("lossyDecimation")]
            public bool LossyDecimation { get; set; }

            /// <summary>
            /// Convert to OneChannelData
            /// </summary>
            /// <returns></returns>
            internal OneChannelData ToOneChannelData()
            {
                // The arrays become new lists, so later changes to NumericData or StringData do
                // not reach the converted object; a null array stays null.
                return new OneChannelData
                {
                    DataType = DataType,
                    NumericData = NumericData?.ToList(),
                    StringData = StringData?.ToList(),
                    Decimated = Decimated,
                    UndecimatedLength = UndecimatedLength,
                    LossyDecimation = LossyDecimation
                };
            }
        }

        /// <summary>
        /// This class or one of its members will be moved to a different
        /// namespace or file location without notice causing code dependent on this version to break.
        /// </summary>
        internal class ChannelAndOutput
        {
            /// <summary>
            /// Channel
            /// </summary>
            public ITdmChannel Channel { get; set; }

            /// <summary>
            /// Data
            /// </summary>
            public OneChannelDataInternal Data { get; set; }

            /// <summary>
            /// DoubleData
            /// </summary>
            public double[] DoubleData { get; set; }

            /// <summary>
            /// StringData
            /// </summary>
            public string[] StringData { get; set; }

            /// <summary>
            /// TimeData
            /// </summary>
            public tUsiTime[] TimeData { get; set; }

            /// <summary>
            /// CancellationToken
            /// </summary>
            public CancellationToken CancellationToken { get; set; }
        }
    }
}
