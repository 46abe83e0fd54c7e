/*
 * Plain record pairing a sub-type id and name with its parent activity type id.
 */
namespace DravaRo.Client.Models
{
    public class SalesEventSubType
    {
        public int ActivityTypeId { get; set; }
        public int ActivitySubTypeId { get; set; }
        public string SubTypeName { get; set; }

        public SalesEventSubType(){}
    }
}
