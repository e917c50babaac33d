using System.Windows.Media;
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.UI.Design.Controls.ProductParameter.MultitouchPreview
{
	/// <summary>
	/// Kinds of the multitouch panel's screens and places of their buttons.
	/// </summary>
	public static class Multitouch
	{
		/// <summary>
		/// A screen of three vertical panels, or of one round central panel.
		/// </summary>
		public enum ScreenType
		{
			Vertical,
			Circle
		}

		/// <summary>
		/// The nine places of a screen where a channel's button shows (MultitouchScreen's icons).
		/// </summary>
		public enum ScreenButtonPositionExt
		{
			TopLeft,
			TopMiddle,
			TopRight,
			MiddleLeft,
			Center,
			MiddleRight,
			BottomLeft,
			BottomMiddle,
			BottomRight
		}
	}

	/// <summary>
	/// A channel of the panel shown on a screen, at a button place.
	/// </summary>
	public class MultitouchChannel : NotifyPropertyChangedBase
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public Multitouch.ScreenButtonPositionExt Position { get; set; }
	}

	/// <summary>
	/// What a screen shows at one button place: the channel's icon and label.
	/// </summary>
	public class MultitouchChannelRender : NotifyPropertyChangedBase
	{
		public MultitouchChannel Channel { get; set; }

		public ImageSource Icon { get; set; }

		public string Label { get; set; }
	}
}
