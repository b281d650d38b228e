namespace Common.Model
{
    /// <summary>
    /// A restaurant a cash register is assigned to.
    /// </summary>
    public class RestaurantModel
    {
        public long ID { get; set; }
    }
}
