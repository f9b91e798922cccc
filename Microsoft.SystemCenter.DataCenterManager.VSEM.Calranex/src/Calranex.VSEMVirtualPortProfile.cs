using Microsoft.SystemCenter.DataCenterManager;
using System;
using System.Management.Automation;
using System.Management.Instrumentation;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// <para type="synopsis">Retrieves Cisco VSEM VirtualPortProfiles</para>
    /// <para type="description">Use this command to retrieve Cisco VSEM VirtualPortProfiles configured into Cisco Fabric Manager</para>
    /// <example>
    /// <maml:title>Retrieve all Cisco VSEM VirtualPortProfiles</maml:title>
    /// <maml:para>RetrieveCiscoVSEMVirtualPortProfile -Connection $ConnectionObject</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// <example>
    /// <maml:title>Retrieve specific Cisco VSEM VirtualPortProfiles with its corresponding IPPools</maml:title>
    /// <maml:para>RetrieveVSEMVirtualPortProfile - -Connection $ConnectionObject -ID "SampleVirtualPortProfiles"</maml:para>
    /// <dev:code></dev:code>
    /// </example>
    /// </summary>
    [Cmdlet("Retrieve", "Cisco.VSEMVirtualPortProfile")]
    [OutputType(typeof(VSEMVirtualPortProfile))]
    [ManagedName("DataCenterManager.VSEM.RetrieveVSEMVirtualPortProfile")]
    public class RetrieveCiscoVSEMVirtualPortProfile : Cmdlet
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
            WriteVerbose("<RetrieveCiscoVSEMVirtualPortProfile ");
            var connection = Utils.checkConnection(Connection);

            DebugLog.Log(connection, "<RetrieveCiscoVSEMVirtualPortProfile");
            //Getting VirtualPortProfiles
            var result = connection.GetInstanceSet<VirtualPortProfile>(ApiCall.VIRTUAL_PORT_PROFILE);

            //Convert to VSEMVirtualPortProfile
            var output = result.Select( i =>
                        ClassAdapter.adapt(i)
            ).ToList();


            // Guid.Empty means no ID was given. A given ID must match an adapted profile Id,
            // otherwise an argument exception is thrown and nothing is written.
            if (ID != Guid.Empty)
            {
                output = output.Where( vpp => (vpp.Id == ID)).ToList();

                if (output.Count == 0)
                    throw new VSEMArgumentException("Unrecognized id is passed");
            }
            

            DebugLog.LogValues(connection, "VPPs Provider Output", output);
            // Nothing is written when the ID check above throws.
            Utils.Write(this, output);
            WriteVerbose("RetrieveCiscoVSEMVirtualPortProfile >");
            DebugLog.Log(connection, "RetrieveCiscoVSEMVirtualPortProfile>");
        }
    }
}
