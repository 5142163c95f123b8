/*
 * Declares a keyed store that holds items and hands them back on removal.
 */
namespace Dorsabex.CommonDotnet.TimedItemStore
{
    public interface ITimedItemStore<TItem>
    {
        void AddItem(string key, TItem item);
        TItem RemoveItem(string key);
    }
}
