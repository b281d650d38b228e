using System;

namespace Common.FunctionsHelper
{
    public static class FunctionHelper
    {
        /// <summary>
        /// In-process channel that tells the host about changed data. Send hands the message to
        /// every handler of Received, in order; a failing handler is logged and the others still
        /// run.
        /// </summary>
        public class Pipe
        {
            private static readonly Pipe instance = new Pipe();

            private Pipe()
            {
            }

            public static Pipe Instance()
            {
                return instance;
            }

            public event Action<MsgModels> Received;

            public void Send(MsgModels message)
            {
                Action<MsgModels> handlers = Received;
                if (handlers == null)
                {
                    return;
                }
                foreach (Action<MsgModels> handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(message);
                    }
                    catch (Exception ex)
                    {
                        Common.Helper.Logger.Error(ex);
                    }
                }
            }
        }
    }
}
