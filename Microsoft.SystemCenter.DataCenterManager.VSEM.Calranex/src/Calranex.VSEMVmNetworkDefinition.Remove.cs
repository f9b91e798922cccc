using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Removes Cisco.VSEMVmNetworkDefinition</para>
    /// <para type="description">Use this command to Remove Cisco.VSEMVmNetworkDefinition</para>
    /// <example>
    /// <maml:title>Remove Cisco.VSEMVmNetworkDefinition</maml:title>
    /// <maml:para>RemoveCiscoVSEMVmNetworkDefinition -Connection $ConnectionObject -VMNetworkDefinitionId $VMNetworkDefinitionId</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet("Remove", "Cisco.VSEMVmNetworkDefinition")]
    [ManagedName("DataCenterManager.VSEM.RemoveVSEMVmNetworkDefinition")]
    public class RemoveCiscoVSEMVMNetworkDefinition : Cmdlet
    {
        /// <summary>
        /// <para type="description">Connection(s) to the VSEM Provider</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public Connection Connection;
        /// <summary>
        /// <para type="description">Id, A Guid that denotes associated VmNetworkDefinition</para>
        /// </summary>
        [Parameter(Mandatory = true)]
        public Guid VMNetworkDefinitionId;

        /// <summary>
        /// Overloaded ProcessRecord method that does the actual work of the Cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteVerbose("<RemoveCiscoVSEMVMNetworkDefinition ");
            CiscoConnection connection = Utils.checkConnection(Connection);

            // This guards against checkConnection returning null before any lookup or delete is
            // attempted.
            if (connection == null)
                throw new VSEMArgumentException("Invalid connection object passed");

            // The definition is looked up by Id only to get its name, because the delete request
            // is addressed by name.
            var networkDefinition = RetrieveCiscoVSEMVmNetworkDefinition.getNetworkDefinitions(connection)
                                    .Where( vmnd => (vmnd.Id == VMNetworkDefinitionId)).FirstOrDefault();

            // An unknown Id fails here, before any delete request is sent.
            if (networkDefinition == null)
                throw new VSEMArgumentException("Unrecognized id is passed");

            // The resource path is the collection path plus "/" plus the definition name. If two
            // definitions share a name, this request cannot tell them apart.
            var result = connection.DeleteResource(ApiCall.VM_NETWORK_DEFINITION + "/" + networkDefinition.Name);

            // Only status 200 counts as success. Any other status throws with the response text,
            // and no output is written either way.
            if (result.Item1 != System.Net.HttpStatusCode.OK) //This may only work with Cisco
                throw new VSEMInvalidOperationException(result.Item2);

        }
    }
}
