using System.Collections.Generic;

namespace LightningProtection
{
    /// <summary>
    /// One conductor type of the catalogue conductors.json beside the add-in: the duct type of that family and
    /// name in the conductors model, its string parameters, and its routing preferences with Revit's enums
    /// stored as their numbers.
    /// </summary>
    public class ConductorType
    {
        public string FamilyName { get; set; }
        public string Name { get; set; }
        public List<ElementParameterAsString> ElementParametersAsString { get; set; }
        public int PreferredJunctionType { get; set; }
        public List<RoutingPreference> Preferences { get; set; }
    }

    /// <summary>
    /// The fittings of one rule group of a routing preference, in the order of their rules.
    /// </summary>
    public class RoutingPreference
    {
        public int RuleGroupType { get; set; }
        public List<FamilyPlusType> FamilyPlusTypes { get; set; }
    }

    /// <summary>
    /// A fitting type, by its family's name and its own.
    /// </summary>
    public class FamilyPlusType
    {
        public string FamilyName { get; set; }
        public string TypeName { get; set; }
    }

    /// <summary>
    /// A string parameter of a duct type, by name.
    /// </summary>
    public class ElementParameterAsString
    {
        public string Name { get; set; }
        public string ValueAsString { get; set; }
    }
}
