using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design
{
	/// <summary>
	/// Base of everything placed on a floor plan (zones, products, link nodes): a position in plan
	/// units, the selection state and the size the control displays it at.
	/// </summary>
	public abstract class SelectableItem : NotifyPropertyChangedBase
	{
		private double x;
		private double y;
		private bool isSelected;
		private bool canEdit;

		public double X
		{
			get { return x; }
			set
			{
				if (x != value)
				{
					x = value;
					OnPropertyChanged("X");
				}
			}
		}

		public double Y
		{
			get { return y; }
			set
			{
				if (y != value)
				{
					y = value;
					OnPropertyChanged("Y");
				}
			}
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if (isSelected != value)
				{
					isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public bool CanEdit
		{
			get { return canEdit; }
			set
			{
				if (canEdit != value)
				{
					canEdit = value;
					OnPropertyChanged("CanEdit");
				}
			}
		}

		/// <summary>
		/// Rendered size in canvas pixels (zoom included), written by the item's control.
		/// </summary>
		public double DisplayWidth { get; set; }

		public double DisplayHeight { get; set; }

		/// <summary>
		/// Writes X and Y back to the core model; with a domain, the position is stored for that
		/// domain (floor).
		/// </summary>
		public virtual void SaveCoordinates(Domain domain = null)
		{
		}
	}
}
