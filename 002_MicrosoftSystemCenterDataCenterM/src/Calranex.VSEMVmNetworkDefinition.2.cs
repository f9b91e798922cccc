using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;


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
    }
}
