/*
 * Product lookup contract. GetProductSetup starts a request filtered by program, product group and
 * product, and its result is delivered through OnProductSetupReady.
 */
using MVVM;

namespace Obnoria.Data.oldAndBad
{
    public delegate void GetProductSetupReadyEvent(object sender, GetProductSetupReadyEventArgs args);

    public interface IProductService
    {
        event GetProductSetupReadyEvent OnProductSetupReady;
        void GetProductSetup(int pProgId, int filterProductGroupId, int filterProductId);
        string ProductSetupEndpoint { get; }
        bool isMock { get; }
        System.Resources.ResourceManager ResourceManager { get; set; }
    }
}
