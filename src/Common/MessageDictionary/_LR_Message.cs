namespace Common.MessageDictionary
{
    /// <summary>
    /// Codes of the messages returned to the client.
    /// </summary>
    public static class _LR_Message
    {
        public enum MessageCode
        {
            _undefined = -1,
            NoError = 0,
            GENERIC_DataInput = 1
        }
    }
}
