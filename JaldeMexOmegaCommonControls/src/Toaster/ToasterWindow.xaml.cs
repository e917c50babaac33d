using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace JaldeMex.Omega.Common.Controls.Toaster
{
    /// <summary>
    /// A borderless window in the bottom-right corner of the screen that stacks short
    /// notifications; each one goes away by itself after <see cref="ToastDuration"/>.
    /// </summary>
    public partial class ToasterWindow : Window
    {
        private static readonly TimeSpan ToastDuration = TimeSpan.FromSeconds(5);

        private readonly ObservableCollection<Toast> toasts = new ObservableCollection<Toast>();

        public ToasterWindow()
        {
            InitializeComponent();
            Toasts.ItemsSource = toasts;
            SizeChanged += (s, e) => PlaceInCorner();
        }

        /// <summary>
        /// Shows a toast; the task ends when it has been taken away again.
        /// </summary>
        public async Task NewToast(Criticity criticity, string message, string title)
        {
            var toast = new Toast(criticity, message, title);
            toasts.Add(toast);
            PlaceInCorner();
            await Task.Delay(ToastDuration);
            toasts.Remove(toast);
        }

        private void PlaceInCorner()
        {
            var area = SystemParameters.WorkArea;
            Left = area.Right - ActualWidth;
            Top = area.Bottom - ActualHeight;
        }

        /// <summary>
        /// One shown notification.
        /// </summary>
        public class Toast
        {
            public Toast(Criticity criticity, string message, string title)
            {
                Criticity = criticity;
                Message = message;
                Title = title;
            }

            public Criticity Criticity { get; }

            public string Message { get; }

            public string Title { get; }

            public Brush Background
            {
                get
                {
                    switch (Criticity)
                    {
                        case Criticity.Warning:
                            return Brushes.DarkOrange;
                        case Criticity.Error:
                        case Criticity.Critical:
                            return Brushes.Firebrick;
                        default:
                            return Brushes.SteelBlue;
                    }
                }
            }
        }
    }
}
