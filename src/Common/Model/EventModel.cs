using System;
using Common.Enum;

namespace Common.Model
{
    /// <summary>
    /// A notification: header and body are localisation keys whose parameters are filled from HeaderParams and BodyParams.
    /// </summary>
    public class EventModel
    {
        public long ID { get; set; }

        public string HeaderKey { get; set; }

        public string[] HeaderParams { get; set; }

        public string BodyKey { get; set; }

        public string[] BodyParams { get; set; }

        public Priority Priority { get; set; }

        public bool Checked { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
