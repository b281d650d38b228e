/*
 * Pairs a nation id with its name string.
 */
namespace Common.Model
{
    public class NationModel
    {
        public long ID { get; set; }

        public string Nation { get; set; }
    }
}
