using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Validation.Wizard;

/// <summary>
/// Interaction logic for WizardControl.xaml.
/// </summary>
public partial class WizardControl : UserControl
{
    /// <summary>
    /// Its DataContext is the WizardControlViewModel bound from ValidationView.
    /// </summary>
    public WizardControl()
    {
        InitializeComponent();
    }

}
