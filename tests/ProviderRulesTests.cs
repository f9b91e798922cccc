/*
 * Checks two conversions with independent xUnit facts: Utils.toCIDR, which turns an address and
 * mask into network/prefix form, and ClassAdapter.adapt, which turns an IpAddressPool into a
 * VSEMIPAddressPool.
 */
using System;
using Microsoft.SystemCenter.DataCenterManager;
using Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules that the provider's retrieve cmdlets rest on.
    /// </summary>
    public class ProviderRulesTests
    {
        [Fact]
        public void ToCidrTurnsAMaskIntoAPrefixAndKeepsACidr()
        {
            Assert.Equal("192.0.2.0/24", Utils.toCIDR("192.0.2.77", "255.255.255.0"));
            // When the second argument is already in CIDR form, it comes back unchanged and the
            // address is ignored.
            Assert.Equal("10.1.0.0/16", Utils.toCIDR("192.0.2.77", "10.1.0.0/16"));
        }

        [Fact]
        public void ToCidrRejectsEmptyAndMixedFamilyInput()
        {
            Assert.Throws<ArgumentException>(() => Utils.toCIDR("", "255.255.255.0"));
            Assert.Throws<ArgumentException>(() => Utils.toCIDR("192.0.2.1", null));
            Assert.Throws<ArgumentException>(() => Utils.toCIDR("2001:db8::1", "255.255.255.0"));
        }

        [Fact]
        public void StaticPoolNeedsRangeAndSubnet()
        {
            var pool = new IpAddressPool { name = "p", dhcp = false, addressRangeStart = "192.0.2.10", addressFamily = "IPv4" };

            // Only the range start is set, so the static pool has no subnet; adapt refuses it, and
            // the message names the pool.
            var ex = Assert.Throws<VSEMArgumentException>(() => ClassAdapter.adapt(pool));
            Assert.Contains("Bad IpAddressPool p", ex.Message);
        }

        [Fact]
        public void DhcpPoolLeavesRangeAndSubnetNull()
        {
            var pool = new IpAddressPool
            {
                name = "p", dhcp = true, addressFamily = "IPv6",
                addressRangeStart = "192.0.2.10", ipAddressSubnet = "255.255.255.0", dnsServersList = "192.0.2.2,192.0.2.3"
            };

            // With dhcp true, the range and subnet given here are dropped, while the
            // comma-separated DNS list is split in order.
            VSEMIPAddressPool adapted = ClassAdapter.adapt(pool);

            Assert.Null(adapted.AddressRangeStart);
            Assert.Null(adapted.IPAddressSubnet);
            Assert.True(adapted.SupportsDHCP);
            Assert.Equal(AddressFamily.IPv6, adapted.AddressFamily);
            Assert.Equal(new[] { "192.0.2.2", "192.0.2.3" }, adapted.DnsServersIpAddresses);
        }
    }
}
