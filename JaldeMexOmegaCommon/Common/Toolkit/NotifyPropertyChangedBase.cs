using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// PropertyChanged arguments that also carry the type of the object whose property changed.
	/// </summary>
	public class PropertyChangedExEventArgs : PropertyChangedEventArgs
	{
		public Type PropertyType { get; }

		public PropertyChangedExEventArgs(string propertyName, Type propertyType) : base(propertyName)
		{
			PropertyType = propertyType;
		}
	}

	/// <summary>
	/// Base of the view models: raises PropertyChanged with the changed property's name.
	/// </summary>
	public class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedExEventArgs(propertyName, GetType()));
		}
	}
}
