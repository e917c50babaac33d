using System.Windows;

namespace JaldeMex.Omega.UI.Design
{
	/// <summary>
	/// Display and mode options of the design view, inherited down its visual tree through
	/// DesignView.DesignOptionsProperty.
	/// </summary>
	public class DesignOptions : DependencyObject
	{
		public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(nameof(Zoom), typeof(double), typeof(DesignOptions),
			new PropertyMetadata(1.0, (d, e) => ((DesignOptions)d).ZoomChanged?.Invoke(d, e)));

		public static readonly DependencyProperty ShowNamesProperty = DependencyProperty.Register(nameof(ShowNames), typeof(bool), typeof(DesignOptions),
			new PropertyMetadata(true, (d, e) => ((DesignOptions)d).ShowNamesChanged?.Invoke(d, e)));

		public static readonly DependencyProperty CanDrawProperty = DependencyProperty.Register(nameof(CanDraw), typeof(bool), typeof(DesignOptions));

		public static readonly DependencyProperty SceneModeProperty = DependencyProperty.Register(nameof(SceneMode), typeof(bool), typeof(DesignOptions));

		public static readonly DependencyProperty SolutionModeProperty = DependencyProperty.Register(nameof(SolutionMode), typeof(bool), typeof(DesignOptions));

		public static readonly DependencyProperty ShowCompatibilityProperty = DependencyProperty.Register(nameof(ShowCompatibility), typeof(bool), typeof(DesignOptions));

		public event DependencyPropertyChangedEventHandler ZoomChanged;

		public event DependencyPropertyChangedEventHandler ShowNamesChanged;

		/// <summary>
		/// Canvas pixels per plan unit.
		/// </summary>
		public double Zoom
		{
			get { return (double)GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}

		public bool ShowNames
		{
			get { return (bool)GetValue(ShowNamesProperty); }
			set { SetValue(ShowNamesProperty, value); }
		}

		/// <summary>
		/// A zone (rectangle or polygon) is being drawn.
		/// </summary>
		public bool CanDraw
		{
			get { return (bool)GetValue(CanDrawProperty); }
			set { SetValue(CanDrawProperty, value); }
		}

		public bool SceneMode
		{
			get { return (bool)GetValue(SceneModeProperty); }
			set { SetValue(SceneModeProperty, value); }
		}

		/// <summary>
		/// An inserted solution waits in its resize preview.
		/// </summary>
		public bool SolutionMode
		{
			get { return (bool)GetValue(SolutionModeProperty); }
			set { SetValue(SolutionModeProperty, value); }
		}

		/// <summary>
		/// Channels show whether they can be linked to the channel being dragged.
		/// </summary>
		public bool ShowCompatibility
		{
			get { return (bool)GetValue(ShowCompatibilityProperty); }
			set { SetValue(ShowCompatibilityProperty, value); }
		}
	}
}
