namespace LightningProtection
{
    /// <summary>
    /// The shared parameters of the add-in's parameter file (FOP/ФОП.txt) that the code reads by GUID,
    /// each named as in the file with '_' for the space.
    /// </summary>
    public static class FOP_
    {
        public static class Id_проводника
        {
            public static Guid Guid { get; } = new Guid("6fe58d68-4afc-4e3d-866e-6a69aaaa13cc");
        }

        public static class Расчет_заземления
        {
            public static Guid Guid { get; } = new Guid("559c2898-eb6a-4279-ae24-355e8f12f5f1");
        }
    }
}
