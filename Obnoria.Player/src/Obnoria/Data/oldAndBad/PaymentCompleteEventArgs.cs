/*
 * Carries a payment outcome to event handlers: a success flag and message, plus an error, an order
 * id and completed order details when the chosen constructor takes them.
 */
using System;

namespace Obnoria.Data.oldAndBad
{
    public class PaymentCompleteEventArgs : EventArgs
    {
        public PaymentCompleteEventArgs(Exception error, bool pSuccess, string pMessage)
        {
            this.Error = error;
            this.Success = pSuccess;
            this.Message = pMessage;
        }

        /// <summary>
        /// Error is null here, so a failed payment reported through this constructor carries its
        /// reason only in Success and Message.
        /// </summary>
        public PaymentCompleteEventArgs(bool pSuccess, string pMessage)
        {
            this.Error = null;
            this.Success = pSuccess;
            this.Message = pMessage;
        }

        /// <summary>
        /// The first two constructors leave OrderId null, and only the four-argument one sets
        /// OrderDetails.
        /// </summary>
        public PaymentCompleteEventArgs(bool success, string message, string orderId)
        {
            this.Error = null;
            this.Success = success;
            this.Message = message;
            this.OrderId = orderId;
        }

        public PaymentCompleteEventArgs(bool success, string message, string orderId, CompletedOrderDetails orderDetails)
        {
            this.Error = null;
            this.Success = success;
            this.Message = message;
            this.OrderId = orderId;
            this.OrderDetails = orderDetails;
        }

        public Exception Error
        {
            get;
            set;
        }

        public bool Success
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string OrderId
        {
            get;
            set;
        }

        /// <summary>
        /// No constructor sets ExtendedResult, so it stays null until assigned.
        /// </summary>
        public ExtendedResult ExtendedResult
        {
            get;
            set;
        }

        public CompletedOrderDetails OrderDetails
        {
            get;
            set;
        }
    }
}
