namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// Result of a data query as the bus handler receives it (TdmsProcessing.HandleAmqpQueryData).
    /// No member of it is read; the handler converts it to <see cref="ReturnedXYData"/>.
    /// </summary>
    public class TDMReaderQueryDataResponseBody
    {
    }
}
