/*
 * Shows the purchased asset's image and title, taken from CurrentPlayback on the data context. Two
 * controls each end the purchase and start playback through the view model.
 */
using System.Windows;
using System.Windows.Controls;
using Obnoria.Converters;
using System.Windows.Data;
using SELDENOR.ViewModels;

namespace SELDENOR.View
{
    public partial class PaymentCompletedView : UserControl
    {   
        #region Props
        public AccessViewModel ModelView 
        {
            // Null when the DataContext is not an AccessViewModel.
            get { return DataContext as AccessViewModel; }
        }
        #endregion

        public PaymentCompletedView()
        {
            InitializeComponent();
            // Paths resolve against the DataContext at run time, and the converter turns the
            // ImageUrl string into the Image source.
            Binding binding = new Binding("CurrentPlayback.Asset.ImageUrl");
            binding.Converter = new UriStringToImageSourceConverter();

            ProgramImage.SetBinding(Image.SourceProperty, binding);
            ProgramTitle.SetBinding(TextBlock.TextProperty, new Binding("CurrentPlayback.Asset.Title"));
            ProgramTitle2.SetBinding(TextBlock.TextProperty, new Binding("CurrentPlayback.Asset.Title"));
            // The handlers read ModelView at click time, so they follow a DataContext set or
            // replaced after construction.
            WatchButton.Click += (sender, e) =>
                                     {
                                         ModelView.EndPurchaseAndPlay();
                                     };
            WatchLinkButton.Click += (sender, e) =>
                                     {
                                         ModelView.EndPurchaseAndPlay();
                                     };
        }

    }
}
