// Stand-in for the files the host opens and loads (Autodesk.Revit.DB): the project (.rvt) and family (.rfa) documents the caller has set up for their paths, and copying elements between documents.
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
            return copy;
        }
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
            family = null;
            if (Elements.OfType<Family>().Any(f => f.Name == source.Name)) return false;
            family = Add(source.CopyParametersTo(new Family { Name = source.Name, FamilyCategory = source.FamilyCategory == null ? null : Category.GetCategory(this, (BuiltInCategory)source.FamilyCategoryId.Value) }));
            foreach (var parameter in source.NamedParameters) family.AddParameter(parameter.Definition.Name, parameter.GUID);
            foreach (FamilySymbol symbol in file.Elements.OfType<FamilySymbol>().Where(s => s.Family == source))
                Add(symbol.CopyParametersTo(symbol is AnnotationSymbolType ? new AnnotationSymbolType(family) { Name = symbol.Name } : new FamilySymbol(family) { Name = symbol.Name }));
            return true;
        }
    }
}
