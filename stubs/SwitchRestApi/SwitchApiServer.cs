// Stand-in for the switch's REST management API, which can't be had here. It serves the XML
// documents of a data folder laid out as XMLDummyCiscoConnection reads it (resource + ".url"),
// keeps changes in memory only, and asks for one user name and password by Basic authentication.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace SwitchRestApi
{
    public sealed class SwitchApiServer : IDisposable
    {
        const string VmNetworks = "api/n1k/hyper-v/vm-network";
        const string Segments = "api/n1k/network-segment";
        const string IpPools = "api/n1k/ip-pool-template";

        readonly Dictionary<string, XDocument> documents = new Dictionary<string, XDocument>();
        readonly HttpListener listener = new HttpListener();
        readonly string expectedAuthorization;

        public SwitchApiServer(string dataFolder, int port, string user, string password)
        {
            foreach (string file in Directory.GetFiles(dataFolder, "*.url", SearchOption.AllDirectories))
            {
                string resource = Path.GetRelativePath(dataFolder, file).Replace(Path.DirectorySeparatorChar, '/');
                documents[resource.Substring(0, resource.Length - ".url".Length)] = XDocument.Load(file);
            }
            expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            listener.Close();
        }

        void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
            {
                return;
            }
            using (HttpListenerResponse response = context.Response)
            {
                int status;
                string body;
                lock (documents)
                {
                    (status, body) = Handle(context.Request);
                }
                response.StatusCode = status;
                if (status == 401)
                {
                    // The client asks again with its credentials, on a new connection.
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"switch\"");
                    response.KeepAlive = false;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = "application/xml";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        (int, string) Handle(HttpListenerRequest request)
        {
            if (request.Headers["Authorization"] != expectedAuthorization)
            {
                return (401, "Unauthorized");
            }
            string resource = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            switch (request.HttpMethod)
            {
                case "GET":
                    return documents.TryGetValue(resource, out XDocument document) ? (200, document.ToString()) : (404, "Not found");
                case "POST":
                    using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                    using (JsonDocument json = JsonDocument.Parse(reader.ReadToEnd()))
                    {
                        if (resource == VmNetworks)
                        {
                            return (200, AddVmNetwork(json.RootElement).ToString());
                        }
                        if (resource == Segments)
                        {
                            return (200, AddSegment(Text(json.RootElement, "name"), Text(json.RootElement, "vmNetwork"), json.RootElement).ToString());
                        }
                    }
                    return (404, "Not found");
                case "DELETE":
                    XElement segment = resource.StartsWith(Segments + "/") ? Find(Segments, resource.Substring(Segments.Length + 1)) : null;
                    if (segment == null)
                    {
                        return (404, "Not found");
                    }
                    segment.Parent.Remove();
                    return (200, "Deleted");
                default:
                    return (405, "Method not allowed");
            }
        }

        /// <summary>
        /// Adds the VM network and, when no segment of that name exists yet, its segment.
        /// </summary>
        XElement AddVmNetwork(JsonElement body)
        {
            string name = Text(body, "name");
            string segmentName = Text(body, "networkSegment");
            XElement network = Add(VmNetworks, name,
                new XElement("id", Guid.NewGuid()),
                new XElement("name", name),
                new XElement("networkSegmentPool", Text(body, "networkSegmentPool")),
                new XElement("networkSegment", segmentName));
            if (segmentName != null && Find(Segments, segmentName) == null)
            {
                AddSegment(segmentName, name, body);
            }
            return network;
        }

        /// <summary>
        /// Adds a segment linked to the named VM network; its pool, port count and IPv4 pool come
        /// from the request body. An IPv4 pool whose name is new is added as a template too.
        /// </summary>
        XElement AddSegment(string name, string vmNetworkName, JsonElement body)
        {
            var properties = new List<XElement>
            {
                new XElement("id", Guid.NewGuid()),
                new XElement("name", name),
                new XElement("networkSegmentPool", Text(body, "networkSegmentPool")),
                new XElement("vmNetwork", vmNetworkName),
                new XElement("vmNetworkId", Find(VmNetworks, vmNetworkName)?.Element("id")?.Value)
            };
            if (Text(body, "maxNumberOfPorts") != null)
            {
                properties.Add(new XElement("maxNumberOfPorts", Text(body, "maxNumberOfPorts")));
            }
            if (body.TryGetProperty("ipV4Pool", out JsonElement pool))
            {
                string poolName = Text(pool, "name");
                properties.Add(new XElement("ipPoolName", poolName));
                properties.Add(new XElement("ipPoolId", Guid.NewGuid()));
                if (Find(IpPools, poolName) == null)
                {
                    // A key sent twice counts once, with its last value.
                    Add(IpPools, poolName,
                        new XElement("dhcp", false),
                        pool.EnumerateObject().GroupBy(p => p.Name).Select(g => new XElement(g.Key, g.Last().Value.ToString())));
                }
            }
            return Add(Segments, name, properties);
        }

        static string Text(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out JsonElement value) && value.ValueKind != JsonValueKind.Null ? value.ToString() : null;
        }

        /// <summary>
        /// The properties element of the named instance of a set, or null.
        /// </summary>
        XElement Find(string resource, string name)
        {
            return documents[resource].Root.Elements("instance")
                .Select(i => i.Element("properties"))
                .FirstOrDefault(p => p?.Element("name")?.Value == name);
        }

        XElement Add(string resource, string name, params object[] properties)
        {
            var instance = new XElement("instance",
                new XAttribute("name", name ?? ""),
                new XAttribute("url", "/" + resource + "/" + name),
                new XElement("properties", properties));
            documents[resource].Root.Add(instance);
            return instance;
        }
    }
}
