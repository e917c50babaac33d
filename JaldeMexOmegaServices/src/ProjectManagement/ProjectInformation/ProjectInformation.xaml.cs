/*
 * Code-behind for a project information view: it builds a view model from the given project, binds
 * it as the data context, and then gives the name box keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace JaldeMex.Omega.Services.ProjectManagement.ProjectInformation
{
    /// <summary>
    /// View of project information
    /// </summary>
    public partial class ProjectInformation : UserControl
    {
        private ProjectInformationViewModel viewModel;

        public ProjectInformationViewModel ViewModel
        {
            get => viewModel;
            set => viewModel = value;
        }

        public ProjectInformation(OmegaProject omegaProject)
        {
            InitializeComponent();
            ViewModel = new ProjectInformationViewModel(omegaProject);
            DataContext = viewModel;
            // The focus is queued at Input priority because, during the constructor, the control
            // is not yet shown and cannot take focus.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (System.Action)delegate ()
            {
                NameBox.Focus();
                Keyboard.Focus(NameBox);
            });
        }
    }
}
