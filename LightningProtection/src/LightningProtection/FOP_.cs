using System;

namespace LightningProtection
{
    /// <summary>
    /// The shared parameters of the add-in's parameter file (LanraLix/FOP/ФОП.txt) that the code reads
    /// and writes by Guid; each is named as in that file.
    /// </summary>
    public static class FOP_
    {
        /// <summary>"Id проводника": the id of the conductor a holder or compensator stands on.</summary>
        public static Descriptor Id_проводника { get; } = new Descriptor(new Guid("6fe58d68-4afc-4e3d-866e-6a69aaaa13cc"));

        /// <summary>"Id вида": the id of the view a conductor was drawn in.</summary>
        public static Descriptor Id_вида { get; } = new Descriptor(new Guid("0c2b2b4e-6a43-4f0e-9d55-3f0b1a7c1d21"));

        /// <summary>"PlaneFrame": the conductor's drawing plane as JSON (Models.PlaneFrame).</summary>
        public static Descriptor PlaneFrame { get; } = new Descriptor(new Guid("8e1f5c7a-2b9d-4c63-a0f4-71d5e6b3c942"));

        /// <summary>"Расчет заземления": 1 on a conductor counts it in the grounding calculation.</summary>
        public static Descriptor Расчет_заземления { get; } = new Descriptor(new Guid("559c2898-eb6a-4279-ae24-355e8f12f5f1"));

        /// <summary>A shared parameter of the file, known by its Guid.</summary>
        public record Descriptor(Guid Guid);
    }
}
