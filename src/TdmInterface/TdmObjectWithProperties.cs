/*
 * Base for TDM objects that carry a name, a description, a parent link and a property collection
 * supplied through the subclass constructor. Property lookups by name go straight to that
 * collection, which GetProperties also exposes as is.
 */
namespace NationalInstruments.Skyline.TDMReader.TdmInterface;

using System.Diagnostics.CodeAnalysis;

public abstract class TdmObjectWithProperties : ITdmObjectWithProperties
{
    protected TdmObjectWithProperties(ITdmPropertyCollection props)
    {
        this.Properties = props;
    }

    public string Name { get; set; }

    public string Description { get; set; }

    public ITdmObjectWithProperties Parent { get; set; }

    [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    protected ITdmPropertyCollection Properties { get; set; }

    [SuppressMessage(
        "Design",
        "CA1024:Use properties where appropriate",
        Justification = "Legacy API")]
    public ITdmPropertyCollection GetProperties() => this.Properties;

    /// <summary>
    /// Delegates to the collection's string indexer, so what a missing name yields is decided by
    /// the collection implementation, not here.
    /// </summary>
    public ITdmProperty GetProperty(string name)
    {
        return this.Properties[name];
    }
}
