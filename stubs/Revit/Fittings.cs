// Stand-in for duct fittings (Autodesk.Revit.DB, .Creation): a duct type's routing preferences and the elbows, tees and crosses
// that join ducts' connectors with the parts those preferences name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum RoutingPreferenceRuleGroupType
    {
        Undefined = -1, Segments = 0, Elbows = 1, Junctions = 2, Crosses = 3, Transitions = 4, Unions = 5, MechanicalJoints = 6,
        TransitionsRectangularToRound = 7, TransitionsRectangularToOval = 8, TransitionsOvalToRound = 9, Caps = 10
    }

    public partial class RoutingPreferenceRule
    {
        public RoutingPreferenceRule(ElementId mepPartId, string description) { MEPPartId = mepPartId; Description = description; }
        public ElementId MEPPartId { get; }
        public string Description { get; }
    }

    /// <summary>The fittings a duct type's routing uses: per rule group, its rules in order of priority.</summary>
    public partial class RoutingPreferenceManager
    {
        private readonly Element owner;
        internal RoutingPreferenceManager(Element owner) { this.owner = owner; }
        internal Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>> Rules { get; } = new Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>>();

        private List<RoutingPreferenceRule> Group(RoutingPreferenceRuleGroupType groupType) =>
            Rules.TryGetValue(groupType, out var rules) ? rules : Rules[groupType] = new List<RoutingPreferenceRule>();

        public int GetNumberOfRules(RoutingPreferenceRuleGroupType groupType) => Group(groupType).Count;
        public RoutingPreferenceRule GetRule(RoutingPreferenceRuleGroupType groupType, int index) => Group(groupType)[index];

        public void AddRule(RoutingPreferenceRuleGroupType groupType, RoutingPreferenceRule rule, int index)
        {
            owner.Document?.CheckModifiable();
            Group(groupType).Insert(index, rule);
        }
    }

    public partial class Document
    {
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds) => elementIds.SelectMany(Delete).ToList();
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class DuctType
    {
        private RoutingPreferenceManager? routingPreferenceManager;
        public RoutingPreferenceManager RoutingPreferenceManager => routingPreferenceManager ??= new RoutingPreferenceManager(this);
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;

    public partial class Document
    {
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) =>
            NewFitting(RoutingPreferenceRuleGroupType.Elbows, connector1, connector2);

        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            NewFitting(RoutingPreferenceRuleGroupType.Junctions, connector1, connector2, connector3);

        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            NewFitting(RoutingPreferenceRuleGroupType.Crosses, connector1, connector2, connector3, connector4);

        /// <summary>
        /// Places the first part that the first duct's type prefers for the group where the first connector stands, and
        /// connects the connectors to the part's, in order. Revit refuses when a connector is taken or no part fits.
        /// </summary>
        private FamilyInstance NewFitting(RoutingPreferenceRuleGroupType group, params Connector[] connectors)
        {
            document.CheckModifiable();
            if (connectors.Any(c => c.IsConnected)) throw new InvalidOperationException("A connector is already connected.");
            var preferences = ((connectors[0].Owner as Duct)?.DuctType ?? throw new InvalidOperationException("The connector is not a duct's.")).RoutingPreferenceManager;
            var symbol = preferences.GetNumberOfRules(group) == 0 ? null : document.GetElement(preferences.GetRule(group, 0).MEPPartId) as FamilySymbol;
            if (symbol == null || symbol.Family.ConnectorFrames.Count < connectors.Length)
                throw new InvalidOperationException("No fitting in the routing preferences fits the connection.");
            var fitting = document.AddCreated(new FamilyInstance(symbol) { Transform = new Transform { Origin = connectors[0].Origin }, LevelId = connectors[0].Owner.LevelId });
            var own = fitting.MEPModel.ConnectorManager!.Connectors.Cast<Connector>().ToList();
            for (int i = 0; i < connectors.Length; i++) connectors[i].ConnectTo(own[i]);
            return fitting;
        }
    }
}
