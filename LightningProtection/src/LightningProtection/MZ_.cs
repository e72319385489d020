using System;

namespace LightningProtection
{
    /// <summary>The shared parameters of the marking that the code writes by Guid.</summary>
    public static class MZ_
    {
        /// <summary>"Марка".</summary>
        public static FOP_.Descriptor Марка { get; } = new FOP_.Descriptor(new Guid("56495fa4-6605-422a-87b5-a1c4f195bd90"));

        /// <summary>"Масса_Текст".</summary>
        public static FOP_.Descriptor Масса_Текст { get; } = new FOP_.Descriptor(new Guid("5c6b1747-7256-442d-be4e-7247aaa6db66"));
    }
}
