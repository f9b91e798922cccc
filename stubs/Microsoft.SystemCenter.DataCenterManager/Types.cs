// Stand-in for the data types of the management server's provider assembly: plain classes with
// the properties that the provider's adapters set, so that XmlSerializer can write them.
using System;

namespace Microsoft.SystemCenter.DataCenterManager
{
    public enum VSEMExtensionType
    {
        Forwarding
    }

    public enum AddressFamily
    {
        IPv4,
        IPv6
    }

    public enum PropertyType
    {
        String
    }

    public enum VirtualPortProfileAllowedVNicType
    {
        External
    }

    public class VSEMSystemInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public Version Version { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string VendorId { get; set; }
        public Guid[] SwitchExtensionInfoIds { get; set; }
    }

    public class PropertyNameValuePair
    {
        public bool IsArray { get; set; }
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
        public PropertyType PropertyType { get; set; }
    }

    public class VSEMSwitchExtSwitchFeatureConfig
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string WmiClassName { get; set; }
        public PropertyNameValuePair[] Properties { get; set; }
    }

    public class VSEMSwitchExtensionInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public VSEMExtensionType ExtensionType { get; set; }
        public Version MaxVersion { get; set; }
        public Version MinVersion { get; set; }
        public Guid DriverNetCfgInstanceId { get; set; }
        public Guid MandatoryFeatureId { get; set; }
        public bool IsSwitchTeamSupported { get; set; }
        public bool IsChildOfWFPSwitchExtension { get; set; }
        public int? MaxNumberOfPorts { get; set; }
        public int? MaxNumberOfPortsPerHost { get; set; }
        public VSEMSwitchExtSwitchFeatureConfig[] SwitchExtSwitchFeatureConfigs { get; set; }
    }

    public class NetworkGatewayInfo
    {
        public string IPAddress { get; set; }
    }

    public class VSEMIPAddressPool
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public AddressFamily AddressFamily { get; set; }
        public string AddressRangeStart { get; set; }
        public string AddressRangeEnd { get; set; }
        public string IPAddressSubnet { get; set; }
        public NetworkGatewayInfo[] NetworkGateways { get; set; }
        public bool? IsNetBIOSEnabled { get; set; }
        public bool SupportsDHCP { get; set; }
        public string[] DnsSearchSuffixes { get; set; }
        public string[] WINSServers { get; set; }
        public string[] DnsServersIpAddresses { get; set; }
        public string[] ReservedIPAddresses { get; set; }
    }

    public class VSEMVmNetworkDefinition
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid FabricNetworkDefinitionId { get; set; }
        public VSEMIPAddressPool[] IPAddressPools { get; set; }
        public Guid VMNetworkId { get; set; }
        public int? MaxNumberOfPorts { get; set; }
        public string SegmentType { get; set; }
    }

    public class VSEMFabricNetworkDefinition
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FabricNetworkName { get; set; }
        public bool AllowsIntraPortCommunication { get; set; }
        public VSEMIPAddressPool[] IPAddressPools { get; set; }
        public bool SupportsIPSubnetConfigurationOnVMNetworkDefinitions { get; set; }
        public int? MaximumVMNetworkDefinitionsPerVMNetwork { get; set; }
        public bool SupportsVMNetworkProvisioning { get; set; }
        public Guid[] VmNetworkDefinitionIds { get; set; }
    }

    public class VSEMUplinkPortProfile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid SwitchExtensionInfoId { get; set; }
        public Guid[] FabricNetworkDefinitionIds { get; set; }
    }

    public class VSEMVirtualPortProfile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid SwitchExtensionInfoId { get; set; }
        public VirtualPortProfileAllowedVNicType AllowedVNicType { get; set; }
        public long? MaxNumberOfPortsPerHost { get; set; }
        public long? MaxNumberOfPorts { get; set; }
    }

    public class VSEMVmNetwork
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public VSEMVmNetworkDefinition[] VMNetworkDefinition { get; set; }
    }
}
