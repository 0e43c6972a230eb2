/*
 * Wires the customer roadmap menu to an AccessViewModel taken from the DataContext. Each step
 * check box, in both the normal and the mini layout, is bound to CurrentStep, so the box for the
 * current step reads as checked. Both close buttons call CloseAccessView. The layout switch on
 * UseSmallLayout chooses which of the two copies is shown, which is why every step is bound twice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using SELDENOR.ViewModels;
using Obnoria.Data;
using Obnoria.Converters;

namespace SELDENOR.View
{
    public partial class CustomerRoadmapControl : UserControl
    {
        /// <summary>
        /// Null whenever DataContext is not an AccessViewModel, so the close handlers need one to
        /// be set by the time they run.
        /// </summary>
        public AccessViewModel ModelView {
            get { return DataContext as AccessViewModel; }
        }   
     
        public CustomerRoadmapControl() {
            InitializeComponent();

            // Layout switch
            BindingUtility.CreateLayoutSwitchBindings(Normal, Mini, "UseSmallLayout");

            // Menu
            WelcomeButton.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Welcome));
            SubscriptionButton.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Subscription));
            RegistrationButton.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Registration));
            PaymentButton.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Payment));
            CompletedButton.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Completed));
            CloseButton.Click += (sender, e) => ModelView.CloseAccessView();
   
            WelcomeButtonMini.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Welcome));
            SubscriptionButtonMini.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Subscription));
            RegistrationButtonMini.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Registration));
            PaymentButtonMini.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Payment));
            CompletedButtonMini.SetBinding(CheckBox.IsCheckedProperty, createStepToBooleanBinding(AccessViewModel.MenuStep.Completed));
            CloseButtonMini.Click += (sender, e) => ModelView.CloseAccessView();
        }

        /// <summary>
        /// The binding has no Source, so CurrentStep is read from whatever DataContext holds when
        /// it resolves; the converter gets the step as its CompareValue.
        /// </summary>
        private Binding createStepToBooleanBinding(AccessViewModel.MenuStep step) {
            return new Binding("CurrentStep") {
                Converter = new ValueToBooleanConverter() { CompareValue = step }
            };
        }

        /// <summary>
        /// Like the single-step version, but the converter gets an array of steps in CompareValues.
        /// </summary>
        private Binding createStepsToBooleanBinding(Object[] steps) {
            Binding b = new Binding("CurrentStep");
            ValuesToBooleanConverter bc = new ValuesToBooleanConverter();
            bc.CompareValues = steps;
            b.Converter = bc;
            return b;
        }
    }
}
