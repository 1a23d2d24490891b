/*
 * Exposes the logo's resource key, a ComponentResourceKey tied to this class and a string id.
 */
namespace EvsaRio.WPF.Svg
{
    using System.Windows;

    public static class Images
    {
        static ComponentResourceKey MakeKey(object id) => new ComponentResourceKey(typeof(Images), id);

        static readonly ComponentResourceKey WeldavioLogoCompResKey = MakeKey("Images.WeldavioLogo");
        public static ResourceKey WeldavioLogo => WeldavioLogoCompResKey;
    }
}
