using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Retrieves Cisco VSEM VMNetworkDefinition</para>
    /// <para type="description">Use this command to retrieve Cisco VSEM VMNetworkDefinition configured into Cisco Fabric Manager</para>
    /// <example>
    /// <maml:title>Retrieve all Cisco VSEM VMNetworkDefinition</maml:title>
    /// <maml:para>RetrieveCiscoVSEMVMNetworkDefinition -Connection $ConnectionObject</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// <example>
    /// <maml:title>Retrieve specific Cisco VSEM VMNetworkDefinition with its corresponding IPPools, FabricNetworkDefinitions</maml:title>
    /// <maml:para>RetrieveVSEMVMNetworkDefinition - -Connection $ConnectionObject -ID "SampleVmNetworkDefinition-Vlan1"</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet("Retrieve", "Cisco.VSEMVmNetworkDefinition")]
    [OutputType(typeof(VSEMVmNetworkDefinition))]
    [ManagedName("DataCenterManager.VSEM.RetrieveVSEMVmNetworkDefinition")]
    public class RetrieveCiscoVSEMVmNetworkDefinition : Cmdlet
    {
        /// <summary>
        /// <para type="description">Connection(s) to the VSEM Provider</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public CiscoConnection Connection;
        [Parameter(Mandatory = false)]
        public Guid ID;

        /// <summary>
        /// Makes three controller reads per call: VM definitions, IP pools, and fabric definitions
        /// via the fabric helper. The adapter links each VM definition to its pools and fabric
        /// definition from these lists. Callers that loop over this helper repeat all three
        /// requests each time.
        /// </summary>
        public static List<VSEMVmNetworkDefinition> getNetworkDefinitions(CiscoConnection connection)
        {
            //Get VmNetworkDefinitions
            var result = connection.GetInstanceSet<VmNetworkDefinition>(ApiCall.VM_NETWORK_DEFINITION);
            var resultIPPool = connection.GetInstanceSet<IpAddressPool>(ApiCall.IP_ADDRESS_POOL);
            // The fabric helper does not call back into this class, so the two helpers cannot
            // recurse into each other.
            var fabricNetworkDefinitions = RetrieveCiscoVSEMFabricNetworkDefinition.getNetworkDefinitions(connection);
            //Convert to VSEMVmNetworkDefinition
            var output = result.Select(i =>
                ClassAdapter.adapt(i, resultIPPool, fabricNetworkDefinitions)
            ).ToList();

            return output;
        }
        /// <summary>
        /// Overloaded ProcessRecord method that does the actual work of the Cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteVerbose("<RetrieveCiscoVSEMVmNetworkDefinition ");
            var connection = Utils.checkConnection(Connection);

            DebugLog.Log(connection, "<RetrieveCiscoVSEMVmNetworkDefinition");

            // The full list is fetched even when one ID is wanted, because the controller is only
            // queried for whole sets.
            var output = getNetworkDefinitions(connection);

            // Guid.Empty stands for an omitted ID. A given ID with no match throws rather than
            // returning nothing.
            if (ID != Guid.Empty)
            {
                output = output.Where(vmnd => (vmnd.Id == ID)).ToList();

                if (output.Count == 0)
                    throw new VSEMArgumentException("Unrecognized id is passed");
            }

            DebugLog.LogValues(connection, "VMNDs Provider Output", output);
            // Only the filtered list is written, after the check above has passed.
            Utils.Write(this, output);

            WriteVerbose("RetrieveCiscoVSEMVmNetworkDefinition>");
            DebugLog.Log(connection, "RetrieveCiscoVSEMVmNetworkDefinition>");
        }
    }
}
