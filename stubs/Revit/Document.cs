// Stand-in for Revit's document model (Autodesk.Revit.DB): an in-memory document with its elements, ids, categories, parameters, collectors and transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory : long
    {
        OST_Walls = -2000011,
        OST_GenericAnnotation = -2000150,
        OST_GenericModel = -2000151,
        OST_Levels = -2000240,
        OST_ElectricalEquipment = -2001040,
        OST_SecurityDevices = -2008079,
        OST_DuctCurves = -2008000,
        OST_DuctFitting = -2008010,
        OST_DuctSystem = -2008015,
        OST_CableTray = -2008130,
        OST_ConnectorElem = -2001321,
        OST_FabricationDuctwork = -2008193,
    }

    public enum BuiltInParameter : long
    {
        ALL_MODEL_DESCRIPTION = -1002001,
        ALL_MODEL_INSTANCE_COMMENTS = -1010106,
        ALL_MODEL_MANUFACTURER = -1002003,
        ALL_MODEL_TYPE_COMMENTS = -1010105,
        ALL_MODEL_TYPE_NAME = -1002005,
        CURVE_ELEM_LENGTH = -1004005,
        ELEM_PARTITION_PARAM = -1012100,
        INSTANCE_FREE_HOST_OFFSET_PARAM = -1001364,
        MODEL_GRAPHICS_STYLE = -1013112,
        RBS_CURVE_DIAMETER_PARAM = -1114132,
        RBS_CURVE_HEIGHT_PARAM = -1114133,
        RBS_CURVE_WIDTH_PARAM = -1114134,
        RBS_DUCT_FLOW_PARAM = -1114101,
        RBS_DUCT_HEIGHT_PARAM = -1114135,
        RBS_DUCT_WIDTH_PARAM = -1114136,
        SYMBOL_FAMILY_NAME_PARAM = -1002051,
        SYMBOL_NAME_PARAM = -1002052,
    }

    public enum ElementTypeGroup { DuctType = 1, DuctTypeDefault = 2 }

    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public partial class ElementId : IEquatable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public long Value { get; }
        public int IntegerValue => (int)Value;
        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public bool Equals(ElementId? other) => other is not null && other.Value == Value;
        public override bool Equals(object? obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ElementId? a, ElementId? b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId? a, ElementId? b) => !(a == b);
        public override string ToString() => Value.ToString();
    }

    public partial class ElementSet { }

    public partial class Category
    {
        private Category(BuiltInCategory category)
        {
            Id = new ElementId((long)category);
            Name = category.ToString();
        }

        public ElementId Id { get; }
        public string Name { get; }

        public static Category GetCategory(Document document, BuiltInCategory categoryId)
        {
            if (!document.Categories.TryGetValue(categoryId, out var category))
                document.Categories[categoryId] = category = new Category(categoryId);
            return category;
        }
    }

    public partial class Parameter
    {
        private object? value;
        private System.Action<double>? apply;

        internal Parameter(Element element, string name) { Element = element; Definition = new Definition(name); }

        internal Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; private set; } = StorageType.None;
        public bool IsReadOnly { get; set; }
        public Guid GUID { get; internal set; }

        public string? AsString() => value as string;
        public double AsDouble() => value is double d ? d : value is int i ? i : 0;
        public int AsInteger() => value is int i ? i : 0;
        /// <summary>
        /// This stub returns the raw value's ToString, unlike Revit, which formats the value with
        /// the document's units.
        /// </summary>
        public string? AsValueString() => value?.ToString();

        private bool Store(object newValue, StorageType type)
        {
            if (IsReadOnly) return false;
            Element.Document?.CheckModifiable();
            value = newValue;
            StorageType = type;
            if (newValue is double or int) apply?.Invoke(System.Convert.ToDouble(newValue));
            return true;
        }

        /// <summary>A value the host works out from the element, as a curve's length; the user cannot set it,
        /// unless the host applies what is set to the element, as an instance's offset moves it.</summary>
        internal void Derive(double derived, System.Action<double>? apply = null)
        {
            value = derived;
            StorageType = StorageType.Double;
            IsReadOnly = apply == null;
            this.apply = apply;
        }

        public bool Set(string value) => Store(value, StorageType.String);
        public bool Set(double value) => Store(value, StorageType.Double);
        public bool Set(int value) => Store(value, StorageType.Integer);
    }

    public partial class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public partial class Element
    {
        private readonly Dictionary<BuiltInParameter, Parameter> builtInParameters = new Dictionary<BuiltInParameter, Parameter>();

        public Document? Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public virtual string Name { get; set; } = "";
        public virtual Category? Category { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        /// <summary>The id of the element's type; the invalid id for a type itself.</summary>
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetTypeId() => TypeId;

        /// <summary>Every element of this stand-in carries every built-in parameter, unset until it is set.</summary>
        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            // A parameter the element lacks is still created here, unlike Revit, where
            // get_Parameter returns null for it. Callers' ?. guards therefore never skip anything
            // in this stub.
            if (!builtInParameters.TryGetValue(parameterId, out var parameter))
                builtInParameters[parameterId] = parameter = new Parameter(this, parameterId.ToString());
            if (parameterId == BuiltInParameter.CURVE_ELEM_LENGTH && Location is LocationCurve locationCurve)
                parameter.Derive(locationCurve.Curve.Length);
            if (parameterId == BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM && this is FamilyInstance instance)
                parameter.Derive(instance.Offset, height => instance.Offset = height);
            return parameter;
        }

        private readonly List<Parameter> namedParameters = new List<Parameter>();
        internal IReadOnlyList<Parameter> NamedParameters => namedParameters;

        /// <summary>Gives the element a project or shared parameter, as its family or a parameter binding does; a stand-in call.</summary>
        public Parameter AddParameter(string name, Guid guid = default)
        {
            var parameter = new Parameter(this, name) { GUID = guid };
            namedParameters.Add(parameter);
            return parameter;
        }

        public Parameter? LookupParameter(string name) => namedParameters.FirstOrDefault(p => p.Definition.Name == name) ?? Bound(d => d.Name == name);
        public Parameter? get_Parameter(Guid guid) => namedParameters.FirstOrDefault(p => p.GUID == guid && guid != Guid.Empty) ?? Bound(d => d.GUID == guid);
    }

    public partial class ElementType : Element
    {
        public virtual string FamilyName { get; set; } = "";
    }

    public partial class Family : Element
    {
        public bool IsEditable { get; set; } = true;

        public Category? FamilyCategory { get; set; }
        public ElementId FamilyCategoryId => FamilyCategory?.Id ?? ElementId.InvalidElementId;

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document?.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id)
                ?? Enumerable.Empty<ElementId>());
    }

    public partial class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family) { Family = family; }
        public Family Family { get; }
        public override string FamilyName { get => Family.Name; set { } }
        public override Category? Category { get => Family.FamilyCategory; set { } }
        public bool IsActive { get; private set; }

        public void Activate()
        {
            Document?.CheckModifiable();
            IsActive = true;
        }
    }

    public partial class Document
    {
        private readonly List<Element> elements = new List<Element>();
        private readonly Dictionary<ElementTypeGroup, ElementId> defaultTypes = new Dictionary<ElementTypeGroup, ElementId>();
        private long nextId = 1000;

        public Document(string title = "Project1") { Title = title; }

        public string Title { get; set; }
        public string PathName { get; set; } = "";
        public bool IsReadOnly { get; set; }
        public bool IsModifiable => OpenTransaction != null;
        internal Transaction? OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => elements;
        internal Dictionary<BuiltInCategory, Category> Categories { get; } = new Dictionary<BuiltInCategory, Category>();

        internal void CheckModifiable()
        {
            if (!IsModifiable) throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
        }

        /// <summary>Puts an element into the document, as it stands in the model the host opened, and gives it its id.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(nextId++);
            elements.Add(element);
            return element;
        }

        /// <summary>Adds an element the add-in creates: that needs an open transaction.</summary>
        internal T AddCreated<T>(T element) where T : Element
        {
            CheckModifiable();
            return Add(element);
        }

        public Element? GetElement(ElementId id) => elements.FirstOrDefault(e => e.Id == id);

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            CheckModifiable();
            var element = GetElement(elementId);
            if (element == null) throw new ArgumentException("The element does not exist in the document.");
            element.DisconnectAll();
            elements.Remove(element);
            // This stub removes and returns only the given id, unlike Revit, which also deletes
            // the elements that depend on it and returns all the deleted ids.
            return new List<ElementId> { elementId };
        }

        public void SetDefaultElementTypeId(ElementTypeGroup defaultTypeId, ElementId typeId)
        {
            CheckModifiable();
            if (GetElement(typeId) is not ElementType) throw new ArgumentException("The id is not of a type in this document.");
            defaultTypes[defaultTypeId] = typeId;
        }

        public ElementId GetDefaultElementTypeId(ElementTypeGroup defaultTypeId) =>
            defaultTypes.TryGetValue(defaultTypeId, out var id) ? id : ElementId.InvalidElementId;
    }

    public partial class ElementClassFilter
    {
        private readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        public bool PassesFilter(Element element) => type.IsInstanceOfType(element);
    }

    public partial class Element
    {
        /// <summary>The elements that depend on this one and pass the filter: a family's types, a type's instances.</summary>
        public IList<ElementId> GetDependentElements(ElementClassFilter filter) =>
            (Document?.Elements ?? Enumerable.Empty<Element>())
                .Where(e => e.TypeId == Id || (e as FamilySymbol)?.Family == this)
                .Where(filter.PassesFilter).Select(e => e.Id).ToList();
    }

    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document) { elements = document.Elements.ToList(); }

        public FilteredElementCollector OfClass(Type type) { elements = elements.Where(type.IsInstanceOfType).ToList(); return this; }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            elements = elements.Where(e => e.Category?.Id.Value == (long)category).ToList();
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType() { elements = elements.Where(e => e is not ElementType).ToList(); return this; }

        public IList<Element> ToElements() => elements.ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }

    /// <summary>One transaction at a time per document; a rolled-back one keeps what it changed (the stand-in keeps no undo).</summary>
    public partial class Transaction : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name) { this.document = document; Name = name; }

        public string Name { get; private set; }

        public TransactionStatus Start(string name)
        {
            Name = name;
            return Start();
        }

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized || document.OpenTransaction != null || document.IsReadOnly)
                throw new InvalidOperationException("The transaction cannot start.");
            document.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }

        private TransactionStatus End(TransactionStatus end)
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not started.");
            document.OpenTransaction = null;
            return status = end;
        }

        public TransactionStatus Commit() => End(TransactionStatus.Committed);
        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    public partial class TransactionGroup : IDisposable
    {
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document) : this(document, "") { }
        /// <summary>
        /// This stub ignores the document argument, so the group is tied to no document.
        /// </summary>
        public TransactionGroup(Document document, string name) { Name = name; }

        public string Name { get; private set; }
        public TransactionStatus Start() => status = TransactionStatus.Started;
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        /// <summary>
        /// Assimilate and RollBack only set the status in this stub, unlike Revit, where Assimilate
        /// merges the group's transactions into one and RollBack undoes them all.
        /// </summary>
        public TransactionStatus Assimilate() => status = TransactionStatus.Committed;
        public TransactionStatus RollBack() => status = TransactionStatus.RolledBack;

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    public partial class Reference
    {
        internal Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }
}
