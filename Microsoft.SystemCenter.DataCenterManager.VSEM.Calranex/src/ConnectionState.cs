/*
 * Lists the two states a connection can be in, connected or disconnected.
 */
namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    public enum ConnectionState
    {
        Connected,
        Disconnected        
    }
}
