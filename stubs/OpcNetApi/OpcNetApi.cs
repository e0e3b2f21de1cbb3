// Stand-in for the OPC Foundation's OPC .NET API (OpcNetApi.dll, namespaces Opc and Opc.Da), which no
// package registry serves. Only the members SYRALIX calls, over an in-memory OPC DA server that stands in
// for the OpcDbGateway's: its address space is read from OpcServerItems.txt beside this assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Opc
{
    /// <summary>
    /// Only Scheme and Path are parsed, with no HostName or Port as the real Opc.URL has. ToString
    /// gives back the string exactly as it was passed.
    /// </summary>
    public class URL
    {
        public URL(string url)
        {
            int i = url.IndexOf("://", StringComparison.Ordinal);
            Scheme = i < 0 ? "" : url.Substring(0, i);
            string rest = url.Substring(i < 0 ? 0 : i + 3);
            int slash = rest.IndexOf('/');
            Path = slash < 0 ? "" : rest.Substring(slash + 1);
            text = url;
        }

        public string Scheme { get; private set; }
        public string Path { get; private set; }
        public override string ToString() { return text; }
        readonly string text;
    }

    public struct ResultID
    {
        public static readonly ResultID S_OK = new ResultID("S_OK", false);
        public static readonly ResultID E_FAIL = new ResultID("E_FAIL", true);
        public static readonly ResultID E_UNKNOWN_ITEM_NAME = new ResultID("E_UNKNOWN_ITEM_NAME", true);
        public static readonly ResultID E_READONLY = new ResultID("E_READONLY", true);
        public static readonly ResultID E_BADTYPE = new ResultID("E_BADTYPE", true);

        ResultID(string name, bool failed) { this.name = name; this.failed = failed; }
        public bool Failed() { return failed; }
        public bool Succeeded() { return !failed; }
        public override string ToString() { return name; }
        readonly string name;
        readonly bool failed;
    }

    public class ItemIdentifier
    {
        public ItemIdentifier() { }
        public ItemIdentifier(string itemName) { ItemName = itemName; }
        public ItemIdentifier(string itemPath, string itemName) { ItemPath = itemPath; ItemName = itemName; }
        public string ItemName { get; set; }
        public string ItemPath { get; set; }
        public object ClientHandle { get; set; }
        public object ServerHandle { get; set; }
    }

    public class IdentifiedResult : ItemIdentifier
    {
        public IdentifiedResult(string itemName, ResultID resultID) : base(itemName) { ResultID = resultID; }
        public ResultID ResultID { get; set; }
    }

    public class Server
    {
        public URL Url { get; set; }
        public string Name { get { return Url == null ? null : Url.Path; } }
        public bool IsConnected { get; protected set; }
    }
}

namespace Opc.Da
{
    public enum serverState { running = 1, failed, noConfig, suspended, test, commFault }
    public enum browseFilter { all, branch, item }
    public enum accessRights { readable = 1, writable, readWritable }

    public class ServerStatus
    {
        public serverState ServerState { get; set; }
    }

    public struct Quality
    {
        public static readonly Quality Good = new Quality("good");
        public static readonly Quality Bad = new Quality("bad");
        Quality(string name) { this.name = name; }
        public override string ToString() { return name; }
        readonly string name;
    }

