using System;
using System.Windows;
using System.Windows.Input;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Shows the wait cursor over the whole application from its creation until it is disposed,
	/// then puts back the cursor that was there before (blocks of `using (new WaitCursor())`).
	/// Without a WPF application it does nothing.
	/// </summary>
	public class WaitCursor : IDisposable
	{
		private Cursor previousCursor;
		private bool disposed;

		public WaitCursor()
		{
			RunOnUi(() =>
			{
				previousCursor = Mouse.OverrideCursor;
				Mouse.OverrideCursor = Cursors.Wait;
			});
		}

		public void Dispose()
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			RunOnUi(() => Mouse.OverrideCursor = previousCursor);
		}

		private static void RunOnUi(Action action)
		{
			var dispatcher = Application.Current?.Dispatcher;
			if (dispatcher == null)
			{
				return;
			}
			if (dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				dispatcher.Invoke(action);
			}
		}
	}
}
