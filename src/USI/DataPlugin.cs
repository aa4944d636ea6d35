using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Skyline.TDMReader.USI
{
    /// <summary>
    /// A registered USI data plugin, as listed by <see cref="Tdm.GetDataPlugins"/>. A struct, so the
    /// elements of a new array can be filled in place.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:Accessible fields should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    internal struct DataPlugin
    {
        public string name;
        public string description;
        public List<string> extensions;
    }
}
