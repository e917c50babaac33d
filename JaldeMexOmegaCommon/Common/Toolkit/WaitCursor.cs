using System;
using System.Windows.Input;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Shows the wait cursor until disposed, then the cursor there was before.
	/// </summary>
	public sealed class WaitCursor : IDisposable
	{
		private readonly Cursor previous;

		public WaitCursor()
		{
			previous = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;
		}

		public void Dispose()
		{
			Mouse.OverrideCursor = previous;
		}
	}
}
