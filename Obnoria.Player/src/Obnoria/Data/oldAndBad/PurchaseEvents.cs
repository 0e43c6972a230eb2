/*
 * Three payment handlers share PaymentCompleteEventArgs: payment completion, pin status and
 * redirect order status.
 */
namespace Obnoria.Data.oldAndBad
{
    public delegate void PaymentCompleteEvent(object sender, PaymentCompleteEventArgs args);

    public delegate void KlarnaPincodeEvent(object sender, PaymentCompleteEventArgs args);

    public delegate void RedirectOrderStatusEvent(object sender, PaymentCompleteEventArgs args);
}
