// Stand-in for ExitGames.Client.Photon (the Photon client library under PUN): its Hashtable of custom
// properties and the DebugLevel of the peer's log.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Custom properties of players and rooms: a dictionary whose indexer answers null for a
    /// missing key instead of throwing.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }

    public enum DebugLevel : byte
    {
        ERROR = 1,
        ALL = 5
    }
}
