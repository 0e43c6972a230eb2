/*
 * Sends payment, PIN and order-status requests to HTTP endpoints, most of them taken from Global
 * data sources, and reports each outcome through one of three events. The posting methods record
 * the program id in lastProgId, build a form body and post it with a fresh WebClient; every post
 * completes in UploadStringCompleted, which raises OnPaymentComplete. SendPin and CheckOrderStatus
 * issue GET requests instead, and their handlers raise OnKlarnaPinStatus and OnOrderStatus.
 * Replies are XML read by StandardResultService.HydrateResponse, and a successful payment reply
 * may also yield a voucher or redirect result through HydrateExtendedResult. When a post fails
 * with a NotFound error, a follow-up playback request for lastProgId decides the payment outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Browser;
using System.Xml.Linq;
using Obnoria.Model;
using static Obnoria.Model.Settings;
using Obnoria.Utilities.App;
using Microsoft.SilverlightMediaFramework.Logging;

namespace Obnoria.Data.oldAndBad
{
    public class PurchaseService : IPurchaseService
    {
        /// <summary>
        /// Program id of the most recent transaction call; only UploadStringCompleted reads it, to
        /// build the verification request after a NotFound error. A second transaction started
        /// before the first completes replaces it, so the verification then uses the later id.
        /// </summary>
        private int lastProgId;

        /// <summary>
        /// OnPaymentComplete reports every posted transaction, OnKlarnaPinStatus reports the
        /// SendPin result and OnOrderStatus reports the CheckOrderStatus result. Each is raised
        /// only when it has subscribers, so an outcome nobody listens for is dropped.
        /// </summary>
        public event PaymentCompleteEvent OnPaymentComplete;
        public event KlarnaPincodeEvent OnKlarnaPinStatus;
        public event RedirectOrderStatusEvent OnOrderStatus;

        public string PaymentEndpoint { get; set; }

        /// <summary>
        /// Posts the card details together with the product group, product, provider, program id,
        /// referrer and voucher code to the PaymentService address; the reply arrives in
        /// UploadStringCompleted.
        /// </summary>
        public void MakeCreditCardTransaction(CreditCardTransaction transaction)
        {
            // Must be set before the request starts, because the NotFound fallback in
            // UploadStringCompleted reads it when the reply comes back.
            lastProgId = transaction.ProgId;

            string parameters = "cardNumber=" + transaction.CreditCardNo +
                                "&cardExpireMonth=" + transaction.ExpiryMonth +
                                "&cardExpireYear=" + transaction.ExpiryYear +
                                "&cardCVC=" + transaction.CVC +
                                "&productGroupId=" + transaction.ProductGroup.Id +
                                "&productId=" + transaction.Product.Id +
                                "&productProviderId=" + transaction.ProductProvider.Id +
                                "&progId=" + transaction.ProgId +
                                "&referrer=" + transaction.Referrer +
                                "&username=dummy" +
                                "&password=dummy" +
                                "&voucherCode=" + transaction.VoucherCode;

            // A new client per request, so its completion handler sees only this request; the
            // Content-Type header makes the server read the body as form fields.
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += UploadStringCompleted;
            client.UploadStringAsync(Global.GetDataSource("PaymentService").Url, parameters);
        }

        /// <summary>
        /// Builds the same request as MakeCreditCardTransaction and posts it to the same
        /// PaymentService address, but with fixed card fields in place of card data taken from the
        /// transaction.
        /// </summary>
        public void MakeDibsTransaction(PaymentTransaction transaction)
        {
            lastProgId = transaction.ProgId;

            string parameters = "cardNumber=2222222222222222" +
                                "&cardExpireMonth=22" +
                                "&cardExpireYear=22" +
                                "&cardCVC=222" +
                                "&productGroupId=" + transaction.ProductGroup.Id +
                                "&productId=" + transaction.Product.Id +
                                "&productProviderId=" + transaction.ProductProvider.Id +
                                "&progId=" + transaction.ProgId +
                                "&referrer=" + transaction.Referrer +
                                "&username=dummy" +
                                "&password=dummy" +
                                "&voucherCode=" + transaction.VoucherCode;

            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += UploadStringCompleted;
            client.UploadStringAsync(Global.GetDataSource("PaymentService").Url, parameters);
        }


        /// <summary>
        /// Asks the OrderStatusService for the state of an order with a GET request;
        /// orderstatus_DownloadstringCompleted parses the reply and raises OnOrderStatus.
        /// </summary>
        public void CheckOrderStatus(string orderId)
        {
            string parameters = "?orderId=" + orderId;

            WebClient client = new WebClient();
            client.DownloadStringCompleted += orderstatus_DownloadstringCompleted; 

            Uri uri = Global.GetDataSource("OrderStatusService").Url;
            // The query, starting with '?', is appended to the configured address as it stands, so
            // that address must carry no query of its own; e.g. a configured .../status with
            // orderId 42 becomes .../status?orderId=42.
            uri = new Uri(uri.OriginalString + parameters);
            client.DownloadStringAsync(uri);
        }

        /// <summary>
        /// Requests a PIN for the given mobile number with a GET to the PaymentService address.
        /// klarnaClient_DownloadStringCompleted reports the result through OnKlarnaPinStatus,
        /// including the first orderId found in the reply.
        /// </summary>
        public void SendPin(KlarnaMobilTransaction transaction)
        {
            lastProgId = transaction.ProgId;

            string parameters = "?productGroupId=" + transaction.ProductGroup.Id +
                                "&productId=" + transaction.Product.Id +
                                "&productProviderId=" + transaction.ProductProvider.Id +
                                "&progId=" + transaction.ProgId +
                                "&referrer=" + transaction.Referrer +
                                "&mobilenumber=" + transaction.Mobilenumber +
                                "&voucherCode=" + transaction.VoucherCode;

            WebClient klarnaClient = new WebClient();
            klarnaClient.DownloadStringCompleted += klarnaClient_DownloadStringCompleted;
            
            Uri uri = Global.GetDataSource("PaymentService").Url;
            // As in CheckOrderStatus, the query is appended straight to the configured address,
            // which must therefore have no query already.
            uri = new Uri(uri.OriginalString + parameters);
            klarnaClient.DownloadStringAsync(uri);
        }

        /// <summary>
        /// Posts the mobile number as externalUserId, the PIN, and the order id as memberAccessId
        /// to the KlarnaPaymentService address; unlike the other posts it sends no voucher code.
        /// The reply is handled by UploadStringCompleted like the card payments.
        /// </summary>
        public void MakeKlarnaTransaction(KlarnaMobilTransaction transaction)
        {
            lastProgId = transaction.ProgId;

            string orderId = transaction.OrderId;
            string pincode = transaction.Pincode;

            string parameters = "externalUserId=" + transaction.Mobilenumber +
                                "&pin=" + pincode +
                                "&productGroupId=" + transaction.ProductGroup.Id +
                                "&productId=" + transaction.Product.Id +
                                "&productProviderId=" + transaction.ProductProvider.Id +
                                "&progId=" + transaction.ProgId +
                                "&referrer=" + transaction.Referrer +
                                "&username=dummy" +
                                "&password=dummy" +
                                "&cardNumber=2222222222222222" +
                                "&cardExpireMonth=22" +
                                "&cardExpireYear=22" +
                                "&cardCVC=222" +
                                "&memberAccessId=" + orderId;

            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += UploadStringCompleted;
            client.UploadStringAsync(Global.GetDataSource("KlarnaPaymentService").Url, parameters);
        }

        /// <summary>
        /// Sends the partner username and password as externalUserId and pin, together with the
        /// fixed card fields. It posts to a fixed address rather than a Global data source, so data
        /// source configuration does not move this request.
        /// </summary>
        public void MakePartnerTransaction(PartnerTransaction pTransaction)
        {
            lastProgId = pTransaction.ProgId;

            string parameters = "cardNumber=2222222222222222" +
                                "&cardExpireMonth=22" +
                                "&cardExpireYear=22" +
                                "&cardCVC=222" +
                                "&productGroupId=" + pTransaction.ProductGroup.Id +
                                "&productId=" + pTransaction.Product.Id +
                                "&productProviderId=" + pTransaction.ProductProvider.Id +
                                "&progId=" + pTransaction.ProgId +
                                "&referrer=" + pTransaction.Referrer +
                                "&externalUserId=" + pTransaction.Username +
                                "&pin=" + pTransaction.Password +
                                "&username=dummy" +
                                "&password=dummy" +
                                "&voucherCode=" + pTransaction.VoucherCode;

            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += UploadStringCompleted;
            client.UploadStringAsync(new Uri("http://webtv.example/webtv/obnoria/sl/showPaymentDetails.do"), parameters);
        }

        public void MakeCPATransaction(CPATransaction pTransaction)
        {
        }


        /// <summary>
        /// Redeems a voucher: the code is sent both as voucherCode and as code, with
        /// showVoucher=true and no product fields, to the PaymentService address.
        /// </summary>
        public void MakeVoucherTransaction(VoucherTransaction pTransaction)
        {
            lastProgId = pTransaction.ProgId;

            string parameters = "showVoucher=true" +
                                "&voucherCode="+pTransaction.VoucherCode +
                                "&code="+pTransaction.VoucherCode +
                                "&cardNumber=2222222222222222" +
                                "&cardExpireMonth=22" +
                                "&cardExpireYear=22" +
                                "&cardCVC=222" +
                                "&progId=" + pTransaction.ProgId +
                                "&referrer=" + pTransaction.Referrer +
                                "&username=dummy" +
                                "&password=dummy";

            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += UploadStringCompleted;
            client.UploadStringAsync(Global.GetDataSource("PaymentService").Url, parameters);
        }

        /// <summary>
        /// Shared completion for every posted transaction; it decides the outcome and raises
        /// OnPaymentComplete, in the NotFound case only after a second request.
        /// </summary>
        private void UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // An error whose message contains NotFound is not reported directly. Instead the
                // playback endpoint is requested for lastProgId, and
                // verifyClient_DownloadStringCompleted turns that answer into the payment result.
                if (e.Error.Message.Contains("NotFound"))
                {
                    WebClient verifyClient = new WebClient();
                    verifyClient.DownloadStringCompleted += verifyClient_DownloadStringCompleted;
                    // {0} is filled with lastProgId, e.g. progId 1234 gives
                    // playback.do?progId=1234&player=sl&bw=30000.
                    string urn = "/obnoria/sl/playback.do?progId={0}&player=sl&bw=30000";
                    urn = string.Format(urn, lastProgId);
                    verifyClient.DownloadStringAsync(new Uri("http://webtv.example/webtv" + urn));
                }
                else
                {
                    // Any other transport error is reported as a failure carrying the exception
                    // and its message.
                    if (OnPaymentComplete != null)
                    {
                        OnPaymentComplete(this, new PaymentCompleteEventArgs(e.Error, false, e.Error.Message));
                    }
                }
            }
            else
            {
                XDocument doc;
                StandardResult result;
                ExtendedResult extendedResult;

                // Parsing and hydrating share one try, so malformed XML and an unreadable result
                // both become a failure with a generic message, and the method stops there.
                try
                {
                    doc = XDocument.Parse(e.Result);
                    result = StandardResultService.HydrateResponse(doc);
                }

                catch (Exception ex)
                {
                    if (OnPaymentComplete != null)
                    {
                        OnPaymentComplete(this, new PaymentCompleteEventArgs(ex, false, "Det er oppstått en feil."));
                    }
                    return;
                }

                if (result.Success)
                {
                    // Takes the orderId of each result element; casting a missing element to
                    // string yields null.
                    IEnumerable<string> orderId = doc.Descendants("result").Select(q => (string) q.Element("orderId"));

                    string OrderId = null;

                    // The Select query is never null itself; the second test keeps OrderId null
                    // when the first result element has no orderId. ElementAt(0) needs at least
                    // one result element in the reply.
                    if (orderId != null && orderId.ElementAt(0) != null)
                    {
                        OrderId = orderId.ElementAt(0);
                    }

                    PaymentCompleteEventArgs resultArgs = new PaymentCompleteEventArgs(true, string.Empty, OrderId);

                    // When HydrateExtendedResult finds a voucher or redirect block, its OrderId
                    // overwrites the one read above; for a voucher this is the orderId of the
                    // result element that holds it.
                    resultArgs.ExtendedResult = extendedResult = HydrateExtendedResult(doc);

                    if (extendedResult != null)
                        resultArgs.OrderId = extendedResult.OrderId;

                    if (OnPaymentComplete != null)
                    {
                        OnPaymentComplete(this, resultArgs);
                    }
                }
                else
                {
                    // A failure reported by the server carries its first error message, or a fixed
                    // fallback text when the result lists no errors.
                    if (OnPaymentComplete != null)
                    {
                        OnPaymentComplete(this,
                            new PaymentCompleteEventArgs(false,
                                (result.Errors != null && result.Errors.Count > 0 ?
                                    result.Errors[0].Message :
                                    "Det oppsto en feil.\r\nVennligst prøv igjen senere.")));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the optional extra payload of a successful payment reply: a voucher result if any
        /// result element holds a voucher, otherwise a redirect result if any holds a redirect,
        /// otherwise null. Only the first match is returned, so a voucher is chosen over a
        /// redirect.
        /// </summary>
        private ExtendedResult HydrateExtendedResult(XDocument xml)
        {
            // SelectMany pairs each voucher with its enclosing result, so the voucher gets that
            // result's orderId; e.g. <result><orderId>7</orderId><voucher>…</voucher></result>
            // gives a VoucherResult with OrderId 7 and its fields read by ParseUtility from the
            // voucher's child elements.
            IEnumerable<VoucherResult> voucherResult = xml.Descendants("result")
                                                          .SelectMany(
                                                              result => result.Descendants("voucher"),
                                                              (result, voucher) => new VoucherResult
                                                              {
                                                                  OrderId = (string) result.Element("orderId"),
                                                                  DiscountAmount = ParseUtility.ParseDouble(voucher.Element("discountamount")),
                                                                  IsDiscountVoucher = ParseUtility.ParseBool(voucher.Element("isdiscount")),
                                                                  ProductProviderId = ParseUtility.ParseLong(voucher.Element("productproviderId"))
                                                              });

            if (voucherResult.Count() > 0)
                return voucherResult.ElementAt<VoucherResult>(0);

            // A redirect result takes its OrderId from the first result element, which is not
            // necessarily the one holding the redirect.
            IEnumerable<string> orderIdResult = xml.Descendants("result").Select(q => (string) q.Element("orderId"));

            // A redirect with no redirectUrl element gets an empty string through the default
            // passed to ParseString.
            IEnumerable<RedirectResult> redirectResult = xml.Descendants("result")
                                                        .SelectMany(
                                                            result => result.Descendants("redirect"),
                                                            (result, redirect) => new RedirectResult()
                                                            {
                                                                RedirectUrl = ParseUtility.ParseString(redirect.Element("redirectUrl"), "")
                                                            });
            if(redirectResult.Count() > 0)
            {
                RedirectResult r = redirectResult.ElementAt<RedirectResult>(0);
                r.OrderId = orderIdResult.ElementAt(0);
                return r;
            }

            return null;
        }

        /// <summary>
        /// Completion of CheckOrderStatus. It follows the same error and parse handling as
        /// UploadStringCompleted but raises OnOrderStatus, and it has no NotFound fallback.
        /// </summary>
        private void orderstatus_DownloadstringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (OnOrderStatus != null)
                {
                    OnOrderStatus(this, new PaymentCompleteEventArgs(e.Error, false, e.Error.Message));
                }
            }
            else
            {
                XDocument doc;
                StandardResult result;

                try
                {
                    doc = XDocument.Parse(e.Result);
                    result = StandardResultService.HydrateResponse(doc);

                }

                catch (Exception ex)
                {
                    if (OnOrderStatus != null)
                    {
                        OnOrderStatus(this, new PaymentCompleteEventArgs(ex, false, "Det er oppstått en feil."));
                    }
                    return;
                }

                if (result.Success)
                {
                    IEnumerable<string> orderId = doc.Descendants("result").Select(q => (string)q.Element("orderId"));

                    // Details come from the first result element; the order id passed with them is
                    // read separately and needs at least one result element.
                    CompletedOrderDetails details = hydrateOrderDetails(doc);

                    if (OnOrderStatus != null)
                    {
                        OnOrderStatus(this, 
                            new PaymentCompleteEventArgs(true, 
                                string.Empty, 
                                orderId.ElementAt(0),
                                details));
                    }
                }
                else
                {
                    if (OnOrderStatus != null)
                    {
                        OnOrderStatus(this,
                            new PaymentCompleteEventArgs(false,
                                (result.Errors != null && result.Errors.Count > 0 ?
                                    result.Errors[0].Message :
                                    "Det oppsto en feil.\r\nVennligst prøv igjen senere.")));
                    }
                }
            }
        }

        /// <summary>
        /// Completion of SendPin: a transport error, unparseable XML or a server failure becomes a
        /// failed OnKlarnaPinStatus. On success the first result's orderId is passed on, and it is
        /// null when that element has no orderId.
        /// </summary>
        private void klarnaClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (OnKlarnaPinStatus != null)
                {
                    OnKlarnaPinStatus(this, new PaymentCompleteEventArgs(e.Error, false, e.Error.Message));
                }
            }
            else
            {
                XDocument doc;
                StandardResult result;

                try
                {
                    doc = XDocument.Parse(e.Result);
                    result = StandardResultService.HydrateResponse(doc);

                }

                catch (Exception ex)
                {
                    if (OnKlarnaPinStatus != null)
                    {
                        OnKlarnaPinStatus(this, new PaymentCompleteEventArgs(ex, false, "Det er oppstått en feil."));
                    }
                    return;
                }

                if (result.Success)
                {
                    IEnumerable<string> orderId = doc.Descendants("result").Select(q => (string)q.Element("orderId"));

                    if (OnKlarnaPinStatus != null)
                    {
                        OnKlarnaPinStatus(this, new PaymentCompleteEventArgs(true, string.Empty, orderId.ElementAt(0)));
                    }
                }
                else
                {
                    if (OnKlarnaPinStatus != null)
                    {
                        OnKlarnaPinStatus(this,
                            new PaymentCompleteEventArgs(false,
                                (result.Errors != null && result.Errors.Count > 0 ?
                                    result.Errors[0].Message :
                                    "Det oppsto en feil.\r\nVennligst prøv igjen senere.")));
                    }
                }
            }
        }

        /// <summary>
        /// Projects the result elements into CompletedOrderDetails and keeps the first one, or
        /// returns null when there is none; because Select is lazy, only the first result is
        /// actually built.
        /// </summary>
        private CompletedOrderDetails hydrateOrderDetails(XDocument xml)
        {
            // Currency comes from the currency attribute of orderValue; without an orderValue
            // element the lookup is skipped and the default '---' applies. Properties maps each
            // property element's key attribute to its text, and ToDictionary rejects a repeated
            // key, so keys must be unique within the result.
            IEnumerable<CompletedOrderDetails> result = xml.Descendants("result").Select(r => new CompletedOrderDetails
            {
                OrderId = ParseUtility.ParseInt(r.Element("orderId")),
                Currency = ParseUtility.ParseString(r.Element("orderValue") != null ? r.Element("orderValue").Attribute("currency") : null, "---"),
                OrderValue = ParseUtility.ParseDouble(r.Element("orderValue")),
                ProductProviderId = ParseUtility.ParseInt(r.Element("productProviderId")), 
                Properties = r.Element("properties").Elements("property").ToDictionary(
                            e => e.Attribute("key").Value,
                            e => e.Value
            )

            });

            return result.FirstOrDefault<CompletedOrderDetails>();
        }







        /// <summary>
        /// Decides a payment whose post failed with NotFound: a failed playback request is a
        /// failure, a reply containing NO_SUBSCRIPTION is a failure with a fixed message, and any
        /// other reply counts as success with no order id.
        /// </summary>
        private void verifyClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (OnPaymentComplete != null)
                {
                    OnPaymentComplete(this, new PaymentCompleteEventArgs(e.Error, false, e.Error.Message));
                }
            }
            else if (e.Result.Contains("NO_SUBSCRIPTION"))
            {
                if (OnPaymentComplete != null)
                {
                    OnPaymentComplete(
                    this,
                     new PaymentCompleteEventArgs(e.Error, false, "Vi kan ikke gjennomføre kjøpet ditt. Sjekk at opplysningene du har oppgitt stemmer.")
                    );
                }
            }
            else
            {
                if (OnPaymentComplete != null)
                {
                    OnPaymentComplete(this, new PaymentCompleteEventArgs(true, string.Empty));
                }
            }
            
        }


    }
}
