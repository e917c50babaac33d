/*
 * Search box that swaps a placeholder and magnifier for an erase button while in use, and reports
 * the search term on each key release through a bubbling Search routed event carrying
 * SearchEventArgs.Keyword. Keyboard focus starts searching. Escape, the erase button, or losing
 * focus with empty text stop it, which clears the text and raises one more event with an empty
 * keyword. FocusOnVisible makes the text box take focus when it becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeMex.Omega.Common.Controls
{
    /// <summary>
    /// Interaction logic for SearchTextBox.xaml
    /// </summary>
    public partial class SearchTextBox : UserControl
    {
        /// <summary>
        /// Bubble routing lets an ancestor handle Search without a reference to this control;
        /// OnSearch wraps the same event for direct subscribers.
        /// </summary>
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        /// <summary>
        /// Registered without metadata, so it defaults to false and automatic focusing is off
        /// unless set.
        /// </summary>
        public static readonly DependencyProperty FocusOnVisibleProperty = DependencyProperty.Register(nameof(FocusOnVisible), typeof(bool), typeof(SearchTextBox));
        public bool FocusOnVisible
        {
            get { return (bool)GetValue(FocusOnVisibleProperty); }
            set { SetValue(FocusOnVisibleProperty, value); }
        }

        public SearchTextBox()
        {
            InitializeComponent();
        }

        private void StartSearching()
        {
            SearchTextBlock.Visibility = Visibility.Hidden;
            MagnifyingGlassButton.Visibility = Visibility.Hidden;
            EraseButton.Visibility = Visibility.Visible;
        }

        private void StopSearching()
        {
            SearchTermTextBox.Text = "";
            SearchTextBlock.Visibility = Visibility.Visible;
            MagnifyingGlassButton.Visibility = Visibility.Visible;
            EraseButton.Visibility = Visibility.Hidden;
            // Focus is only dropped while it is still inside this control.
            if (Keyboard.FocusedElement is DependencyObject focused && IsAncestorOf(focused))
            {
                Keyboard.ClearFocus();
            }
            RaiseSearchEvent();
        }

        private void SearchTermTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                StopSearching();
                return;
            }
            // Every other key release raises the event, including keys that leave the text
            // unchanged, such as arrows.
            RaiseSearchEvent();
        }

        private void SearchTermTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            StartSearching();
        }

        private void SearchTermTextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A non-empty term survives losing focus, keeping the text and the erase button
            // visible.
            if (SearchTermTextBox.Text == "")
            {
                StopSearching();
            }
        }

        private void EraseButton_Click(object sender, RoutedEventArgs e)
        {
            StopSearching();
        }

        public void RaiseSearchEvent()
        {
            SearchEventArgs args = new SearchEventArgs(SearchEvent);
            args.Keyword = SearchTermTextBox.Text;
            RaiseEvent(args);
        }

        public event RoutedEventHandler OnSearch
        {
            add => AddHandler(SearchEvent, value);
            remove => RemoveHandler(SearchEvent, value);
        }

        private void SearchTermTextBox_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!FocusOnVisible) return;
            if (e.NewValue == e.OldValue) return;
            var visible = (bool)e.NewValue;
            var textBox = sender as TextBox;
            if (textBox == null) return;
            // Focusing fires GotKeyboardFocus, so becoming visible also switches the box into its
            // searching look.
            if (visible && !textBox.IsFocused)
            {
                textBox.Focus();
            }
        }
    }

    /// <summary>
    /// Keyword starts as an empty string, so either constructor yields an empty term rather than
    /// null.
    /// </summary>
    public class SearchEventArgs : RoutedEventArgs
    {
        public string Keyword
        {
            get { return keyword; }
            set { keyword = value; }
        }

        string keyword = "";
        public SearchEventArgs()
            : base()
        {

        }

        public SearchEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {

        }
    }
}
