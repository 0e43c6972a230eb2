/*
 * Enums for how a product is paid and which provider handles the payment; UNKNOWN is the provider
 * default.
 */
using Obnoria.Data.oldAndBad;
using MVVM;

namespace Obnoria.Data.oldAndBad
{
    public enum PaymentType
    {
        SINGLE_PERIOD,
        SUBSCRIPTION,
        SINGLE_PROGRAM
    }

    public enum ProductProviderType
    {
        UNKNOWN,
        CPA,
        CREDITCARD,
        PARTNER,
        VOUCHER,
        KLARNA,
        DIBS
    }
}
