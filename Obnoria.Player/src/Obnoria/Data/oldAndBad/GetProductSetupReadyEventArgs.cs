/*
 * Event data pairing a ProductSetup result with the Exception, if any, raised while getting it.
 */
using System;
using Obnoria.Model;

namespace Obnoria.Data.oldAndBad
{
    public class GetProductSetupReadyEventArgs : EventArgs
    {
        public GetProductSetupReadyEventArgs(Exception error, ProductSetup result)
        {
            Error = error;
            Result = result;
        }

        public Exception Error { get; set; }
        public ProductSetup Result { get; set; }
    }
}
