/*
 * Exercises the shared, reference-counted item store through a small disposable item that counts
 * its Dispose calls. Items under the same key are shared unless asked for as unique; the last
 * Release disposes the item, and a later request under that key builds a new one. The tests also
 * cover a Release that races a reacquire on another thread, and a factory that throws.
 */
using System;
using System.Threading;
using NationalInstruments.Skyline.TDMReader;
using Xunit;

namespace TDMReader.Tests
{
    public class RefCountingTests
    {
        /// <summary>
        /// Dispose only counts calls, so a test can tell a single disposal from a double one.
        /// </summary>
        private sealed class Item : IDisposable, IHasKey
        {
            public string Key { get; set; }
            public bool Disposed => DisposeCount > 0;
            public int DisposeCount { get; private set; }
            public void Dispose() => DisposeCount++;
        }

        [Fact]
        public void SharedItemIsDisposedAfterItsLastReleaseAndThenMadeAnew()
        {
            var first = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("shared", false, () => new Item { Key = "shared" });
            // This factory throws, so the test fails if the second request builds a new item
            // instead of reusing the first.
            var second = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("shared", false, () => throw new InvalidOperationException("must be shared"));

            Assert.Same(first.Item, second.Item);
            first.Release();
            // One reference is still held by second, so the item must stay undisposed.
            Assert.False(second.Item.Disposed);
            second.Release();
            // The count dropped to zero with second's release, so the shared item is disposed now.
            Assert.True(first.Item.Disposed);

            // After the last release the key no longer holds an item, so the factory runs again
            // and yields a new instance.
            var third = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("shared", false, () => new Item { Key = "shared" });
            Assert.NotSame(first.Item, third.Item);
            third.Release();
        }

        [Fact]
        public void UniqueItemIsNotSharedAndItsReleaseLeavesTheSharedOne()
        {
            var shared = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("file", false, () => new Item { Key = "file" });
            // Passing true asks for a unique item: it is built even though "file" is already held,
            // and it is kept apart from the shared one.
            var unique = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("file", true, () => new Item { Key = "file" });

            Assert.NotSame(shared.Item, unique.Item);
            unique.Release();
            Assert.True(unique.Item.Disposed);

            // Releasing the unique item must leave the shared entry in place; the throwing factory
            // proves that it is reused.
            var again = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("file", false, () => throw new InvalidOperationException("must be shared"));
            Assert.Same(shared.Item, again.Item);
            again.Release();
            shared.Release();
        }

        /// <summary>
        /// A release that reached zero waits for the lock, which a constructor holds; meanwhile that
        /// thread takes the item again and releases it, disposing it. The waiting release must not
        /// dispose it a second time.
        /// </summary>
        [Fact]
        public void ReleaseRacingAReacquireDisposesOnce()
        {
            var item = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("raced", false, () => new Item { Key = "raced" });
            var release = new Thread(() => item.Release());
            // According to the summary, this factory runs while the store's lock is held, which
            // gives the release thread a lock to wait on.
            DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("holder", true, () =>
            {
                release.Start();
                // The spin waits until the release thread is blocked; WaitSleepJoin is taken as
                // the sign that it waits for the lock.
                while ((release.ThreadState & ThreadState.WaitSleepJoin) == 0)
                {
                    Thread.Yield();
                }

                // While the first release is blocked, this thread takes the item again and
                // releases it; this release disposes the item once.
                DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("raced", false, () => throw new InvalidOperationException("must be shared")).Release();
                return new Item { Key = "holder" };
            }).Release();
            // Join lets the blocked release finish before the count is checked.
            release.Join();

            // Exactly one disposal: the late release must notice the reacquire and must not
            // dispose the item again.
            Assert.Equal(1, item.Item.DisposeCount);
        }

        [Fact]
        public void FailingConstructorStoresNothing()
        {
            // The factory's exception reaches the caller.
            Assert.Throws<InvalidOperationException>(() => DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("broken", false, () => throw new InvalidOperationException()));

            // A factory that works on the next call shows that the failed attempt left nothing
            // under the key.
            var item = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("broken", false, () => new Item { Key = "broken" });
            Assert.NotNull(item.Item);
            item.Release();
        }
    }
}
