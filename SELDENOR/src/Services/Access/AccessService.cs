/*
 * Builds the access view and its view model, handing the model concrete services with payment
 * enabled. It then wires the two together in both directions: view events go to the model and
 * model events go to the view. It also passes in the global referrer and feeds the view's width
 * into the model's scaling.
 */
using Obnoria.Data.oldAndBad;
using Obnoria.Services.Access;
using SELDENOR.View;
using SELDENOR.ViewModels; 

namespace SELDENOR.Services.Access
{
    public class AccessService : Obnoria.Services.Access.AccessService 
    {
        protected override IAccessView SetupAccessView()
        {
            AccessView view = new AccessView();
            AccessViewModel viewModel = new AccessViewModel(new WebtvLoginService(), new ProductService(), new RegistrationService(), new PurchaseService(), true);
            view.DataContext = viewModel;
            view.ProductsStep.OnSelectProductGroup += viewModel.ProductsStep_OnSelectProductGroup;
            viewModel.OnProductSelected += view.SelectProduct;
            viewModel.OnSSOMerge += () => view.ModelView_OnSSOMerge(null);
            // Closing goes through ViewVisible, which collapses ViewVisibility.
            viewModel.OnAccessViewClose += () => viewModel.ViewVisible = false;
            viewModel.Referrer = Obnoria.Model.Settings.Global.Referrer;
            viewModel.PropertyChanged += view.ModelView_PropertyChanged;
            view.SizeChanged += (sender, e) => viewModel.ActualScaledWidth = view.ActualWidth;
            return view; 

        }

    }
}
