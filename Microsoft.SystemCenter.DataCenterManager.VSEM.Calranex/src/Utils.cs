/*
 * Shared helpers for the cmdlets and adapters: connection checking, writing arrays to the
 * pipeline, splitting strings, parsing Guids and enums, converting subnets to CIDR, and buffering
 * response streams. The helpers keep no state apart from the static regex and format string. Parse
 * failures are raised as exceptions, VSEMArgumentException or ArgumentException among them, rather
 * than returned as default values.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Security;
using System.Net;

namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    public static class Utils
    {
        // {"PropertyName" : "PropertyValue"}
        public static string JSONKeyValueFormat = "\"{0}\": \"{1}\"";

        #region Helpers
        /// <summary>
        ///     Validate Connection parameter passed and return valid object type
        /// </summary>
        public static CiscoConnection checkConnection(object connection)
        {
            // Any object that is not a CiscoConnection, null included, is rejected.
            var conn = connection as CiscoConnection;

            if (conn == null)
            {
                throw new VSEMArgumentException("Invalid connection object passed");
            }
            return conn;
        }

        public static void Write<T>(Cmdlet c, List<T> list)
        {
            Write(c, list.ToArray());
        }

        /// <summary>
        ///     Write a valid object or array to command pipe-line
        /// </summary>
        public static void Write<T>(Cmdlet c, T[] arr)
        {
            if (c == null) return;

            try
            {
                // Null writes a single null object. An empty array is enumerated and so writes
                // nothing. Several elements are written one by one, and exactly one element is
                // written as itself.
                if (arr == null)
                {
                    c.WriteObject(null);
                }
                else if (arr.Length == 0 || arr.Length > 1)
                {
                    c.WriteObject(arr, true);
                }
                else if (arr.Length == 1)
                {
                    c.WriteObject(arr[0]);
                }
            }
            catch (Exception ex)
            {
                // Write failures are reported as verbose output, then passed on so the cmdlet fails
                // or stops with its pipeline.
                c.WriteVerbose("WriteArray Error: " + ex.Message);
                throw;
            }
        }

        public static string[] IfNotNullOrEmptySplit(string s)
        {
            return IfNotNullOrEmptySplit(s, ',');
        }

        public static string[] IfNotNullOrEmptySplit(string s, char delim)
        {
            // No trimming is done: "a, b" gives "a" and " b".
            return String.IsNullOrEmpty(s) ? null : s.Split(delim);
        }

        public static Guid toGuid(string s)
        {
            Guid ret = Guid.Empty;
            // Null or empty input returns Guid.Empty; only a non-empty string that fails to parse
            // throws.
            if (!String.IsNullOrEmpty(s))
            {
                if (!Guid.TryParse(s, out ret))
                {
                    throw new VSEMArgumentException(String.Format("Can not convert {0} to Guid value.", s));
                }
            }

            return ret;
        }

        /// <summary>
        /// Accepts dotted IPv4 with a first octet of 1–255, other octets of 0–255, and a one- or
        /// two-digit prefix length.
        /// </summary>
        private static Regex validCIDR = new Regex(
            "^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}/[0-9]{1,2}$");

        public static bool isCIDR(string subnet)
        {
            return validCIDR.IsMatch(subnet);
        }

        public static string toCIDR(string ipaddress, string subnetmask)
        {
            if (String.IsNullOrEmpty(ipaddress))
            {
                throw new ArgumentException("Failed to convert to CIDR: IPAddress can not be empty");
            }
            if (String.IsNullOrEmpty(subnetmask))
            {
                throw new ArgumentException("Failed to convert to CIDR: Subnet can not be empty");
            }

            if (isCIDR(subnetmask))
            {
                return subnetmask;
            }

            System.Net.IPAddress ipAddress;
            if (!System.Net.IPAddress.TryParse(ipaddress, out ipAddress))
            {
                throw new ArgumentException(String.Format("Invalid IPAddress <{0}>", ipaddress));
            }

            System.Net.IPAddress ipSubnetMask;
            if (!System.Net.IPAddress.TryParse(subnetmask, out ipSubnetMask))
            {
                throw new ArgumentException(String.Format("Invalid Subnet mask <{0}>", subnetmask));
            }

            byte[] ip = ipAddress.GetAddressBytes();
            byte[] mask = ipSubnetMask.GetAddressBytes();

            // IPv4 gives 4 bytes and IPv6 gives 16, so mixing families is rejected here.
            if (ip.Length != mask.Length)
            {
                throw new ArgumentException("Invalid subnet for IP Address");
            }

            int len = ip.Length;
            // get network id for given subnet mask
            byte[] retArr = new byte[len];
            for (int i = 0; i < len; i++)
            {
                retArr[i] = (byte)(ip[i] & mask[i]);
            }

            // Count network bits
            int netBits = 0;
            for (int k = 0; k < len; k++)
            {
                while (mask[k] > 0)
                {
                    netBits++;
                    mask[k] <<= 1;
                }
            }
            return String.Join<byte>(".", retArr) + '/' + netBits;
        }

        public static VSEMExtensionType toExtensionType(string value)
        {
            return toEnum<VSEMExtensionType>(value);
        }

        public static AddressFamily toAddressFamily(string value)
        {
            return toEnum<AddressFamily>(value);
        }

        public static T toEnum<T>(string value)
        {
            // Enum.Parse is case-sensitive here and throws for a null or unknown name.
            return (T)Enum.Parse(typeof(T), value);
        }

        public static MemoryStream copyToMemoryStreamAndClose(Stream inStream)
        {
            // Copies the whole input, rewinds to the start, and disposes the input. The caller
            // owns the returned memory stream.
            MemoryStream mem = new MemoryStream();
            using (inStream)
            {
                inStream.CopyTo(mem);
                mem.Position = 0;
                return mem;
            }
        }

        #endregion Helpers
    }
}
