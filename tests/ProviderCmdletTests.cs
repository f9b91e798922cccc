/*
 * Drives the provider's cmdlets through the PowerShell SDK against SwitchApiServer on a loopback
 * port picked as each test starts. The constructor starts the server from the data folder beside
 * the test binaries and imports the provider module into this instance's PowerShell object; xUnit
 * makes a new instance per test, so each test gets a fresh server whose in-memory changes end with
 * it. Run builds and invokes one command at a time, Get unwraps its output to a typed array, and
 * Fails expects the cmdlet to throw. Most tests first open a connection with the credential the
 * server was started with.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Sockets;
using System.Security;
using Microsoft.SystemCenter.DataCenterManager;
using Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex;
using SwitchRestApi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the provider's cmdlets through the PowerShell SDK, with the module imported as the
    /// management server imports it, against a stand-in switch on a free loopback port.
    /// </summary>
    public class ProviderCmdletTests : IDisposable
    {
        /// <summary>
        /// Ends with a directory separator; the same string is the ConnectionString of the
        /// file-backed connection in the last test.
        /// </summary>
        static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data") + Path.DirectorySeparatorChar;
        /// <summary>
        /// Ids that the data folder's documents give to the items these tests look up.
        /// </summary>
        const string SwitchId = "9261fcd4-029f-4b99-a9ca-346ad24a9f77";
        const string PoolWebId = "2bff50cd-fa65-4f08-b581-7cefbb0af600";
        const string SegmentWebId = "1a69c0fc-3948-4712-aeb7-b1be0aeb9ff2";
        const string SegmentDbId = "860d389d-1ad7-4801-87dc-6d573e103938";
        const string StaticPoolId = "5c7fefe5-99f9-4142-8425-2f2abe40565e";
        const string VmNetWebId = "f139c88e-925b-4494-9b75-2e9433097894";

        readonly int port;
        readonly SwitchApiServer server;
        readonly PowerShell ps = PowerShell.Create();

        public ProviderCmdletTests()
        {
            // Binding to port 0 lets the system pick a free loopback port; the probe is stopped
            // again so that the server can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new SwitchApiServer(Data, port, "admin", "secret");
            server.Start();
            // Import-Module gets the path of the provider assembly, found through one of its
            // cmdlet types; the command stays queued on ps, which is why Run clears Commands
            // first.
            ps.AddCommand("Import-Module").AddParameter("Name", typeof(OpenCiscoVSEMConnection).Assembly.Location).Invoke();
        }

        public void Dispose()
        {
            ps.Dispose();
            server.Dispose();
        }

        Collection<PSObject> Run(string command, params (string Name, object Value)[] parameters)
        {
            // Without Clear, AddCommand would append to the commands already queued, such as the
            // Import-Module, and run them all as one pipeline.
            ps.Commands.Clear();
            ps.AddCommand(command);
            foreach (var (name, value) in parameters)
            {
                ps.AddParameter(name, value);
            }
            return ps.Invoke();
        }

        T[] Get<T>(string command, params (string Name, object Value)[] parameters)
        {
            // BaseObject strips the PSObject wrapper; the cast throws if the cmdlet wrote anything
            // other than a T.
            return Run(command, parameters).Select(o => (T)o.BaseObject).ToArray();
        }

        T Fails<T>(string command, params (string Name, object Value)[] parameters) where T : Exception
        {
            // PowerShell wraps an exception thrown inside a cmdlet in CmdletInvocationException;
            // IsType then needs the inner exception to be exactly T, so a subclass of T fails the
            // test.
            var ex = Assert.Throws<CmdletInvocationException>(() => Run(command, parameters));
            return Assert.IsType<T>(ex.InnerException);
        }

        ConnectionParams Params(string password)
        {
            // PSCredential needs a SecureString, filled here one character at a time.
            var secure = new SecureString();
            foreach (char c in password)
            {
                secure.AppendChar(c);
            }
            // No trailing slash; OpenChecksTheApiAndLogs adds one to try the other form.
            return new ConnectionParams { ConnectionString = "http://127.0.0.1:" + port, Credential = new PSCredential("admin", secure) };
        }

        CiscoConnection Open()
        {
            return Get<CiscoConnection>("Open-Cisco.VSEMConnection", ("ConnectionParams", Params("secret"))).Single();
        }

        [Fact]
        public void OpenChecksTheApiAndLogs()
        {
            CiscoConnection connection = Open();

            Assert.Equal(ConnectionState.Connected, connection.ConnectionState);
            string log = Path.Combine(Path.GetTempPath(), "CiscoProvider", "127.0.0.1_" + port + ".txt");
            Assert.Contains("Created CiscoConnection", File.ReadAllText(log));

            ConnectionParams withPath = Params("secret");
            withPath.ConnectionString += "/";
            Assert.Single(Get<CiscoConnection>("Open-Cisco.VSEMConnection", ("ConnectionParams", withPath)));
            Assert.Contains("Created CiscoConnection", File.ReadAllText(Path.Combine(Path.GetDirectoryName(log), "127.0.0.1_" + port + "_.txt")));
        }

        [Fact]
        public void OpenWithoutTheRightCredentialIsAccessDenied()
        {
            // A wrong password and no credential at all must both be refused with access denied,
            // not some other error.
            Fails<VSEMAccessDeniedException>("Open-Cisco.VSEMConnection", ("ConnectionParams", Params("wrong")));
            var noCredential = new ConnectionParams { ConnectionString = "http://127.0.0.1:" + port };
            Fails<VSEMAccessDeniedException>("Open-Cisco.VSEMConnection", ("ConnectionParams", noCredential));
        }

        [Fact]
        public void CloseMarksTheConnectionDisconnectedAndPassesItOn()
        {
            CiscoConnection connection = Open();

            CiscoConnection closed = Get<CiscoConnection>("Close-Cisco.VSEMConnection", ("Connection", connection)).Single();

            // Close writes out the very object it was given, now marked disconnected.
            Assert.Same(connection, closed);
            Assert.Equal(ConnectionState.Disconnected, closed.ConnectionState);
        }

        [Fact]
        public void RetrieveSystemInfo()
        {
            VSEMSystemInfo info = Get<VSEMSystemInfo>("Retrieve-Cisco.VSEMSystemInfo", ("Connection", Open())).Single();

            // Version 5.2 and the single switch extension id come from the data folder.
            Assert.Equal(new Version(5, 2), info.Version);
            Assert.Equal(new[] { Guid.Parse(SwitchId) }, info.SwitchExtensionInfoIds);
        }

        /// <summary>
        /// Each row gives a retrieve cmdlet, an id it knows and how many items it lists without ID:
        /// 1 for SwitchExtensionInfo, 2 for the rest.
        /// </summary>
        [Theory]
        [InlineData("Retrieve-Cisco.VSEMSwitchExtensionInfo", SwitchId, 1)]
        [InlineData("Retrieve-Cisco.VSEMFabricNetworkDefinition", PoolWebId, 2)]
        [InlineData("Retrieve-Cisco.VSEMVmNetworkDefinition", SegmentWebId, 2)]
        [InlineData("Retrieve-Cisco.VSEMIPAddressPool", StaticPoolId, 2)]
        [InlineData("Retrieve-Cisco.VSEMUplinkPortProfile", "2218f580-9f8d-4461-bbce-f99ab1dbb267", 2)]
        [InlineData("Retrieve-Cisco.VSEMVirtualPortProfile", "955dc9ef-3dc0-47a0-947e-876a2b723fac", 2)]
        [InlineData("Retrieve-Cisco.VSEMVmNetwork", VmNetWebId, 2)]
        public void RetrieveAllOrOneById(string cmdlet, string id, int count)
        {
            CiscoConnection connection = Open();

            Assert.Equal(count, Run(cmdlet, ("Connection", connection)).Count);
            // With ID exactly one item comes back and its Id matches; a fresh GUID matches nothing
            // and must give VSEMArgumentException with this exact message.
            PSObject one = Run(cmdlet, ("Connection", connection), ("ID", Guid.Parse(id))).Single();
            Assert.Equal(Guid.Parse(id), one.Properties["Id"].Value);
            var ex = Fails<VSEMArgumentException>(cmdlet, ("Connection", connection), ("ID", Guid.NewGuid()));
            Assert.Equal("Unrecognized id is passed", ex.Message);
        }

        [Fact]
        public void RetrievedItemsAreJoinedAsTheSwitchLinksThem()
        {
            CiscoConnection connection = Open();

            VSEMVmNetworkDefinition segment = Get<VSEMVmNetworkDefinition>("Retrieve-Cisco.VSEMVmNetworkDefinition", ("Connection", connection), ("ID", Guid.Parse(SegmentWebId))).Single();
            Assert.Equal(Guid.Parse(PoolWebId), segment.FabricNetworkDefinitionId);
            Assert.Equal(Guid.Parse(VmNetWebId), segment.VMNetworkId);
            Assert.Equal("192.0.2.0/24", segment.IPAddressPools.Single().IPAddressSubnet);

            VSEMFabricNetworkDefinition pool = Get<VSEMFabricNetworkDefinition>("Retrieve-Cisco.VSEMFabricNetworkDefinition", ("Connection", connection), ("ID", Guid.Parse(PoolWebId))).Single();
            Assert.Equal(new[] { Guid.Parse(SegmentWebId) }, pool.VmNetworkDefinitionIds);

            VSEMUplinkPortProfile uplink = Get<VSEMUplinkPortProfile>("Retrieve-Cisco.VSEMUplinkPortProfile", ("Connection", connection)).First();
            // The first uplink profile links to both fabric network definitions.
            Assert.Equal(2, uplink.FabricNetworkDefinitionIds.Length);

            VSEMVmNetwork network = Get<VSEMVmNetwork>("Retrieve-Cisco.VSEMVmNetwork", ("Connection", connection), ("ID", Guid.Parse(VmNetWebId))).Single();
            Assert.Equal(Guid.Parse(SegmentWebId), network.VMNetworkDefinition.Single().Id);
        }

        [Fact]
        public void NewVmNetworkPostsAndReadsItBack()
        {
            CiscoConnection connection = Open();
            // All retrieved pools are passed back; of them only Pool-Static ends up on the new
            // segment.
            VSEMIPAddressPool[] pools = Get<VSEMIPAddressPool>("Retrieve-Cisco.VSEMIPAddressPool", ("Connection", connection));

            VSEMVmNetwork network = Get<VSEMVmNetwork>("New-Cisco.VSEMVmNetwork", ("Connection", connection), ("VMNetworkName", "VMNet-App"),
                ("VMNetworkDefinitionName", "Segment-App"), ("FabricNetworkDefinitionId", Guid.Parse(PoolWebId)), ("IPPool", pools)).Single();

            Assert.Equal("VMNet-App", network.Name);
            VSEMVmNetworkDefinition segment = network.VMNetworkDefinition.Single();
            Assert.Equal("Segment-App", segment.Name);
            Assert.Equal(Guid.Parse(PoolWebId), segment.FabricNetworkDefinitionId);
            Assert.Equal("Pool-Static", segment.IPAddressPools.Single().Name);
            // Two seeded networks plus the new one; the count shows the POST reached the server.
            Assert.Equal(3, Run("Retrieve-Cisco.VSEMVmNetwork", ("Connection", connection)).Count);
        }

        [Fact]
        public void NewVmNetworkWithoutAnIPv4PoolThrowsBeforePosting()
        {
            CiscoConnection connection = Open();
            // An IPv6 pool alone leaves the cmdlet without an IPv4 pool, and the unchanged count
            // of 2 shows it threw before posting anything.
            var pools = new[] { new VSEMIPAddressPool { Name = "v6", AddressFamily = Microsoft.SystemCenter.DataCenterManager.AddressFamily.IPv6 } };

            var ex = Fails<VSEMArgumentException>("New-Cisco.VSEMVmNetwork", ("Connection", connection), ("VMNetworkName", "VMNet-App"),
                ("VMNetworkDefinitionName", "Segment-App"), ("FabricNetworkDefinitionId", Guid.Parse(PoolWebId)), ("IPPool", pools));

            Assert.Equal("Could not find any IPPool V4", ex.Message);
            Assert.Equal(2, Run("Retrieve-Cisco.VSEMVmNetwork", ("Connection", connection)).Count);
        }

        [Fact]
        public void AddVmNetworkDefinitionPostsASegmentUnderTheNetwork()
        {
            CiscoConnection connection = Open();
            VSEMIPAddressPool[] pools = Get<VSEMIPAddressPool>("Retrieve-Cisco.VSEMIPAddressPool", ("Connection", connection));

            VSEMVmNetworkDefinition added = Get<VSEMVmNetworkDefinition>("Add-Cisco.VSEMVmNetworkDefinition", ("Connection", connection),
                ("Name", "Segment-Web-2"), ("VMNetworkId", Guid.Parse(VmNetWebId)), ("FabricNetworkDefinitionId", Guid.Parse(PoolWebId)),
                ("MaxNumberOfPorts", 1000L), ("IPPool", pools)).Single();

            Assert.Equal(Guid.Parse(VmNetWebId), added.VMNetworkId);
            Assert.Equal(Guid.Parse(PoolWebId), added.FabricNetworkDefinitionId);
            // Sent as the long 1000L, MaxNumberOfPorts reads back as 1000.
            Assert.Equal(1000, added.MaxNumberOfPorts);
            Assert.Equal("Pool-Static", added.IPAddressPools.Single().Name);
            VSEMVmNetwork network = Get<VSEMVmNetwork>("Retrieve-Cisco.VSEMVmNetwork", ("Connection", connection), ("ID", Guid.Parse(VmNetWebId))).Single();
            // The new segment is listed after the seeded one, as the server appends instances at
            // the end of the document.
            Assert.Equal(new[] { "Segment-Web", "Segment-Web-2" }, network.VMNetworkDefinition.Select(d => d.Name));
        }

        [Fact]
        public void AddVmNetworkDefinitionToAnUnknownNetworkThrowsBeforePosting()
        {
            CiscoConnection connection = Open();

            // A VM network id that matches nothing gives the usual unknown-id error, and the
            // segment count stays 2.
            var ex = Fails<VSEMArgumentException>("Add-Cisco.VSEMVmNetworkDefinition", ("Connection", connection), ("Name", "Segment-X"),
                ("VMNetworkId", Guid.NewGuid()), ("FabricNetworkDefinitionId", Guid.Parse(PoolWebId)));

            Assert.Equal("Unrecognized id is passed", ex.Message);
            Assert.Equal(2, Run("Retrieve-Cisco.VSEMVmNetworkDefinition", ("Connection", connection)).Count);
        }

        [Fact]
        public void RemoveDeletesTheSegmentByName()
        {
            CiscoConnection connection = Open();

            // The cmdlet gets an id, but the server deletes segments only by name in the URL, so
            // the id has to be resolved to a name first; afterwards only Segment-Web is left.
            Run("Remove-Cisco.VSEMVmNetworkDefinition", ("Connection", connection), ("VMNetworkDefinitionId", Guid.Parse(SegmentDbId)));

            var left = Get<VSEMVmNetworkDefinition>("Retrieve-Cisco.VSEMVmNetworkDefinition", ("Connection", connection));
            Assert.Equal(new[] { "Segment-Web" }, left.Select(d => d.Name));
            // Removing the same id again finds nothing and gives the unknown-id error.
            var ex = Fails<VSEMArgumentException>("Remove-Cisco.VSEMVmNetworkDefinition", ("Connection", connection), ("VMNetworkDefinitionId", Guid.Parse(SegmentDbId)));
            Assert.Equal("Unrecognized id is passed", ex.Message);
        }

        [Fact]
        public void XmlDummyConnectionReadsTheAnswersFromFiles()
        {
            // XMLDummyCiscoConnection needs no server and no open cmdlet: it reads the answers
            // straight from the data folder named by its ConnectionString.
            var files = new XMLDummyCiscoConnection { ConnectionParams = new ConnectionParams { ConnectionString = Data } };

            VSEMVmNetwork[] networks = Get<VSEMVmNetwork>("Retrieve-Cisco.VSEMVmNetwork", ("Connection", files));
            VSEMSystemInfo info = Get<VSEMSystemInfo>("Retrieve-Cisco.VSEMSystemInfo", ("Connection", files)).Single();

            Assert.Equal(new[] { "VMNet-Web", "VMNet-Db" }, networks.Select(n => n.Name));
            Assert.Equal(Guid.Parse(SegmentWebId), networks[0].VMNetworkDefinition.Single().Id);
            Assert.Equal(Guid.Parse(SwitchId), info.Id);
        }
    }
}
