using System;
using System.Windows;
using NLog;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Last stop of an exception a command caught: logged and shown to the user.
	/// </summary>
	public static class ExceptionHandler
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public static void HandleException(Exception exception)
		{
			logger.Error(exception, "Unhandled error: {0}", exception);
			MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}
