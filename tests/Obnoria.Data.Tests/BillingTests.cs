using System;
using System.Linq;
using Obnoria.Data.oldAndBad;
using Xunit;

namespace Obnoria.Data.Tests
{
    /// <summary>A18 the product setup with its local rules, A19 payments (billing answers unpaid unless a test sets the user paid).</summary>
    public class BillingTests : PluginTest
    {
        ProductSetup Setup(int progId, int productGroupId, int productId)
        {
            var e = Await<GetProductSetupReadyEventArgs>(done =>
            {
                var products = new ProductService();
                products.OnProductSetupReady += (s, a) => done(a);
                products.GetProductSetup(progId, productGroupId, productId);
            }, "product setup");
            Assert.Null(e.Error);
            return e.Result;
        }

        [Fact]
        public void A18_the_product_setup_comes_with_the_local_rules_applied()
        {
            var setup = Setup(1003, -1, -1);
            // An id of -1 means no group or product filter.
            Assert.Equal("?progId=1003&productGroupId=-1&productId=-1", server.RecordsFor("/webtv/obnoria/sl/products.do").Last().Query);
            // Groups come in the order 3, 2, 1, 12, so index 1 below is group 2.
            Assert.Equal(new[] { 3, 2, 1, 12 }, setup.ProductGroups.Select(g => g.Id));
            Assert.False(setup.IsFree);
            var sport = setup.ProductGroups[1];
            Assert.Equal(new[] { 21, 22, 56 }, sport.Products.Select(p => p.Id));
            Assert.Equal(79, sport.MinPrice);
            Assert.Equal("NOK", sport.Currency);
            Assert.Equal(new[] { ProductProviderType.CREDITCARD, ProductProviderType.PARTNER, ProductProviderType.KLARNA, ProductProviderType.CPA },
                sport.Products[0].ProductProviders.Select(p => p.Type));
            Assert.Equal(PaymentType.SINGLE_PERIOD, sport.Products[1].PaymentType);
            // The campaign points at group 2, product 56, price 79; the filtered setup in the next
            // test has none.
            Assert.Equal(2, setup.Campaign.ProductGroupId);
            Assert.Equal(56, setup.Campaign.ProductId);
            Assert.Equal(79, setup.Campaign.Price);
            Assert.False(setup.ProductGroups[2].ValidForPurchase);
            Assert.StartsWith("* Kanal Nord", setup.Remarks);
        }

        [Fact]
        public void A18_a_free_programme_makes_the_setup_free_and_filters_keep_one_group_and_product()
        {
            // Programme 1001 is free.
            Assert.True(Setup(1001, -1, -1).IsFree);
            var setup = Setup(1003, 2, 21);
            // Filtering on group 2 and product 21 keeps every group in the list, keeps only
            // product 21 in group 2, hides group 3 and drops the campaign.
            Assert.Equal(new[] { 3, 2, 1, 12 }, setup.ProductGroups.Select(g => g.Id));
            Assert.Equal(new[] { 21 }, setup.ProductGroups.Single(g => g.Id == 2).Products.Select(p => p.Id));
            Assert.False(setup.ProductGroups.Single(g => g.Id == 3).Visible);
            Assert.Null(setup.Campaign);
        }

        static T For<T>(T transaction) where T : PaymentTransaction
        {
            transaction.ProductGroup = new ProductGroup { Id = 2 };
            transaction.Product = new Product { Id = 21 };
            transaction.ProductProvider = new ProductProvider { Id = 211 };
            transaction.ProgId = 1003;
            transaction.Referrer = PageUrl;
            return transaction;
        }

        /// <summary>Starts a payment and waits for OnPaymentComplete (or, for a PIN, OnKlarnaPinStatus).</summary>
        PaymentCompleteEventArgs Pay(Action<PurchaseService> start, bool pin = false)
        {
            return Await<PaymentCompleteEventArgs>(done =>
            {
                var purchase = new PurchaseService();
                // The pin flag chooses which event ends the wait.
                if (pin) purchase.OnKlarnaPinStatus += (s, e) => done(e);
                else purchase.OnPaymentComplete += (s, e) => done(e);
                start(purchase);
            }, "payment answer");
        }

        [Fact]
        public void A19_a_user_a_test_sets_to_paid_gets_partner_voucher_and_Klarna_orders()
        {
            SignIn("kari", "nordmann2");
            server.State.SetPaid("kari");
            try
            {
                Assert.True(Pay(p => p.MakePartnerTransaction(For(new PartnerTransaction { Username = "ngt-user", Password = "1234" }))).Success);

                var voucher = Pay(p => p.MakeVoucherTransaction(new VoucherTransaction { VoucherCode = "GAVE-1", ProgId = 1003, Referrer = PageUrl }));
                Assert.True(voucher.Success);
                Assert.IsType<VoucherResult>(voucher.ExtendedResult);
                Assert.NotNull(voucher.OrderId);

                var pin = Pay(p => p.SendPin(For(new KlarnaMobilTransaction { Mobilenumber = "90000002" })), true);
                Assert.True(pin.Success);
                // The Klarna payment reuses the OrderId from the PIN step and must return the same
                // one.
                var klarna = Pay(p => p.MakeKlarnaTransaction(For(new KlarnaMobilTransaction { Mobilenumber = "90000002", Pincode = "1234", OrderId = pin.OrderId })));
                Assert.True(klarna.Success);
                Assert.Equal(pin.OrderId, klarna.OrderId);
            }
            finally
            {
                server.State.SetPaid("kari", false);
            }
        }
    }
}
