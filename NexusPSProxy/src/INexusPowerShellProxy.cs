/*
 * Declares the COM-visible contract through which clients check and change the host's physical
 * adapters and the switch extension's port, switch and VLAN feature data. Every member hands back
 * its result through an out parameter instead of a return value; the tests expect an int result of
 * 0 on success and -1 on failure, and a uint flag of 1 or 0.
 */
using System.Runtime.InteropServices;

namespace NexusPSProxy
{
    /// <summary>
    /// The COM interface through which clients reach NexusPowerShellProxy.
    /// </summary>
    [ComVisible(true)]
    public interface INexusPowerShellProxy
    {
        /// <summary>
        /// IsValidOut is 1 only when mtu is one of the adapter's allowed jumbo-packet values; an
        /// unknown adapter gives 0, not an error.
        /// </summary>
        void IsPortMtuValid(string ifDescription, uint mtu, out uint IsValidOut);

        void SetPortMtu(string ifDescription, uint mtu, out int retVal);

        void SetPortSpeedDuplex(string ifDescription, uint speedDuplex, out int retVal);

        void GetPortSpeedDuplexValid(string ifDescription, out uint SpeedDuplexValidOut);

        void GetPortAdvancedPropertyValid(out uint AdvancedPropertyValidOut);

        void SetPnicPortPodConfig(string ifDescription,
                                  string macAddress,
                                  string switchNameIn,
                                  string podData,
                                  out int retVal);

        void SetVnicPortPodState(string guid_in,
                                 string ifDescription,
                                 string macAddress,
                                 string switchNameIn,
                                 string podData,
                                 out int retVal);

        void SetVnicPortPodConfig(string guid_in,
                                  string ifDescription,
                                  string macAddress,
                                  string switchNameIn,
                                  string podData,
                                  out int retVal);

        void SetSwitchOpaqueData(string opaqueData,
                                 out int retVal);

        /// <summary>
        /// guid_in takes the same form as in the other vNIC members: two GUIDs joined by "--".
        /// </summary>
        void SetVnicVlanPortProperty(string guid_in,
                                     int ConfigMode,
                                     int VlanMode,
                                     int AccessVlanId,
                                     int NativeVlanId,
                                     int PVlanMode,
                                     int PrimaryVlanId,
                                     int SecondaryVlanId,
                                     out int retVal);
    }
}
