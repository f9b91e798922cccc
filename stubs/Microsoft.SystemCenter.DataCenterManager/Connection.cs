// Stand-in for the connection types of the management server's provider assembly: only the
// members that the provider cmdlets use.
using System.Management.Automation;

namespace Microsoft.SystemCenter.DataCenterManager
{
    /// <summary>
    /// Base of every provider connection.
    /// </summary>
    public class Connection
    {
    }

    /// <summary>
    /// What the management server hands to the provider's open cmdlet.
    /// </summary>
    public class ConnectionParams
    {
        public string ConnectionString { get; set; }

        public PSCredential Credential { get; set; }
    }
}
