/*
 * Payment contract with one method per payment route plus a pin request. None of the methods
 * returns a result; outcomes come back through OnPaymentComplete and OnKlarnaPinStatus, and
 * PaymentEndpoint exposes the address in use.
 */
namespace Obnoria.Data.oldAndBad
{
    public interface IPurchaseService
    {
        event PaymentCompleteEvent OnPaymentComplete;
        event KlarnaPincodeEvent OnKlarnaPinStatus;
        void MakeCreditCardTransaction(CreditCardTransaction pTransaction);
        void MakePartnerTransaction(PartnerTransaction pTransaction);
        void MakeCPATransaction(CPATransaction pTransaction);
        void MakeVoucherTransaction(VoucherTransaction pTransaction);
        void MakeDibsTransaction(PaymentTransaction transaction);
        void MakeKlarnaTransaction(KlarnaMobilTransaction transaction);
        void SendPin(KlarnaMobilTransaction transaction);
        string PaymentEndpoint { get; }
    }
}
