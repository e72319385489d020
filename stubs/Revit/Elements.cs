// Stand-in for Revit's element kinds (Autodesk.Revit.DB and .Mechanical): levels, views, instances, duct types and global parameters.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Level : Element
    {
        public double Elevation { get; set; }
    }

    public partial class View : Element
    {
        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;
        public Level? GenLevel { get; set; }
    }

    public partial class Instance : Element
    {
        /// <summary>Where the instance stands and how it is turned.</summary>
        public Transform Transform { get; set; } = Transform.Identity;
        public Transform GetTotalTransform() => Transform;
    }

    public partial class FamilyInstance : Instance
    {
        public FamilyInstance(FamilySymbol symbol)
        {
            Symbol = symbol;
            TypeId = symbol.Id;
        }
        public FamilySymbol Symbol { get; }
        /// <summary>
        /// This stub's setter ignores the value, while in Revit an element's category can only be
        /// read.
        /// </summary>
        public override Category? Category { get => Symbol.Category; set { } }
    }

    public partial class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
    }

    public static partial class SpecTypeId
    {
        public static partial class Int
        {
            public static ForgeTypeId Integer { get; } = new ForgeTypeId("autodesk.spec:spec.int64-2.0.0");
        }

        public static partial class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0");
        }
    }

    public abstract partial class ParameterValue { }

    public partial class IntegerParameterValue : ParameterValue
    {
        public IntegerParameterValue(int value) { Value = value; }
        public int Value { get; set; }
    }

    public partial class StringParameterValue : ParameterValue
    {
        public StringParameterValue(string value) { Value = value; }
        public string Value { get; set; }
    }

    /// <summary>A named value kept in the project document.</summary>
    public partial class GlobalParameter : Element
    {
        private ParameterValue value;

        private GlobalParameter(string name, ForgeTypeId specTypeId)
        {
            Name = name;
            // Any spec other than text starts here as an integer 0, unlike Revit, where a measured
            // spec such as length holds a DoubleParameterValue.
            value = specTypeId == SpecTypeId.String.Text ? new StringParameterValue("") : new IntegerParameterValue(0);
        }

        public static GlobalParameter Create(Document document, string name, ForgeTypeId specTypeId)
        {
            if (GlobalParametersManager.FindByName(document, name) != ElementId.InvalidElementId)
                throw new System.ArgumentException("A global parameter with this name exists: " + name);
            return document.AddCreated(new GlobalParameter(name, specTypeId));
        }

        public ParameterValue GetValue() => value;

        public void SetValue(ParameterValue newValue)
        {
            Document?.CheckModifiable();
            if (newValue.GetType() != value.GetType()) throw new System.ArgumentException("The value is of another type.");
            value = newValue;
        }
    }

    public static partial class GlobalParametersManager
    {
        public static ElementId FindByName(Document document, string name) =>
            document.Elements.OfType<GlobalParameter>().FirstOrDefault(p => p.Name == name)?.Id ?? ElementId.InvalidElementId;
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class DuctType : ElementType { }
}
