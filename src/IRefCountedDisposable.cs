/*
 * AddRef and Release return the updated count; Item exposes the wrapped object.
 */
namespace NationalInstruments.Skyline.TDMReader
{
    public interface IUnknown
    {
        long AddRef();
        long Release();
    }

    public interface IRefCountedDisposable<T> : IUnknown
    {
        T Item { get; }
    }
}
