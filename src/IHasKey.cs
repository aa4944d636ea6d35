/*
 * Supplies the string Key that identifies an item in keyed collections.
 */
namespace NationalInstruments.Skyline.TDMReader
{
    public interface IHasKey
    {
        string Key { get; }
    }
}
