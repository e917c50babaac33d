using System;
using System.Collections.Generic;
using System.Windows;

namespace JaldeMex.Omega.Common.Toolkit.Extension
{
	/// <summary>
	/// Changes to collections that a view shows, made from any thread: they run on the WPF
	/// dispatcher when there is an application, else directly.
	/// </summary>
	public static class CollectionExtension
	{
		public static void AddOnUi<T>(this ICollection<T> collection, T item)
		{
			RunOnUi(() => collection.Add(item));
		}

		/// <summary>
		/// Same as <c>collection.AddOnUi(item)</c>, written from the item's side.
		/// </summary>
		public static void AddOnUi<T>(this T item, ICollection<T> collection)
		{
			RunOnUi(() => collection.Add(item));
		}

		public static void RemoveOnUi<T>(this ICollection<T> collection, T item)
		{
			RunOnUi(() => collection.Remove(item));
		}

		public static void ClearOnUi<T>(this ICollection<T> collection)
		{
			RunOnUi(collection.Clear);
		}

		private static void RunOnUi(Action action)
		{
			var dispatcher = Application.Current?.Dispatcher;
			if (dispatcher == null || dispatcher.CheckAccess())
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
