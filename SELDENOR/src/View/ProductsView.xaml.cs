/*
 * Lets the user pick a product group or a campaign product from the view model's product setup,
 * and passes the choice out through OnSelectProductGroup. The constructor binds the product grid's
 * visibility to UiEnabled and wires the voucher and error-close buttons to the view model. The two
 * select handlers read the clicked button's Tag to find what was chosen.
 */
using System.Windows;
using System.Windows.Controls;
using Obnoria.Data.oldAndBad;
using SELDENOR.ViewModels;
using Obnoria.Converters;
using System.Windows.Data;

namespace SELDENOR.View
{
    public partial class ProductsView : UserControl
    {   
        #region Props

        public event SelectProductGroupEvent OnSelectProductGroup;
        public AccessViewModel ModelView
        {
            get { return DataContext as AccessViewModel; }
        }
        #endregion

        #region C-tor
        public ProductsView()
        {
            InitializeComponent();

            // The converter maps a UiEnabled value equal to true to Visible and any other value to
            // Collapsed, so the grid hides while the UI is disabled.
            Binding binding = new Binding("UiEnabled")
                                {
                                    Converter = new ValueToVisibilityConverter()
                                                    {
                                                        MatchVisibility = Visibility.Visible,
                                                        MismatchVisibility = Visibility.Collapsed,
                                                        CompareValue = true
                                                    }
                                };
            ProductSetupGrid.SetBinding(VisibilityProperty, binding);

            VoucherButton.Click += (sender, e) =>
                                       {
                                           ModelView.SubmitVoucher();
                                       };
            ProductErrorCloseButton.Click += (sender, e) =>
                                                 {
                                                     ModelView.CloseAccessView();
                                                 };
        }
        #endregion

        #region Eventhandlers
        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;
            // The Tag carries the ProductGroup itself; a Tag of another type, or no subscriber,
            // raises nothing, and no product is passed.
            var productGroup = button.Tag as ProductGroup;
            if (productGroup != null && OnSelectProductGroup != null )
            {
                OnSelectProductGroup(productGroup, null);
            }
        }

        private void SelectCampaignButton_Click(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;
            // A Tag that is not an int becomes 0, which the id check below treats as no selection.
            var productId = button.Tag is int ? (int)button.Tag : 0;
            ProductGroup productGroup = null;
            Product product = null;
            if (productId > 0)
            {
                foreach (var pg in ModelView.ProductSetup.ProductGroups)
                {
                    foreach (var p in pg.Products)
                    {
                        if (p.Id == productId)
                        {
                            productGroup = pg;
                            product = p;
                            // Break leaves only the inner loop, so later groups are still scanned,
                            // and a product id found in several groups ends with the last match.
                            break;
                        }
                    }
                }
                if (OnSelectProductGroup != null && productGroup != null)
                {
                    OnSelectProductGroup(productGroup, product);
                }
            }
        }
        #endregion
    }
}
