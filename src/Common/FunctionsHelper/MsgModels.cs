using Common.Enum;

namespace Common.FunctionsHelper
{
    /// <summary>
    /// A message sent through the pipe: who it is for (null for every receiver), its kind, its
    /// subject and the model it concerns.
    /// </summary>
    public class MsgModels
    {
        public MsgModels(string recipient, MsgType type, MsgSubType subType, object content)
        {
            Recipient = recipient;
            Type = type;
            SubType = subType;
            Content = content;
        }

        public string Recipient { get; private set; }

        public MsgType Type { get; private set; }

        public MsgSubType SubType { get; private set; }

        /// <summary>
        /// The model the message is about; its type depends on SubType.
        /// </summary>
        public object Content { get; private set; }
    }
}
