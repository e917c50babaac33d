/*
 * Hosts an inner PasswordBox as its content and copies the text both ways between it and the
 * bindable Password property. The shared updating flag stops each copy from echoing back: typing
 * sets Password, whose callback then returns early, and a bound value written into the box makes
 * its PasswordChanged handler return early.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.Common.Controls.Controls
{
    /// <summary>
    /// A password box whose <see cref="Password"/> can be bound (two-way by default), which the
    /// plain PasswordBox does not allow.
    /// </summary>
    public class PasswordBoxEx : ContentControl
    {
        /// <summary>
        /// Two-way by default, so a binding without a Mode still receives the typed text.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof(string), typeof(PasswordBoxEx),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();
        private bool updating;

        public PasswordBoxEx()
        {
            Content = passwordBox;
            passwordBox.PasswordChanged += (s, e) =>
            {
                if (updating)
                {
                    return;
                }
                updating = true;
                Password = passwordBox.Password;
                updating = false;
            };
        }

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PasswordBoxEx)d;
            if (control.updating)
            {
                return;
            }
            control.updating = true;
            // A null bound value is shown as an empty box.
            control.passwordBox.Password = (string)e.NewValue ?? string.Empty;
            control.updating = false;
        }
    }
}
