// Stand-in for the files the host opens and loads (Autodesk.Revit.DB): the project (.rvt) and family (.rfa) documents the caller has set up for their paths,
// and copying types between documents: duct types with their routing preferences, and the families these name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>The files on disk, by path: each is a document the caller has set up, a family file holding one family and its types.</summary>
        public static Dictionary<string, Autodesk.Revit.DB.Document> Files { get; } = new Dictionary<string, Autodesk.Revit.DB.Document>();

        public Autodesk.Revit.DB.Document OpenDocumentFile(string fileName) =>
            Files.TryGetValue(fileName, out var document) ? document : throw new FileNotFoundException("The file does not exist.", fileName);
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Parameter
    {
        internal void CopyFrom(Parameter source)
        {
            value = source.value;
            StorageType = source.StorageType;
        }
    }

    public partial class Element
    {
        /// <summary>Gives the copy the values of the parameters set on this element.</summary>
        internal T CopyParametersTo<T>(T copy) where T : Element
        {
            foreach (var (id, parameter) in builtInParameters)
                copy.get_Parameter(id).CopyFrom(parameter);
            foreach (var parameter in namedParameters)
                copy.AddParameter(parameter.Definition.Name, parameter.GUID).CopyFrom(parameter);
            return copy;
        }
    }

    public partial class ElementType
    {
        /// <summary>False for the last type of its family: a family keeps at least one.</summary>
        public bool CanBeDeleted => Document?.Elements.OfType<ElementType>().Count(t => t.GetType() == GetType() && t.FamilyName == FamilyName) > 1;
    }

    public partial class Document
    {
        /// <summary>Loads the family of the family file with its types; false, with no family, when one of that name is loaded already.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            CheckModifiable();
            if (!Autodesk.Revit.ApplicationServices.Application.Files.TryGetValue(filename, out var file))
                throw new FileNotFoundException("The file does not exist.", filename);
            Family source = file.Elements.OfType<Family>().Single();
            family = Elements.OfType<Family>().Any(f => f.Name == source.Name) ? null : CopyFamily(source);
            return family != null;
        }

        private Family CopyFamily(Family source)
        {
            var family = Add(source.CopyParametersTo(new Family { Name = source.Name }));
            if (source.FamilyCategory != null) family.FamilyCategory = Category.GetCategory(this, (BuiltInCategory)source.FamilyCategoryId.Value);
            family.ConnectorFrames.AddRange(source.ConnectorFrames);
            foreach (FamilySymbol symbol in source.Document!.Elements.OfType<FamilySymbol>().Where(s => s.Family == source))
                Add(symbol.CopyParametersTo(symbol is AnnotationSymbolType ? new AnnotationSymbolType(family) { Name = symbol.Name } : new FamilySymbol(family) { Name = symbol.Name }));
            return family;
        }

        /// <summary>
        /// The type of this document named as the other document's type is, or, when there is none, a copy of it: of a fitting
        /// type, with its family; of a duct type, with its routing preferences. A type named as one here is a duplicate: the
        /// handler of the options is told of it and the type here is taken.
        /// </summary>
        internal ElementType CopyType(ElementType source, CopyPasteOptions options)
        {
            var same = Elements.OfType<ElementType>().FirstOrDefault(t => t.GetType() == source.GetType() && t.FamilyName == source.FamilyName && t.Name == source.Name);
            if (same != null)
            {
                options.Handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(new List<ElementId> { same.Id }));
                return same;
            }
            if (source is FamilySymbol symbol)
                return CopyFamily(symbol.Family).GetFamilySymbolIds().Select(id => (FamilySymbol)GetElement(id)!).Single(s => s.Name == symbol.Name);
            var ductType = (Autodesk.Revit.DB.Mechanical.DuctType)source;
            var copy = Add(source.CopyParametersTo(new Autodesk.Revit.DB.Mechanical.DuctType { Name = source.Name, FamilyName = source.FamilyName }));
            copy.RoutingPreferenceManager.PreferredJunctionType = ductType.RoutingPreferenceManager.PreferredJunctionType;
            foreach (var (group, rules) in ductType.RoutingPreferenceManager.Rules)
                foreach (var rule in rules)
                {
                    var part = source.Document!.GetElement(rule.MEPPartId) as ElementType;
                    copy.RoutingPreferenceManager.AddRule(group, new RoutingPreferenceRule(part == null ? rule.MEPPartId : CopyType(part, options).Id, rule.Description), rules.IndexOf(rule));
                }
            return copy;
        }
    }

    public static partial class ElementTransformUtils
    {
        /// <summary>Copies types from the other document; the ids of the types in this one come back.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform? transform, CopyPasteOptions options)
        {
            destinationDocument.CheckModifiable();
            return elementsToCopy.Select(id => destinationDocument.CopyType((ElementType)sourceDocument.GetElement(id)!, options).Id).ToList();
        }
    }

    public enum DuplicateTypeAction { UseDestinationTypes = 1 }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public partial class DuplicateTypeNamesHandlerArgs
    {
        private readonly ICollection<ElementId> typeIds;
        internal DuplicateTypeNamesHandlerArgs(ICollection<ElementId> typeIds) { this.typeIds = typeIds; }
        public ICollection<ElementId> GetTypeIds() => typeIds;
    }

    public partial class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler? Handler { get; private set; }
        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) { Handler = handler; }
    }

    public enum PreferredJunctionType { Tee = 0, Tap = 1 }

    public enum RoutingPreferenceRuleGroupType
    {
        Segments = 0, Elbows = 1, Junctions = 2, Crosses = 3, Transitions = 4, Unions = 5, MechanicalJoints = 6,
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
        private PreferredJunctionType preferredJunctionType;
        internal RoutingPreferenceManager(Element owner) { this.owner = owner; }
        internal Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>> Rules { get; } = new Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>>();

        public PreferredJunctionType PreferredJunctionType
        {
            get => preferredJunctionType;
            set { owner.Document?.CheckModifiable(); preferredJunctionType = value; }
        }

        private List<RoutingPreferenceRule> Group(RoutingPreferenceRuleGroupType groupType) =>
            Rules.TryGetValue(groupType, out var rules) ? rules : Rules[groupType] = new List<RoutingPreferenceRule>();

        public int GetNumberOfRules(RoutingPreferenceRuleGroupType groupType) => Group(groupType).Count;
        public RoutingPreferenceRule GetRule(RoutingPreferenceRuleGroupType groupType, int index) => Group(groupType)[index];

        public void AddRule(RoutingPreferenceRuleGroupType groupType, RoutingPreferenceRule rule, int index)
        {
            owner.Document?.CheckModifiable();
            Group(groupType).Insert(index, rule);
        }

        public void RemoveRule(RoutingPreferenceRuleGroupType groupType, int index)
        {
            owner.Document?.CheckModifiable();
            Group(groupType).RemoveAt(index);
        }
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