    public class PropertyID
    {
        internal PropertyID(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public static class Property
    {
        public static readonly PropertyID DATATYPE = new PropertyID("dataType");
        public static readonly PropertyID VALUE = new PropertyID("value");
        public static readonly PropertyID QUALITY = new PropertyID("quality");
        public static readonly PropertyID TIMESTAMP = new PropertyID("timestamp");
        public static readonly PropertyID ACCESSRIGHTS = new PropertyID("accessRights");
    }

    public class ItemProperty
    {
        public PropertyID ID { get; set; }
        public object Value { get; set; }
        public ResultID ResultID { get; set; }
    }

    public class BrowseFilters
    {
        public browseFilter BrowseFilter { get; set; }
        public PropertyID[] PropertyIDs { get; set; }
        public bool ReturnPropertyValues { get; set; }
        public bool ReturnAllProperties { get; set; }
    }

    public class BrowsePosition { }

    public class BrowseElement
    {
        public string Name { get; set; }
        public string ItemName { get; set; }
        public string ItemPath { get; set; }
        public bool HasChildren { get; set; }
        public ItemProperty[] Properties { get; set; }
    }

    public class Item : ItemIdentifier
    {
        public Item() { }
        public Item(ItemIdentifier item) : base(item.ItemPath, item.ItemName) { }
        public bool Active { get; set; }
        public bool ActiveSpecified { get; set; }
    }

    public class ItemResult : Item
    {
        public ResultID ResultID { get; set; }
    }

    public class ItemValue : ItemIdentifier
    {
        public ItemValue() { }
        public ItemValue(string itemName) : base(itemName) { }
        public object Value { get; set; }
        public Quality Quality { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class ItemValueResult : ItemValue
    {
        public ResultID ResultID { get; set; }
    }

    public class SubscriptionState
    {
        public bool Active { get; set; }
        public int UpdateRate { get; set; }
        public float Deadband { get; set; }
    }

    public delegate void DataChangedEventHandler(object subscriptionHandle, object requestHandle, ItemValueResult[] values);

    public class Subscription
    {
        internal Subscription(Server server, SubscriptionState state)
        {
            this.server = server;
            State = new SubscriptionState { Active = state.Active, UpdateRate = state.UpdateRate, Deadband = state.Deadband };
        }

        public event DataChangedEventHandler DataChanged;
        public SubscriptionState State { get; private set; }
        public Server Server { get { return server; } }
        public Item[] Items { get { lock (items) return items.ToArray(); } }

        public ItemResult[] AddItems(Item[] toAdd)
        {
            var results = new List<ItemResult>();
            foreach (Item item in toAdd)
            {
                bool known = server.Space.ContainsKey(item.ItemName ?? "");
                var result = new ItemResult { ItemName = item.ItemName, ItemPath = item.ItemPath, ClientHandle = item.ClientHandle, Active = item.Active,
                    ServerHandle = known ? item.ItemName : null, ResultID = known ? ResultID.S_OK : ResultID.E_UNKNOWN_ITEM_NAME };
                if (known)
                    lock (items) items.Add(result);
                results.Add(result);
            }
            return results.ToArray();
        }

        public IdentifiedResult[] RemoveItems(ItemIdentifier[] toRemove)
        {
            lock (items)
                return toRemove.Select(id => new IdentifiedResult(id.ItemName,
                    items.RemoveAll(i => i.ItemName == id.ItemName) > 0 ? ResultID.S_OK : ResultID.E_UNKNOWN_ITEM_NAME)).ToArray();
        }

        public void SetEnabled(bool enabled) { this.enabled = enabled; }

        // Called by the server after a value has changed: a subscribed item is reported to the handlers.
        internal void OnValueChanged(ItemValueResult value)
        {
            DataChangedEventHandler handler = DataChanged;
            // The real subscription reports changes asynchronously at its UpdateRate and applies
            // its Deadband. Here both are ignored, and each successful Write calls the handlers at
            // once, on the writing thread.
            if (!enabled || !State.Active || handler == null)
                return;
            Item item;
            lock (items) item = items.FirstOrDefault(i => i.ItemName == value.ItemName && i.Active);
            if (item == null)
                return;
            value.ClientHandle = item.ClientHandle;
            value.ServerHandle = item.ServerHandle;
            try
            {
                // The subscription handle is passed as null, unlike the real API, which passes the
                // subscription's client handle.
                handler(null, null, new[] { value });
            }
            catch (Exception e)
            {
                // A client's failing handler must not bring the server down.
                Console.WriteLine(e.Message);
            }
        }

        internal Server server;
        bool enabled = true;
        readonly List<Item> items = new List<Item>();
    }

    public class Server : Opc.Server
    {
        // One address space a server URL, shared by every connection to it, as the gateway's own is.
        static readonly Dictionary<string, Dictionary<string, Tag>> spaces = new Dictionary<string, Dictionary<string, Tag>>();

        internal class Tag
        {
            public Type Type;
            public accessRights Access;
            public object Value;
            public DateTime Time;
        }

        internal Dictionary<string, Tag> Space
        {
            get
            {
                if (!IsConnected)
                    throw new InvalidOperationException("The server is not connected.");
                return space;
            }
        }

        public List<Subscription> Subscriptions { get { return subscriptions; } }

        /// <summary>
        /// Where the real Connect reaches a remote server, this one only loads OpcServerItems.txt
        /// into memory on the first Connect for a URL string. Later servers with the same URL share
        /// that dictionary and its values.
        /// </summary>
        public virtual void Connect()
        {
            if (Url == null)
                throw new InvalidOperationException("No server URL.");
            lock (spaces)
            {
                if (!spaces.TryGetValue(Url.ToString(), out space))
                    spaces[Url.ToString()] = space = LoadItems();
            }
            IsConnected = true;
        }

        public virtual void Disconnect()
        {
            IsConnected = false;
        }

        // OpcServerItems.txt: one item a line, "item id<TAB>type<TAB>access rights<TAB>first value"; branches are the dotted parts of the id.
        static Dictionary<string, Tag> LoadItems()
        {
            string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Server).Assembly.CodeBase).LocalPath), "OpcServerItems.txt");
            var result = new Dictionary<string, Tag>();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split('\t');
                Type type = Type.GetType("System." + f[1], true);
                result[f[0]] = new Tag { Type = type, Access = (accessRights)Enum.Parse(typeof(accessRights), f[2]),
                    Value = Convert.ChangeType(f.Length > 3 ? f[3] : "", type, CultureInfo.InvariantCulture), Time = DateTime.Now };
            }
            return result;
        }

