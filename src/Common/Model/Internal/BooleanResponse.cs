/*
 * Wraps a bool result with an optional message code; the one-argument constructor leaves
 * MessageCode at its type's default value.
 */
namespace Common.Model.Internal
{
    public class BooleanResponse
    {
        public BooleanResponse(bool result)
        {
            Result = result;
        }

        public BooleanResponse(bool result, Common.MessageDictionary._LR_Message.MessageCode messageCode)
        {
            Result = result;
            MessageCode = messageCode;
        }

        public bool Result { get; set; }

        public Common.MessageDictionary._LR_Message.MessageCode MessageCode { get; set; }
    }
}
