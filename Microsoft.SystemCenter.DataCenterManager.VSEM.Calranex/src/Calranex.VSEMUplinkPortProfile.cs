using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Retrieves Cisco VSEM UplinkPortProfiles</para>
    /// <para type="description">Use this command to retrieve Cisco VSEM UplinkPortProfiles configured into Cisco Fabric Manager</para>
    /// <example>
    /// <maml:title>Retrieve all Cisco VSEM UplinkPortProfiles</maml:title>
    /// <maml:para>RetrieveCiscoVSEMUplinkPortProfile -Connection $ConnectionObject</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// <example>
    /// <maml:title>Retrieve specific Cisco VSEM UplinkPortProfiles with its corresponding IPPools</maml:title>
    /// <maml:para>RetrieveVSEMUplinkPortProfile - -Connection $ConnectionObject -ID "SampleUplinkPortProfiles"</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet("Retrieve", "Cisco.VSEMUplinkPortProfile")]
    [OutputType(typeof(VSEMUplinkPortProfile))]
    [ManagedName("DataCenterManager.VSEM.RetrieveVSEMUplinkPortProfile")]
    public class RetrieveCiscoVSEMUplinkPortProfile : Cmdlet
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
        /// Overloaded ProcessRecord method that does the actual work of the Cmdlet
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteVerbose("<RetrieveCiscoVSEMUplinkPortProfile ");
            var connection = Utils.checkConnection(Connection);

            DebugLog.Log(connection, "<RetrieveCiscoVSEMUplinkPortProfile");
            //Getting UplinkPortProfiles
            var result = connection.GetInstanceSet<UplinkPortProfile>(ApiCall.UPLINK_PORT_PROFILE);
            // Fabric definitions are fetched so the adapter can relate each uplink profile to
            // them. This costs one extra controller read per invocation.
            var networkDefinitions = RetrieveCiscoVSEMFabricNetworkDefinition.getNetworkDefinitions(connection);

            //Convert to VSEMUplinkPortProfile
            var output = result.Select(i =>
                ClassAdapter.adapt(i, networkDefinitions)
            ).ToList();


            // An omitted ID is Guid.Empty and means return all profiles. A given ID must match at
            // least one profile or the command fails.
            if (ID != Guid.Empty)
            {
                output = output.Where(pp => (pp.Id == ID)).ToList();

                if (output.Count == 0)
                    throw new VSEMArgumentException("Unrecognized id is passed");
            }

            DebugLog.LogValues(connection, "Uplink PortProfiles Provider Output", output);
            // Output is written only once the whole list has been adapted and filtered.
            Utils.Write(this, output);
            WriteVerbose("RetrieveCiscoVSEMUplinkPortProfile >");
            DebugLog.Log(connection, "RetrieveCiscoVSEMUplinkPortProfile>");
        }
    }
}
