// Stand-in for Revit's shared parameters (Autodesk.Revit.DB, .ApplicationServices, .Creation): the shared parameter file read from disk,
// the document's parameter bindings, and the parameters that a binding gives the instances or types of its categories.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string SharedParametersFilename { get; set; } = "";
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        /// <summary>Reads the shared parameter file set in SharedParametersFilename: its groups and their parameters; null when there is no such file.</summary>
        public Autodesk.Revit.DB.DefinitionFile? OpenSharedParameterFile() =>
            File.Exists(SharedParametersFilename) ? new Autodesk.Revit.DB.DefinitionFile(File.ReadAllLines(SharedParametersFilename)) : null;
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public Autodesk.Revit.DB.CategorySet NewCategorySet() => new Autodesk.Revit.DB.CategorySet();
        public Autodesk.Revit.DB.InstanceBinding NewInstanceBinding(Autodesk.Revit.DB.CategorySet categorySet) => new Autodesk.Revit.DB.InstanceBinding(categorySet);
        public Autodesk.Revit.DB.TypeBinding NewTypeBinding(Autodesk.Revit.DB.CategorySet categorySet) => new Autodesk.Revit.DB.TypeBinding(categorySet);
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>A shared parameter file: tab-separated lines "GROUP id name" and "PARAM guid name datatype datacategory group ...".</summary>
    public partial class DefinitionFile
    {
        internal DefinitionFile(string[] lines)
        {
            var rows = lines.Select(line => line.Split('\t')).ToList();
            // Only GROUP and PARAM lines are read, and each parameter keeps just its name and
            // GUID; Revit's ExternalDefinition also carries the file's data type, description and
            // visibility, which are dropped here.
            Groups = new DefinitionGroups(rows.Where(row => row[0] == "GROUP" && row.Length > 2).Select(group => new DefinitionGroup(group[2],
                rows.Where(row => row[0] == "PARAM" && row.Length > 5 && row[5] == group[1]).Select(row => new ExternalDefinition(row[2], new Guid(row[1]))))));
        }

        public DefinitionGroups Groups { get; }
    }

    public partial class DefinitionGroups
    {
        private readonly List<DefinitionGroup> groups;
        internal DefinitionGroups(IEnumerable<DefinitionGroup> groups) { this.groups = groups.ToList(); }
        public DefinitionGroup? get_Item(string name) => groups.FirstOrDefault(g => g.Name == name);
    }

    public partial class DefinitionGroup
    {
        internal DefinitionGroup(string name, IEnumerable<ExternalDefinition> definitions) { Name = name; Definitions = new Definitions(definitions); }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public partial class Definitions
    {
        private readonly List<ExternalDefinition> definitions;
        internal Definitions(IEnumerable<ExternalDefinition> definitions) { this.definitions = definitions.ToList(); }
        public Definition? get_Item(string name) => definitions.FirstOrDefault(d => d.Name == name);
    }

    public partial class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid) : base(name) { GUID = guid; }
        public Guid GUID { get; }
    }

    public partial class CategorySet
    {
        internal List<ElementId> CategoryIds { get; } = new List<ElementId>();

        public bool Insert(Category category)
        {
            if (CategoryIds.Contains(category.Id)) return false;
            CategoryIds.Add(category.Id);
            return true;
        }
    }

    public abstract partial class Binding { }

    public abstract partial class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories) { Categories = categories; }
        internal CategorySet Categories { get; }
    }

    public partial class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public partial class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categories) : base(categories) { }
    }

    public static partial class GroupTypeId
    {
        public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.parameter.group:text-1.0.0");
    }

    /// <summary>A shared parameter the document holds, made when its definition is first bound.</summary>
    public partial class SharedParameterElement : Element
    {
        internal SharedParameterElement(string name, Guid guid) { Name = name; GuidValue = guid; }
        public Guid GuidValue { get; }
    }

    public partial class DefinitionBindingMap
    {
        internal readonly Dictionary<Definition, Binding> bindings = new Dictionary<Definition, Binding>();

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(bindings.Keys.ToList());
    }

    public partial class DefinitionBindingMapIterator
    {
        private readonly IEnumerator<Definition> keys;
        internal DefinitionBindingMapIterator(List<Definition> keys) { this.keys = keys.GetEnumerator(); }
        public bool MoveNext() => keys.MoveNext();
        public Definition Key => keys.Current;
    }

    /// <summary>The document's shared parameters bound to categories.</summary>
    public partial class BindingMap : DefinitionBindingMap
    {
        private readonly Document document;
        internal BindingMap(Document document) { this.document = document; }

        /// <summary>Binds the shared parameter, making it in the document the first time; false when it is bound already.</summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId parameterGroup)
        {
            document.CheckModifiable();
            // The parameterGroup argument is not kept in this stub, whereas Revit files the bound
            // parameter under that group in the element's properties.
            var definition = (ExternalDefinition)key;
            if (bindings.Keys.OfType<ExternalDefinition>().Any(d => d.GUID == definition.GUID)) return false;
            if (!document.Elements.OfType<SharedParameterElement>().Any(p => p.GuidValue == definition.GUID))
                document.Add(new SharedParameterElement(definition.Name, definition.GUID));
            bindings[key] = item;
            return true;
        }

        /// <summary>Unbinds the parameter: the elements of its categories lose it and its values.</summary>
        public bool Remove(Definition key)
        {
            document.CheckModifiable();
            if (!bindings.Remove(key)) return false;
            foreach (var element in document.Elements) element.boundParameters.Remove(((ExternalDefinition)key).GUID);
            return true;
        }

        /// <summary>The definitions bound to the element's category, for its kind: types or instances.</summary>
        internal IEnumerable<ExternalDefinition> BoundTo(Element element) =>
            bindings.Where(b => (element is ElementType ? b.Value is TypeBinding : b.Value is InstanceBinding)
                    && element.Category != null && ((ElementBinding)b.Value).Categories.CategoryIds.Contains(element.Category.Id))
                .Select(b => b.Key).OfType<ExternalDefinition>();
    }

    public partial class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }
        public Categories Categories { get; }
    }

    public partial class Categories
    {
        private readonly Document document;
        internal Categories(Document document) { this.document = document; }
        public Category get_Item(BuiltInCategory categoryId) => Category.GetCategory(document, categoryId);
    }

    public partial class Document
    {
        private BindingMap? parameterBindings;
        public BindingMap ParameterBindings => parameterBindings ??= new BindingMap(this);
        public Settings Settings => new Settings(this);
    }

    public partial class Element
    {
        internal readonly Dictionary<Guid, Parameter> boundParameters = new Dictionary<Guid, Parameter>();

        /// <summary>The shared parameter that a binding of the document gives the element, kept while the binding stands.</summary>
        private Parameter? Bound(Func<ExternalDefinition, bool> match)
        {
            var definition = Document?.ParameterBindings.BoundTo(this).FirstOrDefault(match);
            if (definition == null) return null;
            if (!boundParameters.TryGetValue(definition.GUID, out var parameter))
                boundParameters[definition.GUID] = parameter = new Parameter(this, definition.Name) { GUID = definition.GUID };
            return parameter;
        }
    }
}
