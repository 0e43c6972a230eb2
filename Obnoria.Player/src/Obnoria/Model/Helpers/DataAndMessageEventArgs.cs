/*
 * Event arguments carrying a typed data payload and a typed message, both marked scriptable so
 * browser JavaScript can read them through the Silverlight HTML bridge.
 */
using System;
using System.Windows.Browser;

namespace Obnoria.Model.Helpers
{
    [ScriptableType]
    public class DataAndMessageEventArgs<D, M> : EventArgs
    {
        [ScriptableMember]
        public D Data { get; set; }

        [ScriptableMember]
        public M Message { get; set; }

        public DataAndMessageEventArgs(D data, M message)
        {
            this.Data = data;
            this.Message = message;
        }
    }
}
