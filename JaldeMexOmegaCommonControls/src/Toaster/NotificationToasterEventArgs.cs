/*
 * Holds a toast request's criticity, message and title as settable properties, filled one by one
 * after the parameterless constructor or all at once.
 */
using System;

namespace JaldeMex.Omega.Common.Controls.Toaster
{
    /// <summary>
    /// A view model's request to show a toast.
    /// </summary>
    public class NotificationToasterEventArgs : EventArgs
    {
        public NotificationToasterEventArgs()
        {
        }

        /// <summary>
        /// Arguments come as criticity, message, title.
        /// </summary>
        public NotificationToasterEventArgs(Criticity criticity, string message, string title)
        {
            Criticity = criticity;
            Message = message;
            Title = title;
        }

        public Criticity Criticity { get; set; }

        public string Message { get; set; }

        public string Title { get; set; }
    }
}
