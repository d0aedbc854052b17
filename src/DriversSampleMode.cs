/*
 * Two sampling modes for drivers; Performance is zero, the default.
 */
namespace BelbeVo
{
    public enum DriversSampleMode
    {
        Performance,
        Quality
    }
}
