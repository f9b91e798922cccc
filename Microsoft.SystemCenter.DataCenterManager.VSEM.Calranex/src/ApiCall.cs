/*
 * Holds the relative resource paths of the switch's REST API. Each path is built by joining
 * segments with "/" and later appended to the connection string by CiscoConnection. Paths have no
 * leading or trailing slash.
 */
using System;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    /// <summary>
    /// Resource paths of the switch's REST management API
    /// </summary>
    public struct ApiCall
    {
        public static readonly string API = "api";
        /// <summary>
        /// Static field initializers run in textual order, so each path may only build on fields
        /// declared above it; a reference to a later field would see null.
        /// </summary>
        public static readonly string N1KV = String.Join("/", new string[] { API, "n1k" });
        public static readonly string HYPER_V_PREFIX = String.Join("/", new string[] { N1KV, "hyper-v" });
        public static readonly string SYSTEM_INFO = String.Join("/", new string[] { HYPER_V_PREFIX, "vsem-system-info" });
        public static readonly string SWITCH_EXTENSION_INFO = String.Join("/", new string[] { HYPER_V_PREFIX, "switch-extension-info" });
        /// <summary>
        /// Example: VM_NETWORK resolves to "api/n1k/hyper-v/vm-network".
        /// </summary>
        public static readonly string VM_NETWORK = String.Join("/", new string[] { HYPER_V_PREFIX, "vm-network" });
        /// <summary>
        /// From here on, paths hang directly off N1KV rather than the hyper-v prefix, e.g.
        /// "api/n1k/network-segment-pool".
        /// </summary>
        public static readonly string FABRIC_NETWORK_DEFINITION = String.Join("/", new string[] { N1KV, "network-segment-pool" });
        public static readonly string VM_NETWORK_DEFINITION = String.Join("/", new string[] { N1KV, "network-segment" });
        public static readonly string UPLINK_PORT_PROFILE = String.Join("/", new string[] { N1KV, "uplink-port-profile" });
        public static readonly string VIRTUAL_PORT_PROFILE = String.Join("/", new string[] { N1KV, "virtual-port-profile" });
        public static readonly string IP_ADDRESS_POOL = String.Join("/", new string[] { N1KV, "ip-pool-template" });
    }
}
