/*
 * Supplies the ribbon's images as static properties. Each one is built once, when the class is
 * first used, and the same frozen instance is returned to every caller.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LightningProtection
{
    /// <summary>
    /// Images of the ribbon: the logos and the 32-pixel button icons. The art is not in the tree, so each one
    /// is a blank (transparent) placeholder of its size.
    /// </summary>
    public static class IconFactory
    {
        private static ImageSource Blank(int size)
        {
            // Bgra32 takes 4 bytes per pixel, so the stride is size * 4 and the buffer holds size
            // * size * 4 bytes. For 32 pixels that is 128-byte rows and 4096 bytes in all.
            var image = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
            // Freezing makes the bitmap read-only, which lets WPF share it across threads and
            // across every button that shows it.
            image.Freeze();
            return image;
        }

        public static ImageSource logo72 { get; } = Blank(72);
        public static ImageSource big_logo { get; } = Blank(64);
        public static ImageSource icon16_logo { get; } = Blank(16);
        public static ImageSource icon32_load_fams { get; } = Blank(32);
        public static ImageSource icon32_choose_initial { get; } = Blank(32);
        public static ImageSource icon32_lone_conductor { get; } = Blank(32);
        public static ImageSource icon32_area_conductors { get; } = Blank(32);
        public static ImageSource icon32_lp_machta_molpriem { get; } = Blank(32);
        public static ImageSource icon32_lp_derzhatel { get; } = Blank(32);
        public static ImageSource icon32_lp_compensator { get; } = Blank(32);
        public static ImageSource icon32_lp_derzhatel_povorot { get; } = Blank(32);
        public static ImageSource icon32_lone_conductor_z { get; } = Blank(32);
        public static ImageSource icon32_area_conductors_z { get; } = Blank(32);
        public static ImageSource icon32_zz_zazemlitel { get; } = Blank(32);
        public static ImageSource icon32_zz_schina { get; } = Blank(32);
        public static ImageSource icon32_raschet_zon_zaschiti { get; } = Blank(32);
        public static ImageSource icon32_raschet_zazemlenia { get; } = Blank(32);
        public static ImageSource icon32_spec { get; } = Blank(32);
        public static ImageSource icon32_spec_refresh { get; } = Blank(32);
        public static ImageSource icon32_excel { get; } = Blank(32);
        public static ImageSource icon32_update { get; } = Blank(32);
    }
}
