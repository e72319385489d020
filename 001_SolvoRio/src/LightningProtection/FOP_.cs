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

        public static class Id_вида
        {
            public static Guid Guid { get; } = new Guid("0c2b2b4e-6a43-4f0e-9d55-3f0b1a7c1d21");
        }

        public static class PlaneFrame
        {
            public static Guid Guid { get; } = new Guid("8e1f5c7a-2b9d-4c63-a0f4-71d5e6b3c942");
        }
    }
}
