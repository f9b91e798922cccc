/*
 * Translates objects deserialized from the switch's REST API into the VSEM types the cmdlets
 * return. Each adapt overload copies fields, turning string ids into Guids with Utils.toGuid,
 * version strings into Version and comma lists into arrays. Some overloads resolve
 * cross-references from lists adapted earlier. Fabric network definitions feed VM network
 * definitions and uplink port profiles, and adapted VM network definitions feed VM networks, so
 * callers must adapt in that order. Malformed ids, versions or enum names raise exceptions rather
 * than yielding defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    public static class ClassAdapter
    {
        /// <summary>
        /// Adapts SystemInfo (CISCO) to VSEMSystemInfo (VSEM)
        /// </summary>
        public static VSEMSystemInfo adapt(SystemInfo obj)
        {
            // new Version throws for a null or malformed string, while "5.2.1" parses.
            // SwitchExtensionInfoIds reuses the system's own id as its only entry, so the system
            // info and its switch extension share one Guid.
            VSEMSystemInfo ret = new VSEMSystemInfo()
            {
                Id = Utils.toGuid(obj.id),
                Name = obj.name,
                Manufacturer = obj.manufacturer,
                Version = new Version(obj.version),
                Model = obj.model,
                Description = obj.description,
                VendorId = obj.vendorId,
                SwitchExtensionInfoIds = new Guid[] { Utils.toGuid(obj.id) }
            };
            return ret;
        }

        /// <summary>
        /// Adapts SwitchExtensionInfo (CISCO) to VSEMSwitchExtensionInfo (VSEM)
        /// </summary>
        public static VSEMSwitchExtensionInfo adapt(SwitchExtensionInfo obj)
        {
            // Both version strings must parse, and toExtensionType needs an exact enum member name
            // because Enum.Parse is case-sensitive here. Empty id strings become Guid.Empty rather
            // than an exception.
            VSEMSwitchExtensionInfo ret = new VSEMSwitchExtensionInfo()
            {
                Name = obj.name,
                Id = Utils.toGuid(obj.id),
                ExtensionType = Utils.toExtensionType(obj.extensionType),
                MaxVersion = new Version(obj.maxVersion),
                MinVersion = new Version(obj.minVersion),
                DriverNetCfgInstanceId = Utils.toGuid(obj.drivernetcfginstanceid),
                MandatoryFeatureId = Utils.toGuid(obj.mandatoryFeatureId),
                IsSwitchTeamSupported = obj.isSwitchTeamSupported,
                IsChildOfWFPSwitchExtension = obj.isChildOfWFPSwitchExtension,
                MaxNumberOfPorts = obj.maxNumberOfPorts,
                MaxNumberOfPortsPerHost = obj.maxNumberOfPortsPerHost,
                SwitchExtSwitchFeatureConfigs = new VSEMSwitchExtSwitchFeatureConfig[] { 
                    new VSEMSwitchExtSwitchFeatureConfig
                    {
                        // The extension's opdata string travels inside one feature config holding
                        // one string property, whose names come from ProviderConstants.
                        Id = Utils.toGuid(obj.switchExtensionFeatureConfigId),
                        Name = ProviderConstants.OPDataName,
                        WmiClassName = ProviderConstants.OPDataWmiClassName,
                        Properties = new PropertyNameValuePair[] {
                            new PropertyNameValuePair {
                                IsArray = false,
                                PropertyName = ProviderConstants.OPDataPropertyName,
                                PropertyValue = obj.opdata,
                                PropertyType = PropertyType.String
                            }
                        }
                    }
                }
            };
            return ret;
        }

        /// <summary>
        /// Adapts IpAddressPool (CISCO) to VSEMIPAddressPool (VSEM)
        /// </summary>
        public static VSEMIPAddressPool adapt(IpAddressPool obj)
        {
            // Range and subnet stay null for DHCP pools, so only static pools carry addressing.
            string start = null;
            string end = null;
            string ip = null;

            // Static pools need a range start and a subnet; the range end may be empty.
            if (! obj.dhcp)
            {
                if (String.IsNullOrEmpty(obj.addressRangeStart) || String.IsNullOrEmpty(obj.ipAddressSubnet))
                {
                    throw new VSEMArgumentException(String.Format("Bad IpAddressPool {0}: IpAddress range and Subnet must be set when Dhcp is disabled.", obj.name));
                }
                start = obj.addressRangeStart;
                end = obj.addressRangeEnd;
                ip = Utils.toCIDR(obj.addressRangeStart, obj.ipAddressSubnet);
            }

            VSEMIPAddressPool ret = new VSEMIPAddressPool()
            {
                Name = obj.name,
                Description = obj.description,
                AddressFamily = Utils.toAddressFamily(obj.addressFamily),
                AddressRangeStart = start,
                AddressRangeEnd = end,
                IPAddressSubnet = ip,
                NetworkGateways = (String.IsNullOrEmpty(obj.gateway) ? null : new NetworkGatewayInfo[] { new NetworkGatewayInfo { IPAddress = obj.gateway } }),
                IsNetBIOSEnabled = obj.netbt,
                SupportsDHCP = obj.dhcp,
                DnsSearchSuffixes = Utils.IfNotNullOrEmptySplit(obj.dnsSuffixList),
                WINSServers = Utils.IfNotNullOrEmptySplit(obj.netbiosServersList),
                DnsServersIpAddresses = Utils.IfNotNullOrEmptySplit(obj.dnsServersList),
                ReservedIPAddresses = Utils.IfNotNullOrEmptySplit(obj.reservedIpList)
            };

            return ret;
        }

        /// <summary>
        /// Adapts VmNetworkDefinition (CISCO) to VSEMVmNetworkDefinition (VSEM)
        /// </summary>
        public static VSEMVmNetworkDefinition adapt(VmNetworkDefinition obj, List<IpAddressPool> ipPools, List<VSEMFabricNetworkDefinition> fabricNetworkDefinitions)
        {
            // Find matching IpPool
            VSEMIPAddressPool[] pools = new VSEMIPAddressPool[] { };
            // Pools are matched by name only, and no match leaves the empty pool array. List.Find
            // needs a non-null ipPools list.
            var found = ipPools.Find(i => i.name == obj.ipPoolName);
            if (found != null)
            {
                // Set ID since it's needed for lookup/deletion calls to Cisco's API
                VSEMIPAddressPool pool = ClassAdapter.adapt(found);
                // The Id comes from the segment's ipPoolId, because adapt(IpAddressPool) sets no
                // Id of its own.
                pool.Id = Utils.toGuid(obj.ipPoolId);
                pools = new VSEMIPAddressPool[] { pool };
            }

            VSEMVmNetworkDefinition ret = new VSEMVmNetworkDefinition()
            {
                Name = obj.name,
                Id = Utils.toGuid(obj.id),
                FabricNetworkDefinitionId = fabricNetworkDefinitions
                    .Where(networkDefinition => networkDefinition.Name == obj.networkSegmentPool)
                    .Select(networkDefinition => networkDefinition.Id)
                    .SingleOrDefault(),
                IPAddressPools = pools,
                VMNetworkId = Utils.toGuid(obj.vmNetworkId),
                MaxNumberOfPorts = obj.maxNumberOfPorts,
                SegmentType = obj.segmentType
            };
            return ret;
        }

        /// <summary>
        /// Adapts FabricNetworkDefinition (CISCO) to VSEMFabricNetworkDefinition (VSEM)
        /// </summary>
        public static VSEMFabricNetworkDefinition adapt(FabricNetworkDefinition obj)
        {
            VSEMFabricNetworkDefinition ret = new VSEMFabricNetworkDefinition()
            {
                Name                                               = obj.name,
                Id                                                 = Utils.toGuid(obj.id),
                FabricNetworkName                                  = obj.logicalNetwork,
                AllowsIntraPortCommunication                       = obj.intraPortCommunication,
                IPAddressPools                                     = new VSEMIPAddressPool[]{},
                SupportsIPSubnetConfigurationOnVMNetworkDefinitions = obj.supportsIpPool,
                MaximumVMNetworkDefinitionsPerVMNetwork            = obj.maximumNetworkSegmentsPerVMNetwork,
                SupportsVMNetworkProvisioning                      = obj.supportsVMNetworkProvisioning
            };
            return ret;
        }

        /// <summary>
        /// Adapts UplinkPortProfile (CISCO) to VSEMUplinkPortProfile (VSEM)
        /// </summary>
        public static VSEMUplinkPortProfile adapt(UplinkPortProfile obj, List<VSEMFabricNetworkDefinition> networkDefinitions)
        {
            // Find the network definitions assigned to this uplink port profile
            // NOTE: We look up port profiles by name but establish associations using ids
            string[] networkDefinitionNames = Utils.IfNotNullOrEmptySplit(obj.networkSegmentPool) ?? new string[] { };
            // Names are matched exactly. Names with no adapted definition are dropped, and the ids
            // follow the order of networkDefinitions, not of the name list. For example,
            // "pool-a,pool-b" with only "pool-a" adapted yields one id.
            Guid[] ids = networkDefinitions
                .Where(networkDefinition => networkDefinitionNames.Contains(networkDefinition.Name))
                .Select(networkDefinition => networkDefinition.Id)
                .ToArray();

            VSEMUplinkPortProfile ret = new VSEMUplinkPortProfile()
            {
                Name = obj.name,
                Id = Utils.toGuid(obj.id),
                SwitchExtensionInfoId = Utils.toGuid(obj.switchId),
                FabricNetworkDefinitionIds = ids
            };
            return ret;
        }

        /// <summary>
        /// Adapts VirtualPortProfile (CISCO) to VSEMVirtualPortProfile (VSEM)
        /// </summary>
        public static VSEMVirtualPortProfile adapt(VirtualPortProfile obj)
        {
            // Every virtual port profile is reported with vNIC type External, and the switch's
            // maxPorts field maps to MaxNumberOfPorts.
            VSEMVirtualPortProfile ret = new VSEMVirtualPortProfile()
            {
                Name = obj.name,
                Id = Utils.toGuid(obj.id),
                SwitchExtensionInfoId = Utils.toGuid(obj.switchId),
                AllowedVNicType = VirtualPortProfileAllowedVNicType.External,
                MaxNumberOfPortsPerHost = obj.maxNumberOfPortsPerHost,               
                MaxNumberOfPorts = obj.maxPorts
            };
            return ret;
        }

        /// <summary>
        /// Adapts VMNetwork (CISCO) to VSEMVmNetwork (VSEM)
        /// </summary>
        public static VSEMVmNetwork adapt(VMNetwork obj, List<VSEMVmNetworkDefinition> vmNetworkDefinitions)
        {
            // The id is compared directly with each definition's VMNetworkId, as set by
            // adapt(VmNetworkDefinition). A VM network with no matching definitions gets an empty
            // array, not null.
            VSEMVmNetwork ret = new VSEMVmNetwork()
            {
                Name = obj.name,
                Id = obj.id,
                // Note: associate using id, not name
                // (e.g. A VMNetwork 'Tenant-A' is satisified by VMNetworkDefinitions 'Web-Tier-1x' and 'Web-Tier-2x')
                VMNetworkDefinition = vmNetworkDefinitions.Where(i => i.VMNetworkId == obj.id).ToArray()
            };
            return ret;
        }
    }
}
