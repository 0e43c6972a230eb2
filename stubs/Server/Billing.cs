// Stand-in server part: billing (products, payments, order status) and the DRM licence server.
// Billing answers unpaid: every payment, the Klarna PIN, the order status and the partner payment
// page decline unless the signed-in user has been set to paid (ServerState.SetPaid, which only
// tests call); for such a user a payment makes an order. Answers are the site's standard result.
//   GET  /webtv/obnoria/sl/products.do       progId, productGroupId, productId: data/billing/products.xml
//   POST /webtv/obnoria/sl/payment.do        a card payment, or a voucher (showVoucher=true)
//   GET  /webtv/obnoria/sl/payment.do        mobilenumber: a Klarna PIN for a pending order (its orderId)
//   POST /webtv/obnoria/sl/klarnaPayment.do  memberAccessId (the pending order) and pin
//   GET  /webtv/obnoria/sl/orderStatus.do    orderId: the order of the signed-in user
//   POST /webtv/obnoria/sl/showPaymentDetails.do  the partner's payment page: the refusal; for a paid user
//                                            a page the player cannot read: 404 with the reason "NotFound"
//                                            (the plug-in's text for every HTTP error), after which the
//                                            player asks playback.do
//   POST /PlayReady/rightsmanager.asmx       the DRM licence server: a refusal, never a licence
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace StandIn.Server
{
    public static class Billing
    {
        public static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/webtv/obnoria/sl/products.do", (int progId, int productGroupId, int productId) =>
            {
                var setup = XDocument.Load(state.Data("billing/products.xml")).Root;
                foreach (var group in setup.Descendants("productGroup").ToList())
                {
                    if (productGroupId > 0 && (int)group.Element("id") != productGroupId) group.Remove();
                    if ((int)group.Element("id") == 9)
                        group.SetElementValue("validForPurchase", state.Asset(progId) != null && (string)state.Asset(progId).Attribute("access") == "free");
                }
                if (productId > 0)
                    foreach (var product in setup.Descendants("product").Where(p => (int)p.Element("id") != productId).ToList()) product.Remove();
                return Answer.Xml(setup);
            });

            app.MapPost("/webtv/obnoria/sl/payment.do", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                return Pay(state, form["productProviderId"], form["showVoucher"] == "true");
            });

            app.MapGet("/webtv/obnoria/sl/payment.do", (string productProviderId, string mobilenumber) =>
            {
                string refusal;
                var order = state.NewOrder(productProviderId, out refusal);
                if (order == null) return Answer.Failure("payment", refusal);
                return Answer.Success(new XElement("orderId", order.Id));
            });

            app.MapPost("/webtv/obnoria/sl/klarnaPayment.do", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                string refusal;
                var order = state.PendingOrder(form["memberAccessId"], out refusal);
                if (order == null) return Answer.Failure("payment", refusal);
                if (string.IsNullOrEmpty(form["pin"])) return Answer.Failure("pin", "Enter the PIN Klarna sent you.");
                order.Paid = true;
                return Answer.Success(new XElement("orderId", order.Id));
            });

            app.MapGet("/webtv/obnoria/sl/orderStatus.do", (string orderId) =>
            {
                var order = state.Orders.FirstOrDefault(o => o.Id.ToString() == orderId && o.Paid && state.SignedIn != null && o.Username == state.SignedIn.Username);
                if (order == null) return Answer.Failure("order", "Order " + orderId + " is not paid.");
                return Answer.Success(new XElement("orderId", order.Id),
                    new XElement("orderValue", new XAttribute("currency", order.Currency), order.Value),
                    new XElement("productProviderId", order.ProductProviderId),
                    new XElement("properties", new XElement("property", new XAttribute("key", "product"), order.Product)));
            });

            app.MapPost("/webtv/obnoria/sl/showPaymentDetails.do", (HttpContext context) =>
            {
                var refusal = state.Refusal(state.SignedIn);
                if (refusal != null) return Answer.Failure("payment", refusal);
                context.Response.StatusCode = 404;
                context.Features.Get<IHttpResponseFeature>().ReasonPhrase = "NotFound";
                return Results.Empty;
            });

            app.MapPost("/PlayReady/rightsmanager.asmx", () =>
                Answer.Xml(new XElement("Fault", new XElement("Code", "AccessDenied"), new XElement("Message", "No rights to play this content."))));
        }

        /// <summary>A card or voucher payment: an order for a paid user, else the refusal.</summary>
        static IResult Pay(ServerState state, string productProviderId, bool voucher)
        {
            string refusal;
            var order = state.NewOrder(productProviderId, out refusal);
            if (order == null) return Answer.Failure("payment", refusal);
            order.Paid = true;
            if (!voucher) return Answer.Success(new XElement("orderId", order.Id));
            return Answer.Success(new XElement("orderId", order.Id),
                new XElement("voucher", new XElement("discountamount", 0), new XElement("isdiscount", false), new XElement("productproviderId", order.ProductProviderId)));
        }
    }

    public sealed class Order
    {
        public int Id;
        public string Username, Product, Currency;
        public long ProductProviderId;
        public double Value;
        public bool Paid;
    }

    /// <summary>Who has paid (set by tests only) and the orders billing made.</summary>
    public sealed partial class ServerState
    {
        readonly HashSet<string> paid = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly List<Order> orders = new List<Order>();

        /// <summary>Lets that user's payments go through (or not again). Only tests call this.</summary>
        public void SetPaid(string username, bool isPaid = true)
        {
            lock (paid)
            {
                if (isPaid) paid.Add(username);
                else paid.Remove(username);
            }
        }

        public bool IsPaid(string username)
        {
            lock (paid) return paid.Contains(username);
        }

        public List<Order> Orders
        {
            get { lock (paid) return orders.ToList(); }
        }

        /// <summary>Why billing refuses that user's payment; null for a user a test set to paid.</summary>
        internal string Refusal(Account user)
        {
            return user == null ? "Log in before you pay." : !IsPaid(user.Username) ? "The payment was not accepted." : null;
        }

        /// <summary>A new (not yet paid) order for the signed-in user if that user has paid; else null and why.</summary>
        internal Order NewOrder(string productProviderId, out string refusal)
        {
            var user = SignedIn;
            refusal = Refusal(user);
            if (refusal != null) return null;
            long providerId;
            long.TryParse(productProviderId, out providerId);
            var setup = XDocument.Load(Data("billing/products.xml")).Root;
            var provider = setup.Descendants("productProvider").FirstOrDefault(p => (long)p.Element("id") == providerId);
            lock (paid)
            {
                var order = new Order
                {
                    Id = 5001 + orders.Count,
                    Username = user.Username,
                    ProductProviderId = providerId,
                    Currency = (string)setup.Element("currency"),
                    Value = provider == null ? 0 : (double)provider.Element("totalPrice"),
                    Product = provider == null ? "" : (string)provider.Parent.Parent.Element("name")
                };
                orders.Add(order);
                return order;
            }
        }

        /// <summary>The signed-in user's pending order of that id; else null and why.</summary>
        internal Order PendingOrder(string orderId, out string refusal)
        {
            var user = SignedIn;
            var order = Orders.FirstOrDefault(o => o.Id.ToString() == orderId && !o.Paid && user != null && o.Username == user.Username);
            refusal = user == null ? "Log in before you pay." : order == null || !IsPaid(user.Username) ? "The payment was not accepted." : null;
            return refusal == null ? order : null;
        }
    }
}
