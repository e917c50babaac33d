using System.Windows;
using System.Windows.Documents;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// A view that shows the ghost image of what is being dragged in its own adorner layer.
	/// </summary>
	public interface IDragDropAdornerSupport
	{
		void AddAdorner(Adorner adorner);

		void RemoveAdorner();

		/// <summary>
		/// The element the ghost image is drawn over.
		/// </summary>
		UIElement GetUIElement();
	}
}
