/*
 * Input to handler_03_load_duct_type: ConductorType supplies the wanted name, SourceDoc the
 * source.
 */
using Autodesk.Revit.DB;



namespace LightningProtection.Handlers

{

    public class handler_03_parameter

    {

        public ConductorType ConductorType { get; set; }



        public Document? SourceDoc { get; set; }

    }

}
