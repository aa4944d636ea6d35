/*
 * Compiles a user-supplied expression string into a delegate with System.Linq.Dynamic.Core and
 * evaluates it once per sample index across a set of equal-length channels. ApplyFilterConditions
 * writes a bool mask, and ApplyFunction writes a double per sample. Each builder checks the
 * channel lengths, maps channels to typed lambda parameters named y0.., f0.. and x, then parses
 * and compiles the expression. It returns a closure that boxes the i-th sample of every channel
 * and calls DynamicInvoke. A parse failure surfaces as a SkylineException carrying FilterError.
 */
using System;
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.Exceptions;
using System.Collections.Generic;
using MessageBusError = NationalInstruments.Skyline.MessageBus.Error;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Skyline.MessageBus;
using System.Linq.Expressions;
using NationalInstruments.Tdms;

namespace NationalInstruments.Skyline.TDMReader
{
    internal static class ApplyFilter
    {
        /// <summary>
        /// Writes condition(i) into indexVector for every i below channelLength, so indexVector
        /// must hold at least channelLength entries. The expression is compiled once, before the
        /// loop.
        /// </summary>
        public static void ApplyFilterConditions(
            string filter,
            bool[] indexVector,
            List<TdmsProcessing.ChannelAndOutput> allChannels,
            long channelLength,
            int channelCount,
            XYChannels groupingItem
            )
        {
            var hasX = groupingItem.Xchannel != null;
            var condition = CreateConditionsFromFilter(filter, channelCount, allChannels, hasX);
            for (int i = 0; i < channelLength; ++i)
            {
                indexVector[i] = condition(i);
            }
        }
        /// <summary>
        /// Same per-sample loop as ApplyFilterConditions, but it stores the expression's double
        /// result in resultVector.
        /// </summary>
        public static void ApplyFunction(
            string function,
            double[] resultVector,
            List<TdmsProcessing.ChannelAndOutput> allChannels,
            long channelLength,
            int channelCount,
            XYChannels groupingItem
            )
        {
            var hasX = groupingItem.Xchannel != null;
            var evaluate = CreateConditionsFromFunction(function, channelCount, allChannels, hasX);
            for (int i = 0; i < channelLength; ++i)
            {
                resultVector[i] = evaluate(i);
            }
        }

        /// <summary>
        /// Without an X channel, one extra trailing parameter named x is added and fed the sample
        /// index. For example, with yChannelCount 2, four channels and no X, the parameters are y0,
        /// y1, f0, f1 and x, where x is the index.
        /// </summary>
        private static Func<int, bool> CreateConditionsFromFilter(string filter,
            int yChannelCount,
            List<TdmsProcessing.ChannelAndOutput> allChannels,
            bool hasX)
        {
            Delegate compiled;
            var allChannelCount = allChannels.Count;
            // Without X, totalCount is one larger than allChannels, so the last slot has no
            // channel behind it; every use of allChannels[i] below skips that slot.
            var totalCount = hasX ? allChannelCount : allChannelCount + 1;
            var parameters = new ParameterExpression[totalCount];
            var types = new TdmsDataType[totalCount];
            CheckChannelsSameLength(allChannels);
            for (var i = 0; i < totalCount; i++)
            {
                var paramType = typeof(double);
                // The index-only slot keeps its default double type, and its types entry is never
                // read.
                if (hasX || i != totalCount - 1)
                {
                    var tdmsType = allChannels[i].Channel.TdmsDataType;
                    types[i] = tdmsType;
                    // Timestamps are exposed to the expression as strings, matching the
                    // UsiTimeToString conversion done at evaluation time.
                    if (tdmsType == TdmsDataType.String || tdmsType == TdmsDataType.TimeStamp)
                    {
                        paramType = typeof(string);
                    }
                    else if (tdmsType == TdmsDataType.Boolean)
                    {
                        paramType = typeof(bool);
                    }
                }

                var axisOffset = -yChannelCount;
                string name;
                // Parameter names depend on position: the first yChannelCount are y0.., the last
                // is x, and the rest are f0.. counted from the end of the y block. The x check
                // comes second, so a last index below yChannelCount is still named y.
                if (i < yChannelCount)
                {
                    name = "y" + i;
                }
                else if (i == totalCount - 1)
                {
                    name = "x";
                }
                else
                {
                    name = "f" + (i + axisOffset);
                }

                parameters[i] = Expression.Parameter(paramType, name);
            }

            try
            {
                LambdaExpression lambdaExpression = DynamicExpressionParser.ParseLambda(parameters, typeof(bool), filter);
                compiled = lambdaExpression.Compile();
            }
            catch (ParseException parseException)
            {
                throw new SkylineException(new MessageBusError(TDMReaderErrorCodes.FilterError, parseException.Message));
            }

            // A new object array is filled for each sample, in the same order and with the same
            // types as the parameters declared above, because DynamicInvoke binds arguments by
            // position.
            return i =>
            {
                var inputs = new object[totalCount];
                for (int chan = 0; chan < totalCount; ++chan)
                {
                    object value;
                    if (!hasX && chan == totalCount - 1)
                    {
                        value = i;
                    }
                    else
                    {
                        var outputChannel = allChannels[chan];
                        switch (types[chan])
                        {
                            case TdmsDataType.String:
                                value = outputChannel.StringData[i];
                                break;
                            case TdmsDataType.Boolean:
                                // Boolean channels are stored as doubles, and any non-zero value
                                // counts as true.
                                value = outputChannel.DoubleData[i] != 0.0;
                                break;
                            case TdmsDataType.TimeStamp:
                                value = TdmsProcessing.UsiTimeToString(outputChannel.TimeData[i]);
                                break;
                            default:
                                value = outputChannel.DoubleData[i];
                                break;
                        }
                    }
                    inputs[chan] = value;
                }
                // The lambda was parsed with a bool result type, so the boxed result unboxes as
                // bool.
                return (bool)compiled.DynamicInvoke(inputs);
            };
        }

