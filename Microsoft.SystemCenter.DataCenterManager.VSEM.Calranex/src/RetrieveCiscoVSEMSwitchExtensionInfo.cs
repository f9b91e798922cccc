/*
 * Cmdlet that fetches the switch extension info from the switch's REST API, converts it with
 * ClassAdapter, and writes it to the pipeline. The API returns a single extension, which is
 * wrapped in a one-element array so that the optional ID filter and Utils.Write can treat it as a
 * list.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.SystemCenter.DataCenterManager;
using System.Management.Instrumentation;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// Retrieve Virtual System Manager Information
    /// </summary>
    [Cmdlet("Retrieve", "Cisco.VSEMSwitchExtensionInfo")]
    [ManagedName("DataCenterManager.VSEM.RetrieveVSEMSwitchExtensionInfo")]
    [OutputType(typeof(VSEMSwitchExtensionInfo))]
    public class RetrieveCiscoVSEMSwitchExtensionInfo : Cmdlet
    {
        #region connect_cmdlet_parameters
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public CiscoConnection Connection;

        [Parameter(Mandatory = false)]
        public Guid ID = Guid.Empty;
        #endregion connect_cmdlet_parameters

        protected override void ProcessRecord()
        {
            WriteVerbose("<Retrieve Cisco VSEMSwitchExtensionInfo");

            var conn = Utils.checkConnection(Connection);
            DebugLog.Log(conn, "<RetrieveCiscoVSEMSwitchExtensionInfo");

            var extensionInfo = conn.GetInstance<SwitchExtensionInfo>(ApiCall.SWITCH_EXTENSION_INFO);
            VSEMSwitchExtensionInfo info = ClassAdapter.adapt(extensionInfo);
            VSEMSwitchExtensionInfo[] vem1kv = new VSEMSwitchExtensionInfo[] { info };

            // With an ID, the array is narrowed to the matching extension. An unknown ID throws
            // VSEMArgumentException instead of writing an empty result.
            if (ID != Guid.Empty)
            {
                bool found = false;
                foreach (VSEMSwitchExtensionInfo cur_extension in vem1kv)
                {
                    if (ID == cur_extension.Id)
                    {
                        found = true;
                        vem1kv = new VSEMSwitchExtensionInfo[] { cur_extension };
                        break;
                    }
                }
                if (!found)
                {
                    throw new VSEMArgumentException("Unrecognized id is passed");
                }
            }
            DebugLog.LogValues(conn, "Switch Extension Info Provider Output", vem1kv);
            // A one-element array is written as a single object, not as a collection.
            Utils.Write(this, vem1kv);

            WriteVerbose("Retrieve Cisco VSEMSwitchExtensionInfo>");
            DebugLog.Log(conn, "RetrieveCiscoVSEMSwitchExtensionInfo>");
        }

    }
}
