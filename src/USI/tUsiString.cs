// ReSharper disable InconsistentNaming

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace NationalInstruments.Skyline.TDMReader.USI
{
    /// <summary>
    /// The start of a native USI string object: its first field points to the NUL-terminated UTF-16 text.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    [StructLayout(LayoutKind.Sequential)]
    internal struct tUsiString
    {
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:Accessible fields should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        [MarshalAs(UnmanagedType.LPWStr)]
        public string begin;
    }
}
