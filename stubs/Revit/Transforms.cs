// Stand-in for Revit's ElementTransformUtils: moving, turning and mirroring placed instances.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public static partial class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            Apply(document, elementId, new Transform { Origin = translation });

        /// <summary>Turns the element by the angle (radians, counter-clockwise seen against the axis) about the axis.</summary>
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

        /// <summary>Places the instance where the change takes it: the change applied after its own transform.</summary>
        private static void Apply(Document document, ElementId elementId, Transform change)
        {
            document.CheckModifiable();
            if (document.GetElement(elementId) is not Instance instance) throw new ArgumentException("The element is not a placed instance.");
            var placed = instance.Transform;
            instance.Transform = new Transform
            {
                Origin = change.OfPoint(placed.Origin),
                BasisX = change.OfVector(placed.BasisX),
                BasisY = change.OfVector(placed.BasisY),
                BasisZ = change.OfVector(placed.BasisZ)
            };
        }
    }
}
