/*
 * Cmdlet that reads the system info resource over a supplied connection, converts it with
 * ClassAdapter, logs it, and writes one VSEMSystemInfo to the pipeline. Conversion errors, such as
 * a malformed id or version string, surface as exceptions and nothing is written.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.SystemCenter.DataCenterManager;
using System.Management.Instrumentation;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// Retrieve Virtual System Manager Information
    /// </summary>
    [Cmdlet("Retrieve", "Cisco.VSEMSystemInfo")]
    [ManagedName("DataCenterManager.VSEM.RetrieveVSEMSystemInfo")]
    [OutputType(typeof(VSEMSystemInfo))]
    public class RetrieveCiscoVSEMSystemInfo : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public CiscoConnection Connection;

        protected override void ProcessRecord()
        {
            WriteVerbose("<Retrieve Cisco VSEMSystemInfo");

            var conn = Connection;
            DebugLog.Log(conn, "<Retrieve Cisco VSEMSystemInfo");
            if (conn == null)
            {
                throw new VSEMArgumentException("Invalid connection object passed");
            }

            // Sends a GET to "api/n1k/hyper-v/vsem-system-info" relative to the connection string
            // and deserializes the reply from XML.
            var info = conn.GetInstance<SystemInfo>(ApiCall.SYSTEM_INFO);
            VSEMSystemInfo systemInfo = ClassAdapter.adapt(info);
            WriteVerbose("SystemInfo: " + systemInfo);
            DebugLog.LogValues(conn, "System Info Provider Output", new VSEMSystemInfo[] { systemInfo });

            WriteObject(systemInfo);

            WriteVerbose("RetrieveCiscoVSEMSystemInfo>");
            DebugLog.Log(conn, "Retrieve Cisco VSEMSystemInfo>");
        }
    }
}
