/*
 * Membership levels with explicit values, None as zero up to Founder.
 */
namespace PixelStarships
{
    public enum AllianceMembership
    {
        None = 0,
        Noob = 1,
        Applicant = 2,
        Member = 3,
        CoFounder = 4,
        Founder = 5
    }
}
