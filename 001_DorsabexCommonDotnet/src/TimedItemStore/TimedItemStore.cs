/*
 * Holds items under string keys for a limited time in a concurrent dictionary. Each item gets a
 * StoreItem whose CancellationTokenSource is set to cancel after ItemLifetime, and the registered
 * callback removes the entry when that happens. RemoveItem takes an entry out early and disposes
 * its source, which stops the timer. ItemLifetime is read at each AddItem, so an options change
 * affects only later adds.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Options;

namespace Dorsabex.CommonDotnet.TimedItemStore
{
    public sealed class TimedItemStore<TItem> : ITimedItemStore<TItem>, IDisposable
    {
        private readonly IOptionsMonitor<TimedItemStoreOptions> options;
        private readonly ConcurrentDictionary<string, StoreItem<TItem>> items = new ConcurrentDictionary<string, StoreItem<TItem>>();

        public TimedItemStore(
            IOptionsMonitor<TimedItemStoreOptions> options)
        {
            this.options = options;
        }
        
        public void AddItem(string key, TItem item)
        {
            ArgumentException.ThrowIfNullOrEmpty(key, nameof(key));

            var storeItem = new StoreItem<TItem>(item);
            // Fires after CancellationTokenSource.Cancel is called or reached item lifetime when CancellationTokenSource.CancelAfter is called.
            storeItem.CancellationTokenSource.Token.Register(() =>
            {
                // Removes the entry only if the key still maps to this same StoreItem, so a later
                // item added under that key is not removed. If RemoveItem already took the entry,
                // this does nothing and nothing is disposed twice.
                if(items.TryRemove(KeyValuePair.Create(key, storeItem)))
                {
                    storeItem.Dispose();
                }
            });

            // A duplicate key throws, and the existing item and its timer stay unchanged.
            if (!items.TryAdd(key, storeItem))
            {
                throw new InvalidOperationException($"Key '{key}' already in the store.");
            }
            // The timer starts only once the item is in the dictionary, so the callback always
            // finds an entry to remove.
            storeItem.CancellationTokenSource.CancelAfter(options.CurrentValue.ItemLifetime);
        }

        public TItem RemoveItem(string key)
        {
            if (!items.TryRemove(key, out StoreItem<TItem>? item))
            {
                throw new KeyNotFoundException($"Key '{key}' not found in the store.");
            }
            
            // Disposing the source also stops its pending timer, so the expiry callback does not
            // run for this item.
            item.Dispose();
            return item.Item;
        }

        public bool ContainsKey(string key)
        {
            return items.ContainsKey(key);
        }

        public void Dispose()
        {
            // Stops every pending expiry timer; the entries remain in the dictionary.
            foreach (var item in items.Values)
            {
                item.Dispose();
            }
        }
    }
}
