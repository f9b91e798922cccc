/*
 * Holds fixed names for opaque data: a display name, a property name and a WMI class name.
 */
namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    internal static class ProviderConstants
    {
        public const string OPDataName = "Cisco Nexus 1000v opaque data";
        public const string OPDataPropertyName = "OpaqueData";
        public const string OPDataWmiClassName = "Cisco_SwitchCustomSettingData";
    }
}
