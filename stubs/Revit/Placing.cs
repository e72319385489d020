// Stand-in for what Revit gives the add-in to place and move elements: the active view, Revit's main window
// and ElementTransformUtils (instances, curve-driven elements such as ducts, and filled regions).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>The view the user works in; the host sets it.</summary>
        public View? ActiveView { get; set; }
    }

    public static partial class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            Apply(document, elementId, new Transform { Origin = translation });

        /// <summary>Turns the element by the angle (radians, counter-clockwise seen against the axis) about the axis line.</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            Apply(document, elementId, Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));

        /// <summary>Mirrors the elements in the plane; the stand-in mirrors the elements themselves, it makes no copies.</summary>
        public static void MirrorElements(Document document, ICollection<ElementId> elementsToMirror, Plane plane, bool mirrorCopies)
        {
            if (mirrorCopies) throw new NotSupportedException("The stand-in mirrors no copies.");
            XYZ n = plane.Normal;
            XYZ Reflect(XYZ v) => v - n * (2 * v.DotProduct(n));
            var mirror = new Transform { BasisX = Reflect(XYZ.BasisX), BasisY = Reflect(XYZ.BasisY), BasisZ = Reflect(XYZ.BasisZ), Origin = n * (2 * plane.Origin.DotProduct(n)) };
            foreach (var id in elementsToMirror) Apply(document, id, mirror);
        }

        private static void Apply(Document document, ElementId elementId, Transform motion)
        {
            document.CheckModifiable();
            switch (document.GetElement(elementId))
            {
                case Instance instance:
                    instance.Transform = motion.Multiply(instance.Transform);
                    break;
                case FilledRegion region:
                    region.Move(motion);
                    break;
                case Element { Location: LocationCurve location }:
                    location.Curve = location.Curve.Transformed(motion);
                    break;
                default:
                    throw new ArgumentException("The element cannot be moved.");
            }
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIApplication
    {
        /// <summary>Revit's main window; the host sets it.</summary>
        public IntPtr MainWindowHandle { get; set; }
    }

    public partial class UIDocument
    {
        /// <summary>Redraws the active view: the stand-in has nothing on screen to redraw.</summary>
        public void RefreshActiveView() { }
    }
}
