using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeMex.Omega.Common.Controls
{
    /// <summary>
    /// Interaction logic for ZallanexWebsiteButton.xaml
    /// </summary>
    public partial class ZallanexWebsiteButton : UserControl
    {
        public ZallanexWebsiteButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Process.Start with a URL and UseShellExecute opens it in the default browser.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.vendor-site.example") { UseShellExecute = true });
        }

        /// <summary>
        /// Underlines the text on hover as a link cue, and OnMouseLeave removes it.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            LinkText.TextDecorations = TextDecorations.Underline;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            LinkText.TextDecorations = null;
        }

    }
}
