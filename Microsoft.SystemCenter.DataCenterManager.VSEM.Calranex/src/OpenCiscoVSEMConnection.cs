/*
 * Cmdlet that creates a CiscoConnection from the given parameters, points the debug log at a file
 * named after the switch address, and probes the REST API before returning the connection. The
 * probe is a GET on the API root through isApiPresent. A missing credential, an empty reply,
 * rejected credentials and other web failures each end in a different VSEM exception. A connection
 * is written only after the switch has answered.
 */
using System.Collections.Generic;
using System.Net;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Microsoft.SystemCenter.DataCenterManager;
using System.Management.Instrumentation;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// Opens a VSEM connection to the Cisco Nexus.
    /// </summary>
    [Cmdlet(VerbsCommon.Open, "Cisco.VSEMConnection")]
    [ManagedName("DataCenterManager.VSEM.OpenVSEMConnection")]
    [OutputType(typeof(Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex.CiscoConnection))]
    public class OpenCiscoVSEMConnection : Cmdlet
    {
        #region ConnectionCommandParameters

        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public ConnectionParams ConnectionParams;

        #endregion ConnectionCommandParameters

        protected override void ProcessRecord()
        {
            WriteVerbose("<Open Cisco VSEMConnection");

            WriteVerbose("Open Connection To: " + ConnectionParams.ConnectionString);
            WriteVerbose("Connecting...");
            // Checked first because every request builds its credentials from this object.
            if (ConnectionParams.Credential == null)
            {
                throw new VSEMAccessDeniedException("Authentication credentialis is not set");
            }
            CiscoConnection connection = new CiscoConnection
            {
                ConnectionParams = ConnectionParams
            };

            string clear = ConnectionParams.ConnectionString;
            if (clear.Length > 7)
            {
                if (clear[7] == '/' || clear[7] == '\\')
                {
                    clear = clear.Remove(0, 8);
                }
                else if (clear[6] == '/' || clear[6] == '\\')
                {
                    clear = clear.Remove(0, 7);
                }
            }
            // A port or a path after the host would put a colon or a folder separator in the file name.
            foreach (char c in new[] { ':', '/', '\\' })
            {
                clear = clear.Replace(c, '_');
            }
            DebugLog.setLogFile(clear + ".txt");
            DebugLog.Log(connection, "Created CiscoConnection");
            try
            {
                if (!connection.isApiPresent)
                {
                    // This exception is not a WebException, so it passes the catch below
                    // unchanged.
                    throw new VSEMConnectionFailedException("REST stack is not present");
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                // Only a 401 protocol error becomes access-denied. Timeouts, name-resolution
                // failures and other statuses are wrapped in VSEMException, with the original kept
                // as the inner exception.
                if (ex.Status == WebExceptionStatus.ProtocolError &&
                    response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new VSEMAccessDeniedException("Invalid credentials");
                }
                throw new VSEMException("Could not open connection to the switch", ex);
            }

            WriteVerbose("Open Cisco VSEMConnection>");
            WriteObject(connection);
        }
    }
}
