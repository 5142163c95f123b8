/*
 * Sets how long the timed item store keeps an item before it expires.
 */
namespace Dorsabex.CommonDotnet.TimedItemStore
{
    public class TimedItemStoreOptions
    {
        public TimeSpan ItemLifetime { get; set; }
    }
}
