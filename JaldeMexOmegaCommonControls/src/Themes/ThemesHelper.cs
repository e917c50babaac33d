using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace JaldeMex.Omega.Common.Controls.Themes
{
    public static class ThemesHelper
    {
        /// <summary>
        /// In the designer, where the application's resources are not loaded, puts the theme
        /// brushes the views look up into the element's own resources. At run time the
        /// application supplies them, so nothing is done.
        /// </summary>
        public static void InitializeDesignTimeResources(FrameworkElement element)
        {
            if (element == null || !DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }
            element.Resources["SEColor_DarkGrey"] = new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
            element.Resources["SEColor_SkyBlue"] = new SolidColorBrush(Color.FromRgb(0x42, 0xB4, 0xE6));
        }
    }
}
