/*
 * Maps a customer app type to a segment id: Commercial gets the commercial segment constant, while
 * Collision and every other value get the prospective segment.
 */
namespace DravaRo.Client.Models
{
    public static class CustomerExtensions
    {
        public static int GetSegmentId(this CustomerAppType customerAppType)
        {
            int segmentId = 0;
            switch (customerAppType)
            {
                case CustomerAppType.Collision: segmentId = ApplicationSegment.Prospective; break;
                case CustomerAppType.Commercial: segmentId = ApplicationSegment.CommercialAllDRAREBEX; break;
                // Any enum value not listed above lands here, so a new app type quietly maps to
                // the prospective segment.
                default: segmentId = ApplicationSegment.Prospective; break;
            }
            return segmentId;
        }
    }
}
