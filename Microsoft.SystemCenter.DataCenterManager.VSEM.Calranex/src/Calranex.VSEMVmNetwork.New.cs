using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Creates new Cisco.VSEMVmNetwork</para>
    /// <para type="description">Use this command to create new Cisco.VSEMVmNetwork, The corresponding VSEMVmNetworkDefinition would be created.</para>
    /// <para type="description">Next used SCVMM's help(get-help AddVMLogicalNetworkDefinition) to understand how to add VMSubNet to this VMNetwork</para>
    /// <para type="description">If there are requirements to create VMSubNet before configuring VmNetwork, Use SCVMM for that.</para>
    /// <para type="description">For every VMNetworkDefinition one VMNetwork would be created in provider,This cmdlet would take care of created VMNetwork with configured VMNetworkDefinition</para>
    /// <example>
    /// <maml:title>Create new Cisco.VSEMVmNetwork with all parameters</maml:title>
    /// <maml:para>NewCiscoVSEMVmNetwork -Connection $ConnectionObject -VMNetworkName "NewVMNetwork" -VMNetworkDefinitionName "NewVMNetworkDefinition" -FabricNetworkDefinitionId $FabricNetworkDefinitionIdObject.Id -MaxNumberOfPorts 1000 -IPPool @($VSEMIPPoolObjects)</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// <example>
    /// <maml:title>Create new Cisco.VSEMVmNetwork</maml:title>
    /// <maml:para>NewCiscoVSEMVmNetwork -Connection $ConnectionObject -VMNetworkName "NewVMNetwork" -VMNetworkDefinitionName "NewVMNetworkDefinition" -FabricNetworkDefinitionId $FabricNetworkDefinitionIdObject.Id</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet("New", "Cisco.VSEMVmNetwork")]
    [OutputType(typeof(VSEMVmNetwork))]
    [ManagedName("DataCenterManager.VSEM.NewVSEMVmNetwork")]
    public class NewCiscoVSEMVMNetwork : Cmdlet
    {
        /// <summary>
        /// <para type="description">Connection(s) to the VSEM Provider</para>
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public Connection Connection;
        /// <summary>
        /// <para type="description">The Name should be a string that represents the Name of vm Network.Example: "SampleVMNetwork1"</para>
        /// <para type="description">The maximum length of this string is 64 characters</para>
        /// </summary>
        [Parameter(Mandatory = true)]
        public String VMNetworkDefinitionName;
        /// <summary>
        /// <para type="description">VMNetworkName Should be a string that represents the Name of vm Network</para>
        /// </summary>
        [Parameter(Mandatory = true)]
        public String VMNetworkName;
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
            WriteVerbose("<NewCiscoVSEMVMNetwork ");
            // The Connection parameter is the base type, and the POST and the lookups below need
            // the CiscoConnection returned here.
            CiscoConnection connection = Utils.checkConnection(Connection);

            DebugLog.Log(connection, "<NewCiscoVSEMVMNetwork");
            // This guards against checkConnection returning null, so no request is sent without a
            // connection.
            if (connection== null)
                throw new VSEMArgumentException("Invalid connection object passed");

            
            WriteVerbose("Using Connection to: " + connection.ConnectionState);
            WriteVerbose("NewSampleProviderVSEMVMNetwork >");
            WriteVerbose(VMNetworkName);
            WriteVerbose(VMNetworkDefinitionName);
            WriteVerbose(FabricNetworkDefinitionId.ToString());

            // Each entry is one key/value fragment. They are joined with commas and wrapped in
            // braces at the end to form the request body.
            List<string> VMNetworkConfigParams = new List<string>();
            VMNetworkConfigParams.Add(String.Format(Utils.JSONKeyValueFormat, "name", VMNetworkName));
            VMNetworkConfigParams.Add(String.Format(Utils.JSONKeyValueFormat, "networkSegment", VMNetworkDefinitionName));
            addNetworkSegmentPool(connection, FabricNetworkDefinitionId, VMNetworkConfigParams);

            // This value is accepted but never sent; it only produces a verbose message.
            if (MaxNumberOfPorts != null)
            {
                WriteVerbose("MaxNumberOfPorts parameter is ignored.");
            }

            addIPv4Pool(IPPool, VMNetworkConfigParams);

            // Wraps all fragments in one object. With three entries x, y and z the body is
            // {x,y,z}.
            string VMNetworkConfigInfoJSON = String.Format("{{{0}}}", String.Join(",", VMNetworkConfigParams));

            WriteVerbose("POST JSON:" + VMNetworkConfigInfoJSON);
            var result = connection.PostJSONResource(ApiCall.VM_NETWORK, VMNetworkConfigInfoJSON);

            // Only status 200 counts as success. Any other status, including other 2xx codes,
            // throws with the response text.
            if (result.Item1 != System.Net.HttpStatusCode.OK) //This may only work with Cisco
                throw new VSEMInvalidOperationException(result.Item2);

            //There could be possibility user may be using this without powershell pipe line
            //Get all VMNetwork
            //Get the latest VMNetwork created and populate object, because we might got created from WUI
            //or by other commandlet , We dont have to assume.
            var newVMNetwork = RetrieveCiscoVSEMVmNetwork.getVMNetworks(connection).
                                    Where(vmn => (vmn.Name == VMNetworkName)).FirstOrDefault();
            // The network is read back by name because the POST result is not parsed for an Id. If
            // two networks share the name, the first one in the controller's list is returned.
            if (newVMNetwork == null)
                throw new VSEMInvalidOperationException("Could not retrieve " + VMNetworkName);

            //Write the output of new VM Network
            base.WriteObject(newVMNetwork, false);
            
            // Written after the output object, so this entry is skipped when any step above
            // throws.
            DebugLog.Log(connection, "NewCiscoVSEMVMNetwork>");
        }

        /// <summary>
        /// Adds the "networkSegmentPool" entry, the name of the fabric definition with this Id.
        /// The Add cmdlet of VSEMVmNetworkDefinition sends it too.
        /// </summary>
        internal static void addNetworkSegmentPool(CiscoConnection connection, Guid FabricNetworkDefinitionId, List<string> VMNetworkConfigParams)
        {
            // The fabric definition is looked up by Id only to send its name.
            var fabricNetworkDefinition = RetrieveCiscoVSEMFabricNetworkDefinition.getNetworkDefinitions(connection).Where(
                                            fnd =>
                                                fnd.Id == FabricNetworkDefinitionId
                                            ).FirstOrDefault();

            // When the Id matches no fabric definition, the networkSegmentPool key is left out and
            // the request is still sent.
            if (fabricNetworkDefinition != null)
            {
                VMNetworkConfigParams.Add(String.Format(Utils.JSONKeyValueFormat, "networkSegmentPool", fabricNetworkDefinition.Name));
            }
        }

        /// <summary>
        /// Adds the "ipV4Pool" entry built from the given pools. The Add cmdlet of
        /// VSEMVmNetworkDefinition sends it too.
        /// </summary>
        internal static void addIPv4Pool(VSEMIPAddressPool[] IPPool, List<string> VMNetworkConfigParams)
        {
            // A non-null pool array must contain at least one IPv4 pool, otherwise the command
            // throws before posting. This includes an empty array. Only the first IPv4 pool is
            // sent; the other pools are not used.
            if (IPPool != null)
            {
                var ipPool = IPPool.Where(ipp => ipp.AddressFamily == AddressFamily.IPv4).FirstOrDefault();
                if (ipPool != null)
                {
                    List<string> IPPoolConfig = new List<string>();
                    IPPoolConfig.Add(String.Format(Utils.JSONKeyValueFormat, "name", ipPool.Name));
                    IPPoolConfig.Add(String.Format(Utils.JSONKeyValueFormat, "description", ipPool.Description));
                    IPPoolConfig.Add(String.Format(Utils.JSONKeyValueFormat, "addressFamily", ipPool.AddressFamily.ToString()));
                    IPPoolConfig.Add(String.Format(Utils.JSONKeyValueFormat, "addressRangeStart", ipPool.AddressRangeStart));
                    IPPoolConfig.Add(String.Format(Utils.JSONKeyValueFormat, "addressRangeEnd", ipPool.AddressRangeEnd));
                    IPPoolConfig.Add(String.Format(Utils.JSONKeyValueFormat, "ipAddressSubnet", ipPool.IPAddressSubnet));
                    IPPoolConfig.Add(String.Format(Utils.JSONKeyValueFormat, "ipAddressSubnet", ipPool.IPAddressSubnet));

                    // The doubled braces produce literal braces. For example, with the pool
                    // entries a and b this gives "ipV4Pool": {a,b}, a nested object inside the
                    // outer body.
                    string formatPool = "\"{0}\": {{{1}}}";
                    VMNetworkConfigParams.Add(String.Format(formatPool, "ipV4Pool", String.Join(",", IPPoolConfig)));
                }
                else
                {
                    throw new VSEMArgumentException("Could not find any IPPool V4");
                }
            }
        }
    }
}
