using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Collections.Generic;
using System.Linq;


namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Adds Cisco.VSEMVmNetworkDefinition</para>
    /// <para type="description">Use this command to Add Cisco.VSEMVmNetworkDefinition, In order to add VMNetworkDefinition user has to specify to which VMNetwork it has to attached to</para>
    /// <para type="description">VMNetwork Id can retrived by RetrieveVSEMVMNetwork cmdlet</para>
    /// <para type="description">The Cisco Network Adapter uses Catalog driven approach and allows user to classify NetworkDefinition. So the corresponding VMNetwork cannot be created in the first place, So AddVSEMVMNetworkDefinition cmdlet need to be used to configure</para>
    /// <example>
    /// <maml:title>Add VSEMVmNetworkDefinition with all parameters</maml:title>
    /// <maml:para>AddVSEMVMNetworkDefinition -Connection $ConnectionObject -Name "NewVMNetworkDefinition" -VMNetworkId $VMNetworkId -FabricNetworkDefinitionId $FabricNetworkDefinitionIdObjects.Id -MaxNumberOfPorts 1000 -IPPool @($VSEMIPPoolObjects)</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// <example>
    /// <maml:title>Add VSEMVmNetworkDefinition</maml:title>
    /// <maml:para>AddVSEMVmNetworkDefinition -Connection $ConnectionObject -Name "NewVMNetworkDefinition" -VMNetworkId $VMNetworkId -FabricNetworkDefinitionId $FabricNetworkDefinitionIdObject.Id</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "Cisco.VSEMVmNetworkDefinition")]
    [OutputType(typeof(VSEMVmNetworkDefinition))]
    [ManagedName("DataCenterManager.VSEM.AddVSEMVmNetworkDefinition")]
    public class AddCiscoVSEMVMNetworkDefinition : Cmdlet
    {
        /// <summary>
        /// <para type="description">Connection(s) to the VSEM Provider</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public Connection Connection;
        /// <summary>
        /// <para type="description">Name should be a string that represents the Name of vm Network.Example: "SampleVMNetworkDefinition1"</para>
        /// <para type="description">The maximum length of this string is 64 characters</para>
        /// </summary>
        [Parameter(Mandatory = true)]
        public String Name;
        /// <summary>
        /// <para type="description">VMNetworkId Should be an Guid that represents the VMNetwork from where the NetworkDefinition.</para>
        /// </summary>
        [Parameter(Mandatory = true)]
        public Guid VMNetworkId;
        /// <summary>
        /// <para type="description">FabricNetworkDefinition Id should be an array of Guids where NetworkDefinition is applicable</para>
        /// </summary>
        [Parameter(Mandatory = true)]
        public Guid FabricNetworkDefinitionId;
        /// <summary>
        /// <para type="description">MaxNumberOfPorts should be unique number that indicates SegmentId on network tag</para>
        /// </summary>
        [Parameter(Mandatory = false)]
        public Nullable<Int64> MaxNumberOfPorts;
        /// <summary>
        /// <para type="description">IpPool Should be an list of all IpPools which need to be applied to this network.</para>
        /// </summary>
        [Parameter(Mandatory = false)]
        public VSEMIPAddressPool[] IPPool;

        /// <summary>
        /// Overloaded ProcessRecord method that does the actual work of the Cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteVerbose("<AddCiscoVSEMVMNetworkDefinition ");
            CiscoConnection connection = Utils.checkConnection(Connection);

            DebugLog.Log(connection, "<AddCiscoVSEMVMNetworkDefinition");

            // The VM network is looked up by Id only to send its name. An unknown Id fails here,
            // before anything is posted.
            var vmNetwork = RetrieveCiscoVSEMVmNetwork.getVMNetworks(connection)
                                .Where(vmn => (vmn.Id == VMNetworkId)).FirstOrDefault();
            if (vmNetwork == null)
                throw new VSEMArgumentException(Messages.UnrecognizedId);

            // The body is built as NewCiscoVSEMVMNetwork builds it, with the segment's own fields.
            List<string> VMNetworkConfigParams = new List<string>();
            VMNetworkConfigParams.Add(String.Format(Utils.JSONKeyValueFormat, "name", Name));
            VMNetworkConfigParams.Add(String.Format(Utils.JSONKeyValueFormat, "vmNetwork", vmNetwork.Name));
            NewCiscoVSEMVMNetwork.addNetworkSegmentPool(connection, FabricNetworkDefinitionId, VMNetworkConfigParams);
            if (MaxNumberOfPorts != null)
                VMNetworkConfigParams.Add(String.Format(Utils.JSONKeyValueFormat, "maxNumberOfPorts", MaxNumberOfPorts));
            NewCiscoVSEMVMNetwork.addIPv4Pool(IPPool, VMNetworkConfigParams);

            string VMNetworkDefinitionJSON = String.Format("{{{0}}}", String.Join(",", VMNetworkConfigParams));
            WriteVerbose("POST JSON:" + VMNetworkDefinitionJSON);
            var result = connection.PostJSONResource(ApiCall.VM_NETWORK_DEFINITION, VMNetworkDefinitionJSON);

            // Only status 200 counts as success, as for a new VM network.
            if (result.Item1 != System.Net.HttpStatusCode.OK)
                throw new VSEMInvalidOperationException(result.Item2);

            // Read back by name, since the POST result is not parsed for an Id.
            var newNetworkDefinition = RetrieveCiscoVSEMVmNetworkDefinition.getNetworkDefinitions(connection)
                                        .Where(vmnd => (vmnd.Name == Name)).FirstOrDefault();
            if (newNetworkDefinition == null)
                throw new VSEMInvalidOperationException("Could not retrieve " + Name);

            WriteObject(newNetworkDefinition);
            DebugLog.Log(connection, "AddCiscoVSEMVMNetworkDefinition>");
        }
    }
}