        /// <summary>
        /// Unlike the filter builder, no index parameter is added: every parameter maps to a real
        /// channel. The last one is named x only when hasX is set. For example, three channels with
        /// yChannelCount 2 give y0, y1 and f0 without X, or y0, y1 and x with X.
        /// </summary>
        private static Func<int, double> CreateConditionsFromFunction(string function,
            int yChannelCount,
            List<TdmsProcessing.ChannelAndOutput> allChannels,
            bool hasX)
        {
            Delegate compiled;
            var totalCount = allChannels.Count;
            var parameters = new ParameterExpression[totalCount];
            var types = new TdmsDataType[totalCount];
            CheckChannelsSameLength(allChannels);
            for (var i = 0; i < totalCount; i++)
            {
                var outputChannel = allChannels[i];
                var paramType = typeof(double);
                var tdmsType = outputChannel.Channel.TdmsDataType;
                types[i] = tdmsType;
                if (tdmsType == TdmsDataType.String)
                {
                    paramType = typeof(string);
                }
                else if (tdmsType == TdmsDataType.Boolean)
                {
                    paramType = typeof(bool);
                }
                else if (tdmsType == TdmsDataType.TimeStamp)
                {
                    paramType = typeof(string);
                }

                var axisOffset = -yChannelCount;
                string name;
                if (i < yChannelCount)
                {
                    name = "y" + i;
                }
                else if (hasX && i == totalCount - 1)
                {
                    name = "x";
                }
                else
                {
                    name = "f" + (i + axisOffset);
                }

                parameters[i] = Expression.Parameter(paramType, name);
            }

            try
            {
                LambdaExpression lambdaExpression = DynamicExpressionParser.ParseLambda(parameters, typeof(double), function);
                compiled = lambdaExpression.Compile();
            }
            catch (ParseException parseException)
            {
                throw new SkylineException(new MessageBusError(TDMReaderErrorCodes.FilterError, parseException.Message));
            }

            // Per-sample evaluation mirrors the filter closure, without the index slot.
            return i =>
            {
                var inputs = new object[totalCount];
                for (int chan = 0; chan < totalCount; ++chan)
                {
                    var outputChannel = allChannels[chan];
                    object value;
                    switch (types[chan])
                    {
                        case TdmsDataType.String:
                            value = outputChannel.StringData[i];
                            break;
                        case TdmsDataType.Boolean:
                            value = outputChannel.DoubleData[i] != 0.0;
                            break;
                        case TdmsDataType.TimeStamp:
                            value = TdmsProcessing.UsiTimeToString(outputChannel.TimeData[i]);
                            break;
                        default:
                            value = outputChannel.DoubleData[i];
                            break;
                    }
                    inputs[chan] = value;
                }
                return (double)compiled.DynamicInvoke(inputs);
            };
        }

        /// <summary>
        /// The first channel's DataCount becomes the reference, and any later mismatch throws
        /// FilterChannelsHaveDifferentLengths. An empty list passes.
        /// </summary>
        private static void CheckChannelsSameLength(List<TdmsProcessing.ChannelAndOutput> allChannels)
        {
            long lastLength = -1;
            foreach (var channel in allChannels)
            {
                var dataLength = channel.Channel.DataCount;
                if (lastLength != -1)
                {
                    if (lastLength != dataLength)
                    {
                        throw new SkylineException(new MessageBusError(TDMReaderErrorCodes.FilterChannelsHaveDifferentLengths));
                    }
                }
                else
                {
                    lastLength = dataLength;
                }
            }
        }
    }
}