        public ServerStatus GetStatus()
        {
            return new ServerStatus { ServerState = IsConnected ? serverState.running : serverState.commFault };
        }

        /// <summary>
        /// The position is always null, and every matching element comes back in one call, with no
        /// continuation point or element limit as a real server may use.
        /// </summary>
        public BrowseElement[] Browse(ItemIdentifier itemID, BrowseFilters filters, out BrowsePosition position)
        {
            position = null;
            string branch = itemID == null || itemID.ItemName == null ? "" : itemID.ItemName;
            string prefix = branch.Length == 0 ? "" : branch + ".";
            var elements = new List<BrowseElement>();
            var seen = new HashSet<string>();
            foreach (KeyValuePair<string, Tag> tag in Space.OrderBy(t => t.Key, StringComparer.Ordinal))
            {
                if (!tag.Key.StartsWith(prefix, StringComparison.Ordinal))
                    continue;
                string rest = tag.Key.Substring(prefix.Length);
                int dot = rest.IndexOf('.');
                bool isBranch = dot >= 0;
                string name = isBranch ? rest.Substring(0, dot) : rest;
                if (!seen.Add(name) || (filters.BrowseFilter == browseFilter.branch && !isBranch) || (filters.BrowseFilter == browseFilter.item && isBranch))
                    continue;
                var element = new BrowseElement { Name = name, ItemName = prefix + name, ItemPath = "", HasChildren = isBranch };
                if (!isBranch && filters.ReturnPropertyValues && filters.PropertyIDs != null)
                    element.Properties = filters.PropertyIDs.Select(id => new ItemProperty { ID = id, Value = GetProperty(tag.Value, id), ResultID = ResultID.S_OK }).ToArray();
                else
                    element.Properties = new ItemProperty[0];
                elements.Add(element);
            }
            return elements.ToArray();
        }

        static object GetProperty(Tag tag, PropertyID id)
        {
            lock (tag)
            {
                if (id == Property.VALUE) return tag.Value;
                if (id == Property.DATATYPE) return tag.Type;
                // Quality is fixed at good, whereas a real server reports each item's own quality.
                if (id == Property.QUALITY) return Quality.Good;
                if (id == Property.TIMESTAMP) return tag.Time;
                if (id == Property.ACCESSRIGHTS) return tag.Access;
            }
            return null;
        }

        public ItemValueResult[] Read(Item[] items)
        {
            return items.Select(item => Read(item.ItemName)).ToArray();
        }

        ItemValueResult Read(string itemName)
        {
            Tag tag;
            if (!Space.TryGetValue(itemName ?? "", out tag))
                return new ItemValueResult { ItemName = itemName, Quality = Quality.Bad, ResultID = ResultID.E_UNKNOWN_ITEM_NAME };
            lock (tag)
                return new ItemValueResult { ItemName = itemName, ItemPath = "", Value = tag.Value, Quality = Quality.Good, Timestamp = tag.Time, ResultID = ResultID.S_OK };
        }

        public IdentifiedResult[] Write(ItemValue[] values)
        {
            var results = new List<IdentifiedResult>();
            foreach (ItemValue value in values)
            {
                Tag tag;
                ResultID result = ResultID.S_OK;
                if (!Space.TryGetValue(value.ItemName ?? "", out tag))
                    result = ResultID.E_UNKNOWN_ITEM_NAME;
                else if (tag.Access == accessRights.readable)
                    result = ResultID.E_READONLY;
                else
                {
                    try
                    {
                        object converted = Convert.ChangeType(value.Value, tag.Type, CultureInfo.InvariantCulture);
                        lock (tag)
                        {
                            tag.Value = converted;
                            tag.Time = DateTime.Now;
                        }
                    }
                    catch (Exception)
                    {
                        result = ResultID.E_BADTYPE;
                    }
                }
                results.Add(new IdentifiedResult(value.ItemName, result));
                Subscription[] subscribed;
                lock (subscriptions) subscribed = subscriptions.ToArray();
                if (result.Succeeded())
                    foreach (Subscription subscription in subscribed)
                        subscription.OnValueChanged(Read(value.ItemName));
            }
            return results.ToArray();
        }

        public Subscription CreateSubscription(SubscriptionState state)
        {
            var subscription = new Subscription(this, state);
            lock (subscriptions) subscriptions.Add(subscription);
            return subscription;
        }

        public void CancelSubscription(Subscription subscription)
        {
            lock (subscriptions) subscriptions.Remove(subscription);
            subscription.server = null;
        }

        Dictionary<string, Tag> space;
        readonly List<Subscription> subscriptions = new List<Subscription>();
    }
}
