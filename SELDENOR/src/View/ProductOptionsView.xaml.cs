/*
 * Code-behind for a view that shows the selected product group, product, price and dates, and lets
 * the user go back. The constructor builds formatting and visibility converters and binds each
 * named element to paths on the DataContext. ModelView reads that DataContext as an
 * AccessViewModel. Choosing a product radio button writes the product and its first provider back
 * to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using SELDENOR.View;
using Obnoria.Data.oldAndBad;
using Obnoria.Converters;
using System.Windows.Data;
using System;

namespace SELDENOR.View
{
    /// <summary>
    /// Displays information about the currently chosen products, and gives the user the chance to go back and change the chosen subscription
    /// </summary>
    public partial class ProductOptionsView : UserControl
    {

        public SELDENOR.ViewModels.AccessViewModel ModelView
        {
            // The as-cast gives null when DataContext is unset or of another type; the Back click
            // and the radio handler both dereference it.
            get { return this.DataContext as SELDENOR.ViewModels.AccessViewModel; }
        }

        public ProductOptionsView()
        {
            // Required to initialize variables
            InitializeComponent();

            ValueToStringConverter VtSConverter = new ValueToStringConverter();
            // Single-quoted parts are literal text in .NET custom format strings, and 0 is the
            // digit placeholder between them.
            VtSConverter.Format = "'kr '0',– '";
            ValueToStringConverter dateToSConverter = new ValueToStringConverter();
            // Two-digit day and month, four-digit year, then the literal " kl " and 24-hour time.
            dateToSConverter.Format = "dd.MM.yyyy' kl 'HH:mm";
            TimespanToPrettyStringConverter timespanToSConverter = new TimespanToPrettyStringConverter();
            // TimeSpan(0, 1, 0) is one minute; UpgradeInformation is shown only when the
            // comparison against it matches, and collapsed otherwise.
            TimespanToVisibilityConverter timespanToVisibilityConverter = new TimespanToVisibilityConverter() { CompareValue = new TimeSpan(0, 1, 0), MatchVisibility = Visibility.Visible, MismatchVisibility = Visibility.Collapsed, Comparator = ValueComparator.GREATER_THAN };

            ProductLockingOptions.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SelectedProductGroup.Products"));
            #region Set Bindings
            SelectedProductName.SetBinding(TextBlock.TextProperty, new Binding("SelectedProductGroup.Name"));
            SelectedProductDetails.SetBinding(TextBlock.TextProperty, new Binding("SelectedProductGroup.Description"));
            Period.SetBinding(TextBlock.TextProperty, new Binding("SelectedProduct.PeriodName"));
            UpgradeText.SetBinding(TextBlock.TextProperty, new Binding("ProductSetup.Remarks"));
            ProductValidUntil.SetBinding(TextBlock.TextProperty, new Binding("SelectedProduct.ValidTo") { Converter = dateToSConverter });
            TimeAddedToEnddate.SetBinding(TextBlock.TextProperty, new Binding("SelectedProductProvider.TimeAddedToEnddate") { Converter = timespanToSConverter });
            UpgradeInformation.SetBinding(VisibilityProperty, new Binding("SelectedProductProvider.TimeAddedToEnddate") { Converter = timespanToVisibilityConverter });
            TotalPrice.SetBinding(TextBlock.TextProperty, new Binding("SelectedProduct.TotalPrice") { Converter = VtSConverter });
            Price.SetBinding(TextBlock.TextProperty, new Binding("SelectedProduct.Price") { Converter = VtSConverter });

            // This converter takes CompareValue and MismatchVisibility, which the player's
            // ValueToVisibilityConverter lacks, so the name resolves to a different type.
            // LockInNote is hidden when MinimumPeriods matches 1 and shown otherwise.
            Binding periodBinding = new Binding("SelectedProduct.MinimumPeriods") { Converter = new ValueToVisibilityConverter() { CompareValue = 1, MatchVisibility = Visibility.Collapsed, MismatchVisibility = Visibility.Visible } };
            LockInNote.SetBinding(VisibilityProperty, periodBinding);

            // SubscriptionNotes appear only for products whose PaymentType matches SUBSCRIPTION.
            Binding subscriptionTypeBinding = new Binding("SelectedProduct.PaymentType") { Converter = new ValueToVisibilityConverter() { CompareValue = PaymentType.SUBSCRIPTION, MatchVisibility = Visibility.Visible, MismatchVisibility = Visibility.Collapsed } };
            SubscriptionNotes.SetBinding(VisibilityProperty, subscriptionTypeBinding);
            #endregion Set Bindings

            // The lambda reads ModelView at click time, so it uses whatever DataContext is current
            // then, not the one present at construction.
            BackButton.Click += (sender, e) => ModelView.GoBack();            
        }
        

        private void ProductRadio_Click(object sender, RoutedEventArgs e)
        {
            RadioButton button = e.OriginalSource as RadioButton;
            Product selectedProduct = button.Tag as Product;
            // A Tag that is null or not a Product leaves the selection unchanged.
            if (selectedProduct != null)
            {
                ModelView.SelectedProduct = selectedProduct;
                // The provider is set after the product and is always the first entry of its
                // ProductProviders, which therefore needs at least one element.
                ModelView.SelectedProductProvider = selectedProduct.ProductProviders[0];
            }
        }

    }
}
