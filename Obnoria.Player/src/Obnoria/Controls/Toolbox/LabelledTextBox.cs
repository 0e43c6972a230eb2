/*
 * Text box that shows a placeholder label from its template whenever its text is empty and hides
 * the label once text is present. The label element is found in OnApplyTemplate and then kept in
 * step by the text-changed handler and the focus overrides. Taking focus also leaves full-screen
 * mode when the application runs inside the browser.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obnoria.Controls.Toolbox
{
    public class LabelledTextBox : TextBox
    {
        public static DependencyProperty LabelProperty
            = DependencyProperty.Register("Label", typeof(string), typeof(LabelledTextBox), new PropertyMetadata(""));
        TextBlock labelElement;

        public LabelledTextBox()
        {
            this.DefaultStyleKey = typeof(LabelledTextBox);    //give the control its style
            this.TextChanged += new TextChangedEventHandler(LabelledTextBox_TextChanged);
        }        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must provide a TextBlock named LabelElement; a part of any other type
            // makes this cast throw.
            this.labelElement = (TextBlock)this.GetTemplateChild("LabelElement");


            if (Text.Length == 0)
            {
                this.labelElement.Visibility = Visibility.Visible;
            }
            else
            {
                this.labelElement.Visibility = Visibility.Collapsed;
            }
        }

        private void LabelledTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler can run before the template is applied, when no label element has been
            // found yet.
            if (this.labelElement != null)
            {
                this.labelElement.Visibility = string.IsNullOrEmpty(this.Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (Text.Length == 0)
            {
                this.labelElement.Visibility = Visibility.Visible;
            }
            else
            {
                this.labelElement.Visibility = Visibility.Collapsed;
            }


            // This applies only inside the browser; out of browser the full-screen state is left
            // as it is.
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.Host.Content.IsFullScreen = false;
            }
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (this.Text.Length == 0)
            {
                this.labelElement.Visibility = Visibility.Visible;
            }
        }
    }
}
