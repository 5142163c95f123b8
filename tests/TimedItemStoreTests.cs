/*
 * Builds a TimedItemStore of strings from an IOptionsMonitor taken from a small service
 * collection. It checks that an added item comes back once and its key is then gone. It checks
 * that a key already present, or an empty key, is refused. It checks that an item left past its
 * lifetime can no longer be removed.
 */
using Dorsabex.CommonDotnet.TimedItemStore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Dorsabex.Tests;

public class TimedItemStoreTests
{
    /// <summary>
    /// The options come through IOptionsMonitor, which is what the store's constructor takes;
    /// Configure sets the lifetime each test needs.
    /// </summary>
    private static TimedItemStore<string> CreateStore(TimeSpan itemLifetime) =>
        new(new ServiceCollection()
            .Configure<TimedItemStoreOptions>(o => o.ItemLifetime = itemLifetime)
            .BuildServiceProvider()
            .GetRequiredService<IOptionsMonitor<TimedItemStoreOptions>>());

    [Fact]
    public void AddedItemComesBackOnce()
    {
        using var store = CreateStore(TimeSpan.FromMinutes(1));
        store.AddItem("key", "item");

        Assert.Equal("item", store.RemoveItem("key"));
        // RemoveItem takes the item out, so a second call with the same key finds nothing.
        Assert.Throws<KeyNotFoundException>(() => store.RemoveItem("key"));
    }

    [Fact]
    public async Task ExpiredDuplicateAndEmptyKeysAreRefused()
    {
        using var store = CreateStore(TimeSpan.FromMilliseconds(50));
        store.AddItem("key", "item");
        Assert.Throws<InvalidOperationException>(() => store.AddItem("key", "other"));
        // ThrowsAny accepts ArgumentException or any type derived from it.
        Assert.ThrowsAny<ArgumentException>(() => store.AddItem("", "item"));

        // Waits ten times the 50 ms lifetime before checking, so the item is well past expiry.
        await Task.Delay(500);
        Assert.Throws<KeyNotFoundException>(() => store.RemoveItem("key"));
    }
}
