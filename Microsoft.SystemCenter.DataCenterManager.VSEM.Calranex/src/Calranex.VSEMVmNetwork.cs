using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Retrieves Cisco VSEM VMNetwork</para>
    /// <para type="description">Use this command to retrieve Cisco VSEM VMNetworkDefinition configured into Cisco Fabric Manager</para>
    /// <example>
    /// <maml:title>Retrieve all Cisco VSEM VMNetwork</maml:title>
    /// <maml:para>RetrieveCiscoVSEMVMNetwork -Connection $ConnectionObject</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// <example>
    /// <maml:title>Retrieve specific Cisco VSEM VMNetwork with its corresponding IPPools, FabricNetworkDefinitions</maml:title>
    /// <maml:para>RetrieveVSEMVMNetwork - -Connection $ConnectionObject -ID "SampleVmNetworkDefinition-Vlan1"</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet("Retrieve", "Cisco.VSEMVmNetwork")]
    [OutputType(typeof(VSEMVmNetwork))]
    [ManagedName("DataCenterManager.VSEM.RetrieveVSEMVmNetwork")]
    public class RetrieveCiscoVSEMVmNetwork : Cmdlet
    {
        /// <summary>
        /// <para type="description">Connection(s) to the VSEM Provider</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public Connection Connection;
        [Parameter(Mandatory = false)]
        public Guid ID;

        /// <summary>
        /// Adapts every VM network, giving the adapter all VM network definitions so it can link
        /// the network to its definitions. The New command reuses this helper to read back a
        /// network it has just created.
        /// </summary>
        public static List<VSEMVmNetwork> getVMNetworks(CiscoConnection connection)
        {
            //Get VMNetworks
            var result = connection.GetInstanceSet<VMNetwork>(ApiCall.VM_NETWORK);
            var VMNetworkDefinitions = RetrieveCiscoVSEMVmNetworkDefinition.getNetworkDefinitions(connection);
            //Convert to VSEMVMNetwork
            var output = result.Select(i =>
                ClassAdapter.adapt(i, VMNetworkDefinitions)
            ).ToList();

            return output;
        }

        /// <summary>
        /// Overloaded ProcessRecord method that does the actual work of the Cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteVerbose("<RetrieveCiscoVSEMVmNetwork ");
            // The Connection parameter is declared as the base Connection type. This check yields
            // the CiscoConnection that the helpers need.
            var connection = Utils.checkConnection(Connection);

            DebugLog.Log(connection, "<RetrieveSampleProviderVSEMVmNetwork");


            List<VSEMVmNetwork> output = getVMNetworks(connection);
            
            // Guid.Empty means return all networks. An unmatched ID throws before anything is
            // written.
            if (ID != Guid.Empty)
            {
                output = output.Where(vmn => (vmn.Id == ID)).ToList();

                if (output.Count == 0)
                    throw new VSEMArgumentException("Unrecognized id is passed");
            }

            DebugLog.LogValues(connection, "VMNs Provider Out", output);
            Utils.Write(this, output);
            WriteVerbose("RetrieveSampleProviderVSEMVmNetwork >");
            DebugLog.Log(connection, "RetrieveSampleProviderVSEMVmNetwork>");
        }
    }
}
