/*
 * Hosts the interface list view, gives it a new InterfaceModalViewModel and runs its interface
 * discovery again every 15 seconds while shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JaldeMex.Omega.Services.Standalone.NetworkInterfaces
{
    /// <summary>
    /// Interaction logic for InterfaceModal.xaml
    /// </summary>
    public partial class InterfaceModal : UserControl
    {
        public readonly InterfaceModalViewModel interfaceModalViewModel;
        private readonly DispatcherTimer dispatcherTimer;

        public InterfaceModal()
        {
            InitializeComponent();
            this.interfaceModalViewModel = new InterfaceModalViewModel();
            this.DataContext = this.interfaceModalViewModel;
            this.dispatcherTimer = new DispatcherTimer();
            this.dispatcherTimer.Tick += this.Timer_Elapsed;
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 15);
            this.dispatcherTimer.Start();
            // Stopping the timer on Unloaded ends the periodic discovery once the control leaves
            // the view.
            this.Unloaded += this.ControlClosed;
        }

        private void ControlClosed(object sender, RoutedEventArgs e)
        {
            this.dispatcherTimer.Stop();
        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            // A tick that arrives during a refresh is skipped rather than queued behind it.
            if (interfaceModalViewModel.IsBusy)
            {
                return;
            }

            interfaceModalViewModel.RefreshInterfaces();
        }
    }
}
