using System;
using System.Windows;
using NLog;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Where views and view models hand an exception they cannot deal with: it is logged, then
	/// given to <see cref="Handler"/>, the application's crash handler set at start-up; without
	/// one, and while a WPF application runs, the user is shown its message.
	/// </summary>
	public static class ExceptionHandler
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The application's crash handler, set by the program's start.
		/// </summary>
		public static Action<Exception> Handler { get; set; }

		public static void HandleException(Exception exception)
		{
			logger.Error(exception, "Unhandled exception");

			if (Handler != null)
			{
				Handler(exception);
			}
			else if (Application.Current != null && exception != null)
			{
				Application.Current.Dispatcher.Invoke(() => MessageBox.Show(exception.Message));
			}
		}
	}
}
