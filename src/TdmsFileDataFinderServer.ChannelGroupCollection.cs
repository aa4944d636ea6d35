/*
 * Lists the channel groups under the server's root element, fetching them lazily on first use. On
 * first access, the file helper returns the group elements of the server's _rootId. Each element
 * dictionary is wrapped in a ChannelGroup and the list is cached for this instance. Every public
 * member calls Populate before touching the list, so the member called first triggers the fetch.
 */
using NationalInstruments.TDMReader.DataNavigatorServiceHttpApi;
using Ods;
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Tdms;

namespace NationalInstruments.Skyline.TDMReader
{
    public partial class TdmsFileDataFinderServer
    {
        /// <summary>
        /// Created only by GetChannelGroups after the server's Populate has set _rootId, which
        /// Populate here depends on.
        /// </summary>
        private class ChannelGroupCollection : IReadOnlyList<ITdmChannelGroup>, ITdmChannelGroupCollection
        {
            TdmsFileDataFinderServer _server;

            public ChannelGroupCollection(TdmsFileDataFinderServer server)
            {
                this._server = server;
            }

            /// <summary>
            /// Null until the first Populate; later changes on the server are not seen by this
            /// instance, but GetChannelGroups returns a fresh instance on each call.
            /// </summary>
            private List<ITdmChannelGroup> _groups;

            private void Populate()
            {
                // The null check makes Populate run its fetch at most once per instance.
                if (_groups != null)
                    return;
                _groups = new List<ITdmChannelGroup>();
                foreach (var element in _server._fileHelper.GetGroups(_server._rootId))
                {
                    var id = GetId(element);
                    _groups.Add(new ChannelGroup(_server, element));
                }
            }

            public int Count
            {
                get
                {
                    Populate();
                    return _groups.Count;
                }
            }

            public ITdmChannelGroup this[int index]
            {
                get
                {
                    Populate();
                    return _groups[index];
                }
            }

            public IEnumerator<ITdmChannelGroup> GetEnumerator()
            {
                Populate();
                return _groups.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                Populate();
                return _groups.GetEnumerator();
            }

            /// <summary>
            /// Enumerating through this runs Populate, then does a linear, case-sensitive ordinal
            /// search; the first match wins among duplicates and null is returned when no group
            /// matches.
            /// </summary>
            public ITdmChannelGroup this[string name] => this.Where(x => string.Equals(name, x.Name, StringComparison.Ordinal)).FirstOrDefault();
        }
    }
}
