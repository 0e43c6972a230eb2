/*
 * Template-based content control for dialogs. OnApplyTemplate finds the template part named
 * CloseDialogButton, hooks its click and applies BackButtonAlignment to it. A click collapses the
 * dialog and raises DialogClosed. A template without that part still renders but offers no close
 * button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Obnoria.Controls.Toolbox
{
    public class ModalDialog : ContentControl
    {
        public event EventHandler<EventArgs> DialogClosed;

        private Button backButton;

        public ModalDialog()
            : base()
        {
            // Makes the control look up its default template by the ModalDialog type.
            this.DefaultStyleKey = typeof(ModalDialog);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.backButton = GetTemplateChild("CloseDialogButton") as Button;

            if (backButton != null)
            {
                this.backButton.Click += new RoutedEventHandler(CloseDialogButton_Click);
                // The alignment is copied only once, when the template applies. Later changes to
                // BackButtonAlignment do not reach the button, because its registration has no
                // change callback.
                this.backButton.HorizontalAlignment = this.BackButtonAlignment;
            }
        }

        protected void CloseDialogButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;

            if (this.DialogClosed != null)
            {
                // The sender passed on is the close button, not the dialog.
                this.DialogClosed(sender, new EventArgs());
            }
        }

        public System.Windows.HorizontalAlignment BackButtonAlignment
        {
            get
            {
                return (System.Windows.HorizontalAlignment)this.GetValue(BackButtonAlignmentProperty);

            }
            set
            {
                this.SetValue(BackButtonAlignmentProperty, value);
            }
        }

        public static readonly DependencyProperty BackButtonAlignmentProperty =
        DependencyProperty.Register("BackButtonAlignment",
                                    typeof(System.Windows.HorizontalAlignment),
                                    typeof(ModalDialog),
                                    null);
    }
}
