using System;
using System.Windows;
using NLog;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Where views and view models hand an exception they cannot deal with: it is logged and,
	/// while a WPF application runs, its message is shown to the user.
	/// </summary>
	public static class ExceptionHandler
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public static void HandleException(Exception exception)
		{
			logger.Error(exception, "Unhandled exception");

			if (Application.Current != null && exception != null)
			{
				Application.Current.Dispatcher.Invoke(() => MessageBox.Show(exception.Message));
			}
		}
	}
}
