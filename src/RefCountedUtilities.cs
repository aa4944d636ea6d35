using System;
using System.Collections.Generic;

namespace NationalInstruments.Skyline.TDMReader
{
    public static class RefCountedUtilities
    {
        /// <summary>
        /// Runs the action with a list that the items it opens are added to, then releases each of them.
        /// </summary>
        public static void ManageRefCountedFiles(Action<List<IUnknown>> action)
        {
            var items = new List<IUnknown>();
            try
            {
                action(items);
            }
            finally
            {
                lock (items)
                {
                    foreach (IUnknown item in items)
                    {
                        item.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the item and adds it to the list; safe to call from parallel bodies sharing the list.
        /// </summary>
        public static IRefCountedDisposable<T> CreateAndAddRefCountedDisposableItemToList<T>(this List<IUnknown> items, Func<IRefCountedDisposable<T>> create)
        {
            IRefCountedDisposable<T> item = create();
            lock (items)
            {
                items.Add(item);
            }
            return item;
        }
    }
}
