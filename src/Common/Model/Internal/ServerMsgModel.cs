namespace Common.Model.Internal
{
    /// <summary>
    /// Outcome of a check: MessageCode 0 means no problem, any other code names the problem and MessageParams fill its text.
    /// </summary>
    public class ServerMsgModel
    {
        public ServerMsgModel(int messageCode, params string[] messageParams)
        {
            MessageCode = messageCode;
            MessageParams = messageParams;
        }

        public int MessageCode { get; private set; }

        public string[] MessageParams { get; private set; }
    }
}
