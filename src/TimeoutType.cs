/*
 * Selects how an entry's timeout is applied: sliding, absolute, or reset on update.
 */
namespace Sydavan.Client
{
    public enum TimeoutType
    {
        Sliding = 0,
        Absolute = 1,
        ResetOnUpdate = 2
    }
}
