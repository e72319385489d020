// Stand-in for saving documents and exporting their views as images (Autodesk.Revit.DB): isometric 3D views, the options of an
// image export, which writes a blank picture for each view (there is no renderer), and saving a document under a path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ImageFileType { PNG = 4 }
    public enum ImageResolution { DPI_72 = 0 }
    public enum FitDirectionType { Horizontal = 0 }
    public enum ZoomFitType { FitToPage = 0 }
    public enum ExportRange { SetOfViews = 2 }

    public static partial class ThinLinesOptions
    {
        public static bool AreThinLinesEnabled { get; set; }
    }

    public partial class ImageExportOptions
    {
        internal IList<ElementId> Views { get; private set; } = new List<ElementId>();
        public string FilePath { get; set; } = "";
        public FitDirectionType FitDirection { get; set; }
        public ZoomFitType ZoomType { get; set; }
        public int PixelSize { get; set; }
        public ImageFileType HLRandWFViewsFileType { get; set; }
        public ImageFileType ShadowViewsFileType { get; set; }
        public ImageResolution ImageResolution { get; set; }
        public bool ShouldCreateWebSite { get; set; }
        public string ViewName { get; set; } = "";
        public ExportRange ExportRange { get; set; }
        public void SetViewsAndSheets(IList<ElementId> viewsAndSheets) { Views = viewsAndSheets.ToList(); }
    }

    public partial class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public partial class View3D
    {
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType { ViewFamily: ViewFamily.ThreeDimensional })
                throw new ArgumentException("The id is not of a 3D view type.");
            return document.AddCreated(new View3D { TypeId = viewFamilyTypeId, ViewDirection = new XYZ(-1, 1, -1).Normalize() });
        }
    }

    public partial class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> parameters;
        internal ParameterSet(IEnumerable<Parameter> parameters) { this.parameters = parameters.ToList(); }
        public IEnumerator GetEnumerator() => parameters.GetEnumerator();
    }

    public partial class Element
    {
        /// <summary>The parameters the element carries: the built-in ones that hold a value, and the project and shared ones.</summary>
        public ParameterSet Parameters => new ParameterSet(builtInParameters.Values.Where(p => p.StorageType != StorageType.None).Concat(namedParameters));
    }

    public partial class Document
    {
        /// <summary>A 1×1 transparent PNG: the picture of every exported view.</summary>
        private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGBgAAAABQABpfZFQAAAAABJRU5ErkJggg==");

        /// <summary>Writes each chosen view as "&lt;file&gt; - &lt;view type&gt; - &lt;view name&gt;.png", as Revit names the pictures.</summary>
        public void ExportImage(ImageExportOptions options)
        {
            foreach (var view in options.Views.Select(GetElement).OfType<View>())
            {
                string kind = view is View3D ? "3D вид" : "Вид";
                string path = Path.Combine(Path.GetDirectoryName(options.FilePath) ?? "", $"{Path.GetFileNameWithoutExtension(options.FilePath)} - {kind} - {view.Name}.png");
                File.WriteAllBytes(path, BlankPng);
            }
        }

        /// <summary>Saves the document under the path: the host's files then hold it there.</summary>
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (Autodesk.Revit.ApplicationServices.Application.Files.ContainsKey(filepath) && !options.OverwriteExistingFile)
                throw new InvalidOperationException("The file exists already.");
            Autodesk.Revit.ApplicationServices.Application.Files[filepath] = this;
            PathName = filepath;
        }
    }
}
