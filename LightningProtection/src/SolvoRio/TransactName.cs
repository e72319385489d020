/*
 * Holds fixed display labels for operations as static read-only properties on one static class, so
 * callers read a label by property name instead of repeating the literal. Each getter builds
 * nothing and returns the same string on every call, and the class has no state, setter or
 * required order of use.
 */
namespace LightningProtection
{
    /// <summary>
    /// The class is static, so it is never instantiated. Renaming a property breaks every caller
    /// that reads it, while editing the text changes only the label.
    /// </summary>
    static public class TransactName
    {
        static public string DuctCreateNew { get { return "◌ create new duct"; } }
        
        static public string DuctsDelete { get { return "◌ delete ducts"; } }
        static public string FittingsDelete { get { return "◌ delete fittings"; } }
        static public string DuctsCreateNew { get { return "◌ create new ducts"; } }

        static public string RegionDelete { get { return "◌ region delete"; } }
        
        static public string RegionBoundaryCreate { get { return "◌ create boundary ducts"; } }
        static public string RegionNetCreate { get { return "◌ create net ducts"; } }

        static public string DuctTypeLoad { get { return "◌ load duct type"; } }
        static public string DuctTypeSetPreferences { get { return "◌ set preferences"; } }
        
        static public string CreateFittings { get { return "◌ create fittings"; } }
        static public string CreateElbowFittings { get { return "◌ create elbow fittings"; } }
        static public string JoinFittings { get { return "◌ join fittings"; } }
        static public string CreateCrossFittings { get { return "◌ create cross fittings"; } }

        static public string CreateTempDuct { get { return "◌ create temp duct"; } }
        static public string CreateNewFamilyInstances { get { return "◌ create new element"; } }
        
        /// <summary>
        /// From here on each label opens with its own symbol and uses Russian text, unlike the
        /// shared leading symbol and English wording of the labels above.
        /// </summary>
        static public string CreateNewEquipment { get { return "∆ новое оборудование"; } }
        static public string CreateZonaZaschiti { get { return "Ω новая зона защиты"; } }
        static public string DerzhateliCreate { get { return "ꞎꞎ новые держатели"; } }
        static public string ZazemliteliCreate { get { return "ꞎꞎ новые заземлители"; } }
        static public string DerzhateliPovorot { get { return "Ꜿ поворот держателей"; } }
        static public string KompensatoriPovorot { get { return "Ꜿ поворот компенсаторов"; } }
        static public string CompensatorsCreate { get { return "≈ новые компенсаторы"; } }
        static public string CreateDuctsFromArea { get { return "‡‡ новые проводники по площади"; } }
    }
}
