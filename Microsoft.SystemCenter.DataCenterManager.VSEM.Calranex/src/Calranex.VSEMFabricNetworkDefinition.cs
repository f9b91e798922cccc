using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Retrieves Cisco VSEMFabricNetworkDefinition pre-populated with values</para>
    /// <para type="description">Use this command to retrieve Cisco VSEM FabricNetworkDefinition configured into Cisco Fabric Manager</para>
    /// <example>
    /// <maml:title>Retrieve all Cisco VSEMFabricNetworkDefinition with their corresponding IPPools, VMNetworkDefinitions</maml:title>
    /// <maml:para>RetrieveCiscoVSEMFabricDefinition -Connection $ConnectionObject</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// <example>
    /// <maml:title>Retrieve specific Cisco VSEMFabricNetworkDefinition with its corresponding IPPools, VMNetworkDefinitions</maml:title>
    /// <maml:para>RetrieveCiscoVSEMFabricDefinition - -Connection $ConnectionObject -ID "SampleFabricNetworkDefinition-Vlan1"</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet("Retrieve", "Cisco.VSEMFabricNetworkDefinition")]
    [OutputType(typeof(VSEMFabricNetworkDefinition))]
    [ManagedName("DataCenterManager.VSEM.RetrieveVSEMFabricNetworkDefinition")]
    public class RetrieveCiscoVSEMFabricNetworkDefinition : Cmdlet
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
        /// Reads every fabric network definition from the controller and adapts each one. This list
        /// is not filtered, and its VmNetworkDefinitionIds are not filled in here. Other commands
        /// call this helper to look up fabric definitions by Id or to resolve names.
        /// </summary>
        public static List<VSEMFabricNetworkDefinition> getNetworkDefinitions(CiscoConnection connection)
        {
            //Get FabricNetworkDefinitions
            var result = connection.GetInstanceSet<FabricNetworkDefinition>(ApiCall.FABRIC_NETWORK_DEFINITION);

            //Convert to VSEMFabricNetworkDefinition
            var output = result.Select(i =>
                ClassAdapter.adapt(i)
            ).ToList();

            return output;
        }
        /// <summary>
        /// Overloaded ProcessRecord method that does the actual work of the Cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteVerbose("<Retrieve Cisco VSEMFabricNetworkDefinition ");
            // Every controller request below goes through the connection returned here, not
            // through the raw parameter.
            var connection = Utils.checkConnection(Connection);

            DebugLog.Log(connection, "<RetrieveCiscoVSEMFabricNetworkDefinition");
            // The VM network definitions are read after the fabric definitions so each fabric
            // definition can list the VM definitions that point at it.
            var output = getNetworkDefinitions(connection);
            var VmNetworkDefinitions =  RetrieveCiscoVSEMVmNetworkDefinition.getNetworkDefinitions(connection);

            // This Select is used only for its side effect on each element. The ToList call forces
            // it to run; without it, no VmNetworkDefinitionIds would be assigned. The result of
            // ToList is discarded, because the same objects in output are changed in place.
            output.Select(fnd =>
            {
                // A fabric definition that no VM definition references gets an empty array, not
                // null.
                fnd.VmNetworkDefinitionIds = VmNetworkDefinitions.Where(vmnd => (vmnd.FabricNetworkDefinitionId == fnd.Id))
                                                                .Select(vmnd => (vmnd.Id))
                                                                .ToArray();
                return fnd;
            }
            ).ToList();

            
            // Guid.Empty means the ID parameter was not given, so everything is written. A given
            // ID that matches nothing raises an error instead of producing empty output.
            if (ID != Guid.Empty)
            {
                output = output.Where(fnd => (fnd.Id == ID)).ToList();

                if (output.Count == 0)
                    throw new VSEMArgumentException("Unrecognized id is passed");
            }

            DebugLog.LogValues(connection, "FNDs Provider Output", output);
            // Output is written only after filtering, so a failed ID lookup writes nothing.
            Utils.Write(this, output);
            WriteVerbose("Retrieve Cisco VSEMFabricNetworkDefinition >");
            DebugLog.Log(connection, "RetrieveCiscoVSEMFabricNetworkDefinition>");
        }
    }
}
