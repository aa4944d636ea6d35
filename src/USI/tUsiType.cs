// ReSharper disable InconsistentNaming

using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Skyline.TDMReader.USI
{
    /// <summary>
    /// The tUsiType enumeration is used to designate the type of a container value or an attribute.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    public enum tUsiType
    {
        /// <summary>
        /// Zero is the default of an uninitialized tUsiType field, so unset values read as
        /// eNoTypeUsi.
        /// </summary>
        eNoTypeUsi = 0,
        eInt8Usi = 1,
        eInt16Usi = 2,
        eInt32Usi = 3,
        eInt64Usi = 4,
        eUInt8Usi = 5,
        eUInt16Usi = 6,
        eUInt32Usi = 7,
        eUInt64Usi = 8,
        eFloat32Usi = 9,
        eFloat64Usi = 10,
        /// <summary>
        /// The numbering has gaps between 10 and 23, 24 and 30, and 41 and 101. Casting an int in
        /// these gaps gives an unnamed value, so check it with Enum.IsDefined. Do not renumber
        /// members, because the numbers are the codes exchanged with callers.
        /// </summary>
        eStringUsi = 23,
        eEnumUsi = 24,
        eTimeUsi = 30,
        eInstanceUsi = 40,
        eStoreUsi = 41,
        eClientType01Usi = 101,
        eClientType02Usi = 102,
        eClientType03Usi = 103,
        eClientType04Usi = 104
    }
}
