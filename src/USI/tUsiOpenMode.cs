// ReSharper disable InconsistentNaming

using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Skyline.TDMReader.USI
{
    /// <summary>
    /// The mode a store is opened with; passed to usiEnvironmentConnectFile as its uint openmode.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    internal enum tUsiOpenMode : uint
    {
        eUSI_OPENMODE_READONLY = 0,
    }
}
