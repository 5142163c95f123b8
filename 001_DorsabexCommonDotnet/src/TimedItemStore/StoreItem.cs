/*
 * Pairs a stored item with its own CancellationTokenSource, which drives that item's expiry.
 * Dispose releases only the source, never the item.
 */
namespace Dorsabex.CommonDotnet.TimedItemStore
{
    internal sealed class StoreItem<TItem> : IDisposable
    {
        public TItem Item { get; }
        public CancellationTokenSource CancellationTokenSource { get; }

        public StoreItem(TItem item)
        {
            Item = item;
            CancellationTokenSource = new CancellationTokenSource();
        }

        public void Dispose()
        {
            this.CancellationTokenSource.Dispose();
        }
    }
}
