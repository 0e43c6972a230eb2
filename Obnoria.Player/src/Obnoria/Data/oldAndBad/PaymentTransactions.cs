/*
 * Plain property bags describing a payment request. The base carries the product, voucher, order
 * and related fields, and each subclass adds the inputs of one payment method: card details,
 * partner credentials, a mobile number with PIN, or a voucher code.
 */
namespace Obnoria.Data.oldAndBad
{
    public class PaymentTransaction
    {
        public ProductGroup ProductGroup { get; set; }
        public Product Product { get; set; }
        public ProductProvider ProductProvider { get; set; }
        public int ProgId { get; set; }
        public string Referrer { get; set; }
        public string VoucherCode { get; set; }
        public string MAC { get; set; }
        public string OrderId { get; set; }
    }

    public class CreditCardTransaction : PaymentTransaction
    {
        public string CreditCardNo { get; set; }
        public string ExpiryMonth { get; set; }
        public string ExpiryYear { get; set; }
        public string CVC { get; set; }
    }

    public class PartnerTransaction : PaymentTransaction
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class KlarnaMobilTransaction : PaymentTransaction
    {
        public string Mobilenumber { get; set; }
        public string Pincode { get; set; }
        public string OrderId { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base; only its type sets it apart.
    /// </summary>
    public class CPATransaction : PaymentTransaction
    {

    }

    public class VoucherTransaction : PaymentTransaction
    {
        public string VoucherCode { get; set; }
    }
}
