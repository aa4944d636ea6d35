/*
 * Holds one named property value with its TDMS data type and hands it back either untyped or cast
 * to a type the caller requests.
 */
namespace NationalInstruments.Skyline.TDMReader.TdmInterface;

using System;
using NationalInstruments.Tdms;

public class TdmProperty : ITdmProperty
{
    private object _value;

    public TdmProperty(string name, object value, TdmsPropertyDataType type)
    {
        this.Name = name;
        this._value = value;
        this.TdmsDataType = type;
    }

    public string Name { get; set; }

    public ITdmObjectWithProperties Parent => null;

    public TdmsPropertyDataType TdmsDataType { get; set; }

    public object GetValue()
    {
        return this._value;
    }

    public TValue GetValue<TValue>()
    {
        try
        {
            // A byte stored where a bool is requested is mapped by value: 0 gives false, and any
            // other value such as 1 or 255 gives true.
            if (typeof(TValue) == typeof(bool) && this._value != null && this._value.GetType() == typeof(byte))
            {
                return (TValue)(object)(((byte)this._value) != 0 ? true : false);
            }

            // Unboxing needs the exact stored type, so a boxed int read as long fails. Such
            // failures, and a null read as a value type, are rethrown with both type names.
            return (TValue)this._value;
        }
        catch (Exception ex)
        {
            throw new InvalidCastException(
                "Cast to: " + typeof(TValue) + ", object was: " + (this._value == null ? "null" : this._value.GetType().ToString()),
                ex);
        }
    }
}
