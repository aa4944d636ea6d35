using System;
using System.Collections.Generic;
using System.Threading;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// This class implements a refcounted dictionary for keeping a dictionary of items that need to be disposed
    /// but used across components.
    /// </summary>
    /// <typeparam name="TContained">The type of object you are putting in a dictionary. Must be IDisposable.</typeparam>
    /// <remarks>If you wish to have a static dictionary of TypeA's, use DictionaryOfRefCountedDisposableItems&lt;TypeA&gt;</remarks>
    /// <see cref="IRefCountedDisposable{T}"/>
    public static class DictionaryOfRefCountedDisposableItems<TContained> where TContained : IDisposable, IHasKey
    {
        /// <summary>
        /// Keyed by the caller's key, not Item.Key; Release removes by Item.Key, so the two must
        /// match or the entry is never removed.
        /// </summary>
        private static Dictionary<string, IRefCountedDisposable<TContained>> _dictionary = new Dictionary<string, IRefCountedDisposable<TContained>>();
        private static Object LockObject = new object();

        /// <summary>
        /// Private class to implement the refcounting semantics.
        /// </summary>
        private class RefCountedDisposable : IRefCountedDisposable<TContained>
        {
            private TContained _contained;
            /// <summary>
            /// Starts at 1 because creation counts as the first reference handed to the caller.
            /// </summary>
            private Int64 _refCount = 1;

            /// <summary>
            /// Set under the lock by the release that disposes the item, so a second release that
            /// also saw zero does not dispose it again.
            /// </summary>
            private bool _released;

            public RefCountedDisposable(TContained contained)
            {
                _contained = contained;
            }

            public Int64 AddRef()
            {
                return Interlocked.Increment(ref _refCount);
            }

            public Int64 Release()
            {
                var retval = Interlocked.Decrement(ref _refCount);

                // Reaching zero is checked again under the lock, since GetOrCreateItem may have
                // added a reference between the decrement and taking the lock.
                if(retval == 0)
                {
                    lock (LockObject)
                    {
                        retval = Interlocked.Read(ref _refCount);
                        if (retval != 0 || _released)
                        {
                            return retval;
                        }

                        _released = true;

                        // Removing before Dispose keeps GetOrCreateItem from handing out an item
                        // that is already being disposed.
                        // A unique item was never stored, so it must not remove the shared one.
                        if (_dictionary.TryGetValue(this._contained.Key, out var stored) && stored == this)
                        {
                            _dictionary.Remove(this._contained.Key);  // must remove before try to dispose
                        }
                    }
                    
                    // Dispose runs outside the lock so a slow dispose does not block other
                    // lookups.
                    _contained.Dispose();
                    
                }

                return retval;               
            }

            public TContained Item => _contained;
        }

        /// <summary>
        /// Returns the item of the specified key from the dictionary or creates it with the specified function and returns it.
        /// </summary>
        /// <param name="key">A unique identifier for this instance.</param>
        /// <param name="openUniqueItem"><see langword="true"/> to create an item that is not shared with, nor stored for, any other caller.</param>
        /// <param name="constructor">A function to construct the item to be placed in the dictionary. Only used if the item is not currently in the dictionary.</param>
        /// <returns>The component initialized from the key like the locator string from the management service, or a new one created using the specified function.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "This type is a static, generic. It makes sense to have a static generic public function.")]
        public static IRefCountedDisposable<TContained> GetOrCreateItem(string key, bool openUniqueItem, Func<TContained> constructor)
        {
            IRefCountedDisposable<TContained> retval = null;

            try
            {
                lock (LockObject)
                {
                    if (!openUniqueItem && _dictionary.TryGetValue(key, out retval))
                    {
                        retval.AddRef();
                        return retval;
                    }

                    // If the constructor throws, retval is still null and nothing is stored, so
                    // the catch releases nothing.
                    retval = new RefCountedDisposable(constructor());

                    // A new entry is returned with a count of 1, which the caller owns and must
                    // Release.
                    if (!openUniqueItem)
                    {
                        _dictionary[key] = retval;
                    }

                    return retval;
                }
            }
            catch
            {
                // Error! release any created objects that (may) have a reference
                // from this function since the caller will not.
                retval?.Release();
                throw;
            }
        }
    }
}
