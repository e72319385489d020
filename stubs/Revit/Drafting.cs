// Stand-in for Revit's views and annotations (Autodesk.Revit.DB, .Creation, .UI): view family types, drafting views, the active view,
// and annotation symbols placed in a view.
using System;

namespace Autodesk.Revit.DB
{
    public enum ViewFamily { ThreeDimensional = 102, Drafting = 111 }
    public enum ViewDetailLevel { Fine = 3 }
    public enum ViewDiscipline { Coordination = 4095 }
    public enum DisplayStyle { HLR = 2, Realistic = 6 }

    public partial class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    public partial class View
    {
        public ViewDetailLevel DetailLevel { get; set; }
        public ViewDiscipline Discipline { get; set; }
        public DisplayStyle DisplayStyle { get; set; }
        public int Scale { get; set; } = 100;
    }

    public partial class ViewDrafting : View
    {
        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId)
        {
            if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType { ViewFamily: ViewFamily.Drafting })
                throw new ArgumentException("The id is not of a drafting view type.");
            return document.AddCreated(new ViewDrafting { TypeId = viewFamilyTypeId });
        }
    }

    public partial class Element
    {
        /// <summary>The view a view-specific element (an annotation) stands in; the invalid id for a model element.</summary>
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
    }

    public partial class AnnotationSymbolType : FamilySymbol
    {
        public AnnotationSymbolType(Family family) : base(family) { }
    }

    public partial class AnnotationSymbol : FamilyInstance
    {
        public AnnotationSymbol(AnnotationSymbolType symbol) : base(symbol) { }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        /// <summary>Places a view-specific symbol at the point in the view; an annotation symbol's instance is an AnnotationSymbol.</summary>
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView)
        {
            var instance = Place(symbol, new Transform { Origin = origin }, null, null);
            instance.OwnerViewId = specView.Id;
            return instance;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        /// <summary>The view shown; Revit refuses to switch it while a transaction is open.</summary>
        public Autodesk.Revit.DB.View? ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (Document.IsModifiable) throw new InvalidOperationException("The active view cannot change while a transaction is open.");
                Document.ActiveView = value;
            }
        }
    }
}
