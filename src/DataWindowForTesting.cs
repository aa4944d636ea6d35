/*
 * A DataWindow subclass whose parameterless constructor only calls the base constructor.
 */
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;

namespace NationalInstruments.Skyline.TDMReader
{
    class DataWindowForTesting : DataWindow
    {
        public DataWindowForTesting() : base()
        {
        }
    }
}
