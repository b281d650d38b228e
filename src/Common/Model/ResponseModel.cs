namespace Common.Model
{
    /// <summary>
    /// Outcome of a validation: Result false comes with a message code and the parameters of its text.
    /// </summary>
    public class ResponseModel
    {
        public ResponseModel(bool result)
        {
            Result = result;
        }

        public bool Result { get; set; }

        public int MessageCode { get; set; }

        public string[] MessageParams { get; set; }
    }
}
