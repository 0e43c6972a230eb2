/*
 * Attached to an element, this behavior keeps the player controls shown while the mouse is over
 * that element. On Loaded it walks up the visual tree to the nearest PlayerConsole. After that,
 * mouse enter sets KeepControlsActive to true and mouse leave sets it to false. Until Loaded runs,
 * or if no PlayerConsole is above the element, mouse events change nothing.
 */
using System.Windows.Interactivity;
using System.Windows;
using Obnoria.Controls.Toolbox;
using System.Windows.Media;
using System.Windows.Input;

namespace Obnoria.Behaviors
{
    public class ControlsHotZoneActivator : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Stays null until Loaded finds a PlayerConsole ancestor, and is never cleared afterwards.
        /// </summary>
        PlayerConsole container;

        protected override void OnAttached()
        {
            base.OnAttached();

            // The search runs on Loaded rather than here, so the element is in the visual tree
            // before its parents are read.
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.MouseEnter += AssociatedObject_MouseEnter;
            AssociatedObject.MouseLeave += AssociatedObject_MouseLeave;
        }

        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            findContainer();
        }

        void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            if (container != null)
            {
                container.KeepControlsActive = false;
            }
                
        }

        void AssociatedObject_MouseEnter(object sender, MouseEventArgs e)
        {
            if (container != null)
            {
                container.KeepControlsActive = true;
            }               
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.MouseEnter -= AssociatedObject_MouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObject_MouseLeave;
        }

        private void findContainer()
        {
            FrameworkElement parent = VisualTreeHelper.GetParent(AssociatedObject) as FrameworkElement;

            // Climbs one visual parent at a time. It stops at the first PlayerConsole, or when a
            // parent is missing or is not a FrameworkElement, which leaves container unchanged.
            while (parent != null && !(parent is PlayerConsole))
            {
                parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
            }

            if (parent != null && parent is PlayerConsole)
            {
                container = parent as PlayerConsole;
            }
        }
    }
}
