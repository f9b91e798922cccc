using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Retrieves Cisco VSEM IpAddressPools</para>
    /// <para type="description">Use this command to retrieve Cisco VSEM StaticIPAddressPool configured into Cisco Fabric Manager</para>
    /// <example>
    /// <maml:title>Retrieve all Cisco VSEM IpAddressPools</maml:title>
    /// <maml:para>RetrieveCiscoVSEMIpAddressPool -Connection $ConnectionObject</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// <example>
    /// <maml:title>Retrieve specific Cisco VSEM StaticIPAddressPool with its corresponding IPPools</maml:title>
    /// <maml:para>RetrieveVSEMIPAddressPool - -Connection $ConnectionObject -ID "SampleStaticPool1"</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet("Retrieve", "Cisco.VSEMIPAddressPool")]
    [OutputType(typeof(VSEMIPAddressPool))]
    [ManagedName("DataCenterManager.VSEM.RetrieveVSEMIPAddressPool")]

    public class RetrieveCiscoVSEMIPAddressPool : Cmdlet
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
        /// The pools from the controller are adapted, and then each pool's Id is replaced by the Id
        /// of a pool with the same name inside a VM network definition. Matching is by name only.
        /// </summary>
        public static List<VSEMIPAddressPool> getVSEMIpPools(CiscoConnection connection)
        {
            //Fetching all ip address pools.
            var resultIPPool = connection.GetInstanceSet<IpAddressPool>(ApiCall.IP_ADDRESS_POOL);
            // The VM network definition helper also reads the pool set and the fabric definitions,
            // so one call here makes several controller requests.
            var VMNetworkDefinitions = RetrieveCiscoVSEMVmNetworkDefinition.getNetworkDefinitions(connection);
            // Returns the Id of the first pool with this name, searching definitions and pools in
            // list order. When two definitions hold a pool of the same name, the earlier one wins.
            Func<string, Guid> findIPPoolIdInVMNetworkDefinitions = (IPPoolName) =>
            {
                foreach (VSEMVmNetworkDefinition VMND in VMNetworkDefinitions)
                {
                    foreach (var Pool in VMND.IPAddressPools)
                    {
                        if (Pool.Name == IPPoolName)
                        {
                            return Pool.Id;
                        }
                    }
                }
                // A pool that no VM definition holds gets Guid.Empty. Such a pool can never be
                // selected by the ID filter, because Guid.Empty means "no filter" there.
                return Guid.Empty;
            };

            List<VSEMIPAddressPool> output;

            //convert to VSEMIPAddressPool
            output = resultIPPool.Select(i =>
                        ClassAdapter.adapt(i)
            ).ToList();

            //Fetch Id fromId VMNetworkDefinitions
            return output.Select(r =>
            {
                // This overwrites whatever Id the adapter produced.
                r.Id = findIPPoolIdInVMNetworkDefinitions(r.Name);
                return r;
            }
            ).ToList();
        }
        /// <summary>
        /// Overloaded ProcessRecord method that does the actual work of the Cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteVerbose("<RetrieveCiscoVSEMStaticIPAddressPool ");
            var connection = Utils.checkConnection(Connection);

            DebugLog.Log(connection, "<RetrieveCiscoVSEMStaticIPAddressPool");
            var output = getVSEMIpPools(connection);
            // Filtering uses the Ids rewritten above, not the adapter's original Ids.
            if (ID != Guid.Empty)
            {
                output = output.Where( ippool => (ippool.Id == ID)).ToList();

                if (output.Count == 0)
                    throw new VSEMArgumentException("Unrecognized id is passed");
            }

            DebugLog.LogValues(connection, "IPPools Provider Out", output);
            Utils.Write(this, output);
            WriteVerbose("RetrieveCiscoVSEMStaticIPAddressPool>");
            DebugLog.Log(connection, "RetrieveCiscoVSEMStaticIPAddressPool>");
        }
    }

}
