namespace Common.Model
{
    /// <summary>
    /// One row of an entity's *ServerMap table: which slave server (ServerID) an entity (EntityID) is sent to.
    /// </summary>
    public class ServerMapModel
    {
        public long ID { get; set; }

        public long EntityID { get; set; }

        public long ServerID { get; set; }
    }
}
