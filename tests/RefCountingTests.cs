using System;
using NationalInstruments.Skyline.TDMReader;
using Xunit;

namespace TDMReader.Tests
{
    public class RefCountingTests
    {
        private sealed class Item : IDisposable, IHasKey
        {
            public string Key { get; set; }
            public bool Disposed { get; private set; }
            public void Dispose() => Disposed = true;
        }

        [Fact]
        public void SharedItemIsDisposedAfterItsLastReleaseAndThenMadeAnew()
        {
            var first = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("shared", false, () => new Item { Key = "shared" });
            var second = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("shared", false, () => throw new InvalidOperationException("must be shared"));

            Assert.Same(first.Item, second.Item);
            first.Release();
            Assert.False(second.Item.Disposed);
            second.Release();
            Assert.True(first.Item.Disposed);

            var third = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("shared", false, () => new Item { Key = "shared" });
            Assert.NotSame(first.Item, third.Item);
            third.Release();
        }

        [Fact]
        public void UniqueItemIsNotSharedAndItsReleaseLeavesTheSharedOne()
        {
            var shared = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("file", false, () => new Item { Key = "file" });
            var unique = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("file", true, () => new Item { Key = "file" });

            Assert.NotSame(shared.Item, unique.Item);
            unique.Release();
            Assert.True(unique.Item.Disposed);

            var again = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("file", false, () => throw new InvalidOperationException("must be shared"));
            Assert.Same(shared.Item, again.Item);
            again.Release();
            shared.Release();
        }

        [Fact]
        public void FailingConstructorStoresNothing()
        {
            Assert.Throws<InvalidOperationException>(() => DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("broken", false, () => throw new InvalidOperationException()));

            var item = DictionaryOfRefCountedDisposableItems<Item>.GetOrCreateItem("broken", false, () => new Item { Key = "broken" });
            Assert.NotNull(item.Item);
            item.Release();
        }
    }
}
