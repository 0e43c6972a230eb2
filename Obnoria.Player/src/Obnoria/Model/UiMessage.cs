/*
 * Pairs a message string with an optional Exception.
 */
using System;

namespace Obnoria.Model
{
    public class UiMessage
    {
        public Exception Error { get; set; }
        public string Message { get; set; }
    }
}
