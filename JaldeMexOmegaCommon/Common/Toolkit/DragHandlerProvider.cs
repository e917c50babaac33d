using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Gives, for each <see cref="IDragDropAdornerSupport"/>, one QueryContinueDrag handler that
	/// takes the ghost image away once the drag ends (dropped or cancelled). The same object
	/// always gets the same handler, so RemoveHandler with a second call's result removes what
	/// AddHandler added.
	/// </summary>
	public static class DragHandlerProvider
	{
		private static readonly object sync = new object();
		private static ConditionalWeakTable<IDragDropAdornerSupport, QueryContinueDragEventHandler> handlers =
			new ConditionalWeakTable<IDragDropAdornerSupport, QueryContinueDragEventHandler>();

		public static QueryContinueDragEventHandler GetHandlerForSupport(IDragDropAdornerSupport support)
		{
			lock (sync)
			{
				return handlers.GetValue(support, CreateHandler);
			}
		}

		/// <summary>
		/// Forgets every handler given so far; later calls make new ones.
		/// </summary>
		public static void ClearHandlers()
		{
			lock (sync)
			{
				handlers = new ConditionalWeakTable<IDragDropAdornerSupport, QueryContinueDragEventHandler>();
			}
		}

		private static QueryContinueDragEventHandler CreateHandler(IDragDropAdornerSupport support)
		{
			return (sender, e) =>
			{
				if (e.Action != DragAction.Continue)
				{
					support.RemoveAdorner();
				}
			};
		}
	}
}
