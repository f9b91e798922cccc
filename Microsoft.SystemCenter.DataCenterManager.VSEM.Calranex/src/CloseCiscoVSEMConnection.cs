/*
 * Cmdlet that marks a connection from Open-Cisco.VSEMConnection as disconnected and writes the
 * same object back to the pipeline. No request is sent to the switch.
 */
using System.Management.Automation;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// Closes the connection to Cisco Nexus instance
    /// </summary>
    [Cmdlet(VerbsCommon.Close, "Cisco.VSEMConnection")]
    [System.Management.Instrumentation.ManagedName("DataCenterManager.VSEM.CloseVSEMConnection")]
    public class CloseCiscoVSEMConnection : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public CiscoConnection Connection;

        protected override void ProcessRecord()
        {
            WriteVerbose("<Close Cisco VSEMConnection");

            var conn = Connection;
            DebugLog.Log(conn, "<Close Cisco VSEMConnection");
            // Rejects a null connection with a VSEM argument error before any state changes.
            if (conn == null)
            {
                throw new VSEMArgumentException("Invalid connection object passed");
            }
            WriteVerbose("Close Connection...");
            conn.Close();
            WriteVerbose("Closed Connection");
            // Emitting the closed connection lets later pipeline stages still inspect its state.
            WriteObject(Connection);
            WriteVerbose("Close Cisco VSEMConnection>");
            DebugLog.Log(conn, "Close Cisco VSEMConnection>");
        }
    }
}
