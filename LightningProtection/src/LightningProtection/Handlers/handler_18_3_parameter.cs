/*
 * Holds the settings for one run: a category, vertex and line family names and symbols, an
 * RMethod, three flags and five distances. Each distance arrives as text through a set-only
 * property, which parses it, converts it with MMIntoFeet into a private field and exposes it
 * through a matching get-only Feet property. Until a text setter runs, its Feet getter returns
 * zero rather than the setter's fallback, so every text property must be assigned before the Feet
 * values are read.
 */
using Autodesk.Revit.DB;

namespace LightningProtection.Handlers
{
    public class handler_18_3_parameter
    {

        private double sferaRadiusFeet;
        private double sferaVisotaFeet;
        private double tochnostFeet;
        private double borderOffsetFeet;
        private double levelOffsetFeet;

        public BuiltInCategory BuiltInCategory { get; set; } = BuiltInCategory.OST_GenericModel;
        public string FamilyNameVertex { get; set; } = "";
        public string FamilyNameLine { get; set; } = "";
        public FamilySymbol FamilySymbolVertex { get; set; }
        public FamilySymbol FamilySymbolLine { get; set; }


        public string SferaRadiusText
        {
            set
            {
                double outMetrStandartRadius;
                // The input is read as metres and multiplied by 1000 to get millimetres before
                // conversion, so "8" becomes 8000 mm; text that doesn't parse falls back to the
                // same 8000 mm.
                if (double.TryParse(value, out outMetrStandartRadius)) sferaRadiusFeet = (outMetrStandartRadius * 1000.0).MMIntoFeet();
                else sferaRadiusFeet = (8000).MMIntoFeet();
            }
        }

        public string SferaVisotaText
        {
            set
            {
                double outMetrStandartVisota;
                if (double.TryParse(value, out outMetrStandartVisota)) sferaVisotaFeet = (outMetrStandartVisota * 1000.0).MMIntoFeet();
                else sferaVisotaFeet = (8000).MMIntoFeet();
            }
        }

        public string TochnostText
        {
            set
            {
                double outMetrStandartTochnost;
                // Unlike the radius, height and border offset, this value is read as millimetres
                // (the factor is 1.0); text that doesn't parse falls back to 500 mm.
                if (double.TryParse(value, out outMetrStandartTochnost)) tochnostFeet = (outMetrStandartTochnost * 1.0).MMIntoFeet();
                else tochnostFeet = (500).MMIntoFeet();
            }
        }

        public string BorderOffsetText
        {
            set
            {
                double outMetrStandartBorderOffset;
                // Read as metres like the radius, so "0.5" gives 500 mm, which is also the
                // fallback.
                if (double.TryParse(value, out outMetrStandartBorderOffset)) borderOffsetFeet = (outMetrStandartBorderOffset * 1000.0).MMIntoFeet();
                else borderOffsetFeet = (500).MMIntoFeet();
            }
        }
        
        public string LevelOffsetText
        {
            set
            {
                double outMetrStandartLevelOffset;
                // Taken directly as millimetres with no scaling, and the fallback is zero.
                if (double.TryParse(value, out outMetrStandartLevelOffset)) levelOffsetFeet = outMetrStandartLevelOffset.MMIntoFeet();
                else levelOffsetFeet = (0).MMIntoFeet();
            }
        }
        public RMethod Method { get; set; }

        public double SferaRadiusFeet
        {
            get => sferaRadiusFeet;
        }
        public double SferaVisotaFeet
        {
            get => sferaVisotaFeet;
        }
        public double TochnostFeet
        {
            get => tochnostFeet;
        }
        public double BorderOffsetFeet
        {
            get => borderOffsetFeet;
        }
        public double LevelOffsetFeet
        {
            get => levelOffsetFeet;
        }

        public bool Vzaimovliyanie { get; set; }
        public bool CheckOnlyRoof { get; set; }
        public bool CheckOnlyOutside { get; set; }

    }
}
