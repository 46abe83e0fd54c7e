namespace DravaRo.Client.Models
{
    /// <summary>
    /// Maps an app type to a sales segment id.
    /// </summary>
    public static class CustomerExtensions
    {
        public static int GetSegmentId(this CustomerAppType customerAppType)
        {
            int segmentId = 0;
            switch (customerAppType)
            {
                case CustomerAppType.Collision: segmentId = 1; break;
                case CustomerAppType.Commercial: segmentId = 2; break;
                // Any other app type falls back to segment 1, the same as Collision.
                default: segmentId = 1; break;
            }
            return segmentId;
        }
    }
}
