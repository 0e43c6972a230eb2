/*
 * Shows a label over an inner PasswordBox while it is empty and keeps the Password dependency
 * property in step with that box in both directions. The template must supply a TextBlock named
 * LabelElement and a PasswordBox named PasswordElement, which OnApplyTemplate looks up, fills with
 * the current Password and wires to handlers. Typing flows from PasswordChanged into the property,
 * while values set by code or bindings flow inward through OnPasswordChanged, with a flag stopping
 * the echo. A click on the control, or focus given to it, is passed to the inner box.
 */
using System.Windows.Controls;
using System.Windows;

namespace Obnoria.Controls.Toolbox
{
    public class LabelledPasswordBox : System.Windows.Controls.Control
    {
        /// <summary>
        /// Text shown over the box while the password is empty; defaults to an empty string.
        /// </summary>
        public static DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(LabelledPasswordBox),
            new PropertyMetadata(""));

        public static DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password",
            typeof(string),
            typeof(LabelledPasswordBox),
            new PropertyMetadata("", OnPasswordChanged));

        // a password set by code or through a binding reaches the inner box
        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (LabelledPasswordBox)d;
            // Before the template is applied the inner box is null, so the value stays in the
            // property until OnApplyTemplate copies it in; the flag skips changes that came from
            // the inner box itself.
            if (box.passwordBox != null && !box.isUpdatingPasswordProperty)
            {
                // A null value becomes an empty string in the inner box.
                box.passwordBox.Password = (string)e.NewValue ?? "";
            }
        }

        public LabelledPasswordBox()
        {
            this.DefaultStyleKey = typeof(LabelledPasswordBox);
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Set only by the inner box's focus handlers, so clicks and OnGotFocus do not refocus a
        /// box that already has focus.
        /// </summary>
        private bool hasFocus = false;
        private bool isUpdatingPasswordProperty = false;
        private PasswordBox passwordBox;
        private TextBlock labelElement;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing or differently typed part leaves a null field, and the next line then
            // throws.
            this.labelElement = (TextBlock)GetTemplateChild("LabelElement");
            this.passwordBox = (PasswordBox)GetTemplateChild("PasswordElement");
            this.passwordBox.Password = this.Password == null ? "" : this.Password;
            this.passwordBox.PasswordChanged += new RoutedEventHandler(passwordBox_PasswordChanged);
            this.passwordBox.GotFocus += new RoutedEventHandler(passwordBox_GotFocus);
            this.passwordBox.LostFocus += new RoutedEventHandler(passwordBox_LostFocus);
            
            // Sets the initial label state to match the password copied in above.
            if (this.passwordBox.Password.Length == 0)
            {
                this.labelElement.Visibility = Visibility.Visible;
            }
            else
            {
                this.labelElement.Visibility = Visibility.Collapsed;
            }

            this.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(LabelledPasswordBox_MouseLeftButtonUp);
        }

        void LabelledPasswordBox_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.hasFocus)
            {
                this.passwordBox.Focus();
            }
        }

        /// <summary>
        /// Only reveals the label; hiding it is left to PasswordChanged and GotFocus.
        /// </summary>
        void passwordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.hasFocus = false;

            if (this.passwordBox.Password.Length == 0)
            {
                this.labelElement.Visibility = Visibility.Visible;
            }
        }

        void passwordBox_GotFocus(object sender, RoutedEventArgs e)
        {

            this.hasFocus = true;
            this.labelElement.Visibility = string.IsNullOrEmpty(this.Password) ? Visibility.Visible : Visibility.Collapsed;
        }


        void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.passwordBox.Password.Length == 0)
            {
                this.labelElement.Visibility = Visibility.Visible;
            }
            else
            {
                this.labelElement.Visibility = Visibility.Collapsed;
            }

            // Without the flag, setting Password would make OnPasswordChanged write the value back
            // into the box it just came from.
            this.isUpdatingPasswordProperty = true;
            Password = this.passwordBox.Password;
            this.isUpdatingPasswordProperty = false;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (!this.hasFocus)
            {
                this.passwordBox.Focus();
            }

            // Inside the browser, focusing this control leaves full-screen mode; out-of-browser
            // apps are unaffected.
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.Host.Content.IsFullScreen = false;
            }
        }
    }
}
