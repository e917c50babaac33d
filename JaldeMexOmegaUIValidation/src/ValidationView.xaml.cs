/*
 * Hosts the validation screen: it creates the view model, makes it the DataContext, and disposes
 * it on Unloaded, which saves the tool state and ends the event subscription.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Validation;

/// <summary>
/// Interaction logic for ValidationView.xaml.
/// </summary>
public partial class ValidationView : UserControl
{
    private readonly ValidationViewModel viewModel;

    public ValidationView()
    {
        InitializeComponent();
        viewModel = new ValidationViewModel();
        DataContext = viewModel;
        Unloaded += ValidationView_Unloaded;
    }

    private void ValidationView_Unloaded(object sender, RoutedEventArgs e)
    {
        viewModel.Dispose();
    }
}
