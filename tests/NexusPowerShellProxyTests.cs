/*
 * Drives NexusPowerShellProxy against the PowerShell modules under stubs/psmodules and checks its
 * effects by reading the host state file back as JSON. The constructor puts that module folder
 * first on PSModulePath and aims VIRTUALISATION_HOST_STATE at a state file named for this test
 * instance only, and Dispose deletes it, so no test sees another's changes. The read helpers all
 * go through State, which re-reads the file on every call, so an assertion always sees what the
 * last proxy call wrote. Some tests rewrite the file before or between calls to hand the cmdlets a
 * different state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using NexusPSProxy;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test calls NexusPowerShellProxy as a COM client would, on a fresh copy of the stand-in
    /// host's seed state, and reads the state file that the stand-in cmdlets keep.
    /// </summary>
    public class NexusPowerShellProxyTests : IDisposable
    {
        /// <summary>
        /// Interface descriptions of the two physical adapters in the seed state; SetPortMtu treats
        /// them as members of one team.
        /// </summary>
        const string Adapter1 = "Stand-in Ethernet Adapter #1";
        const string Adapter2 = "Stand-in Ethernet Adapter #2";
        /// <summary>
        /// The vNIC as clients name it. VmAdapterId is the same adapter as the state file lists it:
        /// the GUIDs in upper case, joined by a backslash, prefixed with "Microsoft:".
        /// VmAdapterFeatures finds what the proxy wrote only if the proxy maps the one form onto
        /// the other.
        /// </summary>
        const string VmAdapter = "6f1c2f3a-0b8e-4c57-9d2b-3a1e5f7c9d10--8e2d4b6a-1c3f-4a5b-9e7d-0f2a4c6e8b13";
        const string VmAdapterId = @"Microsoft:6F1C2F3A-0B8E-4C57-9D2B-3A1E5F7C9D10\8E2D4B6A-1C3F-4A5B-9E7D-0F2A4C6E8B13";
        /// <summary>
        /// AppContext.BaseDirectory ends with a separator, so for a project in tests/ the four ".."
        /// steps climb from tests/bin/&lt;configuration&gt;/&lt;framework&gt;/ to the folder
        /// holding both tests and stubs.
        /// </summary>
        static readonly string Modules = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/psmodules"));

        /// <summary>
        /// xUnit builds a new instance of this class for each test, so each test gets its own proxy
        /// and state path.
        /// </summary>
        readonly NexusPowerShellProxy proxy = new NexusPowerShellProxy();
        readonly string statePath = Path.Combine(Path.GetTempPath(), "host-state-" + Guid.NewGuid() + ".json");

        public NexusPowerShellProxyTests()
        {
            // PSModulePath is process-wide and this constructor runs once per test, so the
            // Contains check keeps the folder from being prepended again each time; being first,
            // its modules are found ahead of installed modules with the same name.
            string modulePath = Environment.GetEnvironmentVariable("PSModulePath") ?? "";
            if (!modulePath.Contains(Modules))
            {
                Environment.SetEnvironmentVariable("PSModulePath", Modules + Path.PathSeparator + modulePath);
            }
            Environment.SetEnvironmentVariable("VIRTUALISATION_HOST_STATE", statePath);
        }

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so a test that never caused the file
            // to be written still disposes cleanly.
            File.Delete(statePath);
        }

        JsonElement State()
        {
            // Skip lets the parse accept comments in the file; the default options reject them
            // with an exception.
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
            return JsonDocument.Parse(File.ReadAllText(statePath), options).RootElement;
        }

        JsonElement Adapter(string description)
        {
            return State().GetProperty("Adapters").EnumerateArray().Single(a => a.GetProperty("InterfaceDescription").GetString() == description);
        }

        string Property(string description, string keyword)
        {
            // RegistryValue is an array; its first entry is read as a string, so a *JumboPacket
            // set to 9014 reads back as "9014".
            return Adapter(description).GetProperty("AdvancedProperties").EnumerateArray()
                .Single(p => p.GetProperty("RegistryKeyword").GetString() == keyword).GetProperty("RegistryValue")[0].GetString();
        }

        int[] Restarts()
        {
            return State().GetProperty("Adapters").EnumerateArray().Select(a => a.GetProperty("RestartCount").GetInt32()).ToArray();
        }

        JsonElement[] SwitchFeatures(string list)
        {
            return State().GetProperty("Switches")[0].GetProperty(list).EnumerateArray().ToArray();
        }

        JsonElement[] VmAdapterFeatures()
        {
            return State().GetProperty("VMNetworkAdapters").EnumerateArray()
                .Single(a => a.GetProperty("Id").GetString() == VmAdapterId).GetProperty("PortFeatures").EnumerateArray().ToArray();
        }

        /// <summary>
        /// Calls a setter with "10", then "20", and checks that the first call added one feature
        /// instance and the second updated that same instance.
        /// </summary>
        static void AssertAddedThenUpdated(Func<string, int> set, Func<JsonElement[]> features, string featureId, string property)
        {
            // Case is ignored because featureId is upper case for most features but lower case for
            // the VLAN one. Single also fails the test if a call added a second instance with the
            // same id.
            Func<JsonElement> feature = () => features().Single(f => string.Equals(f.GetProperty("Id").GetString(), featureId, StringComparison.OrdinalIgnoreCase));

            Assert.Equal(0, set("10"));
            JsonElement added = feature();
            Assert.Equal("10", added.GetProperty("SettingData").GetProperty(property).GetString());

            Assert.Equal(0, set("20"));
            JsonElement updated = feature();
            // An equal InstanceId shows the second call changed the existing instance rather than
            // replacing it with a new one.
            Assert.Equal(added.GetProperty("InstanceId").GetString(), updated.GetProperty("InstanceId").GetString());
            Assert.Equal("20", updated.GetProperty("SettingData").GetProperty(property).GetString());
        }

        [Fact]
        public void IsPortMtuValidChecksTheJumboPacketValues()
        {
            // 9014 is among Adapter1's jumbo-packet values and 9000 is not; an adapter that does
            // not exist gives 0, like an unlisted value, rather than throwing.
            proxy.IsPortMtuValid(Adapter1, 9014, out uint listed);
            proxy.IsPortMtuValid(Adapter1, 9000, out uint notListed);
            proxy.IsPortMtuValid("No Such Adapter", 9014, out uint unknown);

            Assert.Equal(new uint[] { 1, 0, 0 }, new[] { listed, notListed, unknown });
        }

        [Fact]
        public void SetPortMtuRestartsTheTeamOnceAllMembersMatch()
        {
            // Setting only Adapter1 writes its *JumboPacket while its MtuSize still reads 9000,
            // and nothing restarts while Adapter2 still differs.
            proxy.SetPortMtu(Adapter1, 9014, out int first);
            Assert.Equal(0, first);
            Assert.Equal("9014", Property(Adapter1, "*JumboPacket"));
            Assert.Equal(9000, Adapter(Adapter1).GetProperty("MtuSize").GetInt32());
            Assert.Equal(new[] { 0, 0, 0 }, Restarts());

            // Once Adapter2 also has 9014, each of the three adapters in the state restarts
            // exactly once.
            proxy.SetPortMtu(Adapter2, 9014, out int second);
            Assert.Equal(0, second);
            Assert.Equal(new[] { 1, 1, 1 }, Restarts());
        }

        [Fact]
        public void SetPortSpeedDuplexSetsTheProperty()
        {
            proxy.SetPortSpeedDuplex(Adapter1, 6, out int ret);

            Assert.Equal(0, ret);
            Assert.Equal("6", Property(Adapter1, "*SpeedDuplex"));
            Assert.Equal("0", Property(Adapter2, "*SpeedDuplex"));
        }

        [Fact]
        public void GetPortSpeedDuplexValidNeedsTheSpeedAndDuplexProperty()
        {
            proxy.GetPortSpeedDuplexValid(Adapter1, out uint member);
            proxy.GetPortSpeedDuplexValid("Stand-in Team Interface", out uint team);

            Assert.Equal(1u, member);
            Assert.Equal(0u, team);
        }

        [Fact]
        public void GetPortAdvancedPropertyValidNeedsAnyProperty()
        {
            // The call names no adapter, so its answer depends on the whole state: 1 with the seed
            // adapters, 0 once the file holds one adapter with an empty AdvancedProperties list.
            proxy.GetPortAdvancedPropertyValid(out uint seeded);
            Assert.Equal(1u, seeded);

            File.WriteAllText(statePath, "{ \"Adapters\": [ { \"Name\": \"Ethernet 1\", \"AdvancedProperties\": [] } ] }");
            proxy.GetPortAdvancedPropertyValid(out uint none);
            Assert.Equal(0u, none);
        }

        [Fact]
        public void SetPnicPortPodConfigKeepsOneInstancePerAdapter()
        {
            // Empty MAC address and switch name are accepted; the feature lands in the first
            // switch's ExternalPortFeatures, under the same feature id SetVnicPortPodConfig uses
            // on the vNIC.
            AssertAddedThenUpdated(data => { proxy.SetPnicPortPodConfig(Adapter1, "", "", data, out int r); return r; },
                () => SwitchFeatures("ExternalPortFeatures"), "3B2ACE0B-5E21-4001-A78E-7DA44BB56D89", "PortOpaqueConfigData");

            proxy.SetPnicPortPodConfig(Adapter2, "", "", "other", out int ret);

            Assert.Equal(0, ret);
            // Comparing whole sequences checks count and order: exactly two instances, keyed by
            // Adapter1's then Adapter2's InterfaceGuid.
            Assert.Equal(new[] { Adapter(Adapter1), Adapter(Adapter2) }.Select(a => a.GetProperty("InterfaceGuid").GetString()),
                SwitchFeatures("ExternalPortFeatures").Select(f => f.GetProperty("SettingData").GetProperty("NetCfgInstanceId").GetString()));
        }

        [Fact]
        public void SetVnicPortPodStateAddsThenUpdates()
        {
            AssertAddedThenUpdated(data => { proxy.SetVnicPortPodState(VmAdapter, "", "", "", data, out int r); return r; },
                VmAdapterFeatures, "CEB88633-7AA3-4B00-A951-9806F6A2E5E8", "PortOpaqueRuntimeStateData");
        }

        [Fact]
        public void SetVnicPortPodConfigAddsThenUpdates()
        {
            AssertAddedThenUpdated(data => { proxy.SetVnicPortPodConfig(VmAdapter, "", "", "", data, out int r); return r; },
                VmAdapterFeatures, "3B2ACE0B-5E21-4001-A78E-7DA44BB56D89", "PortOpaqueConfigData");
        }

        [Fact]
        public void SetSwitchOpaqueDataAddsThenUpdates()
        {
            AssertAddedThenUpdated(data => { proxy.SetSwitchOpaqueData(data, out int r); return r; },
                () => SwitchFeatures("SwitchFeatures"), "2ABD62F9-0E77-4E4C-B7B0-B2DBAF9B7CBB", "OpaqueData");
        }

        [Fact]
        public void SetVnicVlanPortPropertyAddsThenUpdates()
        {
            AssertAddedThenUpdated(vlan => { proxy.SetVnicVlanPortProperty(VmAdapter, 0, 1, int.Parse(vlan), 0, 0, 0, 0, out int r); return r; },
                VmAdapterFeatures, "952c5004-4465-451c-8cb8-fa9ab382b773", "AccessVlanId");
        }

        [Fact]
        public void UnknownAdaptersFail()
        {
            // "00000000--00000000" has the vNIC form but matches no adapter. Each call gives -1,
            // and the empty ExternalPortFeatures shows the failed pNIC call left the switch
            // untouched.
            proxy.SetPnicPortPodConfig("No Such Adapter", "", "", "data", out int pnic);
            proxy.SetVnicPortPodState("00000000--00000000", "", "", "", "data", out int state);
            proxy.SetVnicPortPodConfig("00000000--00000000", "", "", "", "data", out int config);
            proxy.SetVnicVlanPortProperty("00000000--00000000", 0, 1, 10, 0, 0, 0, 0, out int vlan);
            proxy.SetPortSpeedDuplex("No Such Adapter", 6, out int speed);

            Assert.Equal(new[] { -1, -1, -1, -1, -1 }, new[] { pnic, state, config, vlan, speed });
            Assert.Empty(SwitchFeatures("ExternalPortFeatures"));
        }

        [Fact]
        public void FeatureChangesTheHostRefusesFail()
        {
            // The first call runs against the seed state and succeeds. The Replace then adds a
            // VMState of "Saved"; it only changes anything if the file holds the exact text
            // "VMName": "vm1", with that spacing.
            proxy.SetVnicVlanPortProperty(VmAdapter, 0, 1, 10, 0, 0, 0, 0, out int running);
            File.WriteAllText(statePath, File.ReadAllText(statePath).Replace("\"VMName\": \"vm1\",", "\"VMName\": \"vm1\", \"VMState\": \"Saved\","));

            // With the VM saved, both updating the VLAN feature and adding a new feature give -1,
            // and the VLAN keeps the 10 written before.
            proxy.SetVnicVlanPortProperty(VmAdapter, 0, 1, 20, 0, 0, 0, 0, out int update);
            proxy.SetVnicPortPodState(VmAdapter, "", "", "", "data", out int add);

            Assert.Equal(new[] { 0, -1, -1 }, new[] { running, update, add });
            Assert.Equal("10", VmAdapterFeatures().Single().GetProperty("SettingData").GetProperty("AccessVlanId").GetString());
        }

        [Fact]
        public void NoSwitchWithTheExtensionEnabledFails()
        {
            // The seed file is copied with every "Enabled": true turned false before the proxy's
            // first call, so the cmdlets start from a state in which no switch has the extension
            // enabled.
            string seed = File.ReadAllText(Path.Combine(Modules, "VirtualisationHost/seed-state.json"));
            File.WriteAllText(statePath, seed.Replace("\"Enabled\": true", "\"Enabled\": false"));

            proxy.SetPnicPortPodConfig(Adapter1, "", "", "data", out int pnic);
            proxy.SetVnicPortPodState(VmAdapter, "", "", "", "data", out int state);
            proxy.SetVnicPortPodConfig(VmAdapter, "", "", "", "data", out int config);
            proxy.SetSwitchOpaqueData("data", out int opaque);
            proxy.SetVnicVlanPortProperty(VmAdapter, 0, 1, 10, 0, 0, 0, 0, out int vlan);

            Assert.Equal(new[] { -1, -1, -1, -1, -1 }, new[] { pnic, state, config, opaque, vlan });
            Assert.Empty(VmAdapterFeatures());
        }
    }
}
