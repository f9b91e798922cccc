/*
 * Answers connection requests from XML files on disk instead of from a live device. Each resource
 * path is mapped to a ".url" file under the connection string, and that file is either handed back
 * as a raw read stream or deserialized. Single-object reads expect an "instance" root whose
 * "properties" child holds the object. Set reads expect a "set" root with repeated "instance"
 * children and keep only their properties. The remaining classes give the shape of those
 * properties: system, switch extension, network definition, IP pool, port profile and VM network
 * data.
 */
namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{    
    using System;
    using System.IO;    
    using System.Linq;
    using System.Xml.Serialization;
    using System.Collections.Generic;

    public class XMLDummyCiscoConnection : CiscoConnection
    {
        private const string REQUEST_PREFIX = @"\vsm\";
        private const string REQUEST_SUFFIX = ".url";        

        private static string resourceToFile(string connectionString, string resource)
        {
            // The string is concatenated, not combined, so the connection string must end where
            // the resource begins, and "/" becomes the platform's separator. For example, base
            // "C:\data\" and resource "a/b" give "C:\data\a\b.url" on Windows, and base "/data/"
            // gives "/data/a/b.url" on Linux.
            return Path.GetFullPath(connectionString + resource.Replace('/', Path.DirectorySeparatorChar) + REQUEST_SUFFIX);
        }

        /// <summary>
        /// Returns an open stream that the caller owns and must dispose. FileMode.Open makes a
        /// missing file throw instead of creating it, and FileShare.Read lets other readers open
        /// the same file at the same time.
        /// </summary>
        public override Stream GetResource(string resource)
        {
            return new FileStream(resourceToFile(this.ConnectionParams.ConnectionString, resource), 
               FileMode.Open, 
               FileAccess.Read, 
               FileShare.Read);
        }

        /// <summary>
        /// The url and name attributes of the instance are read but dropped; only the properties
        /// object is returned, and it is default(T) when the file has no properties element.
        /// </summary>
        public override T GetInstance<T>(string resource)
        {        
            using (Stream dataFile = new FileStream(resourceToFile(this.ConnectionParams.ConnectionString, resource), 
                FileMode.Open, 
                FileAccess.Read,
                FileShare.Read))
            {
                // XmlSerializer needs T to be a public type with a parameterless constructor, or
                // building the serializer fails.
                XmlSerializer serializer = new XmlSerializer(typeof(Instance<T>));
                Instance<T> instance = (Instance<T>)serializer.Deserialize(dataFile);
                return instance.properties;
            }
        }

        /// <summary>
        /// Reads the whole set file in one pass and releases the file before returning.
        /// </summary>
        public override List<T> GetInstanceSet<T>(string resource)
        {
            using (Stream dataFile = new FileStream(resourceToFile(this.ConnectionParams.ConnectionString, resource),
               FileMode.Open,
               FileAccess.Read,
               FileShare.Read)) 
            {
                XmlSerializer serializer = new XmlSerializer(typeof(InstanceSet<T>));
                InstanceSet<T> instances = (InstanceSet<T>)serializer.Deserialize(dataFile);

                // With no instance elements the array stays null, so the empty case returns a new
                // empty list and never null. A set with two instance elements gives a two-item
                // list in file order.
                return instances.instances == null ? new List<T>() 
                    : instances.instances.Select(i => i.properties).ToList();
            }
        }
    }

    /// <summary>
    /// The name attribute is parsed, but GetInstanceSet does not use it.
    /// </summary>
    [XmlRoot("set")]
    public class InstanceSet<T>
    {
        [XmlAttribute]
        public string name { get; set; }
        
        /// <summary>
        /// Because XmlElement is used on an array, the instance elements sit directly under the set
        /// element, with no wrapping element.
        /// </summary>
        [XmlElement("instance")]
        public Instance<T>[] instances;
    }
   
    [XmlRoot("instance")]
    public class Instance<T>
    {
        [XmlAttribute]
        public string url { get; set; }
        [XmlAttribute]
        public string name { get; set; }

        /// <summary>
        /// The child elements of properties are matched to the fields of T by name.
        /// </summary>
        [XmlElement]
        public T properties;
    }

    public class SystemInfo
    {
        /// <summary>
        /// An XmlElement attribute without a name uses the field name, so in every class below the
        /// element names must match the field names exactly, including case.
        /// </summary>
        [XmlElement]
        public string description;

        [XmlElement]
        public string model;

        [XmlElement]
        public string id;
       
        [XmlElement]
        public string manufacturer;

        [XmlElement]
        public string name;

        [XmlElement]
        public string version;

        [XmlElement]
        public string vendorId;
    }

    public class SwitchExtensionInfo
    { 
        [XmlElement]
        public string id;
        [XmlElement]
        public string name;
        [XmlElement]
        public string minVersion;
        [XmlElement]
        public string maxVersion;
        [XmlElement]
        public string drivernetcfginstanceid;
        [XmlElement]
        public string opdata;
        [XmlElement]
        public string extensionType;
        /// <summary>
        /// Non-nullable bool fields read as false when their element is absent, while the int?
        /// fields stay null.
        /// </summary>
        [XmlElement]
        public bool isSwitchTeamSupported;
        [XmlElement]
        public string switchExtensionFeatureConfigId;
        [XmlElement]
        public int? maxNumberOfPorts;
        [XmlElement]
        public string mandatoryFeatureId;
        [XmlElement]
        public int? maxNumberOfPortsPerHost;
        [XmlElement]
        public bool isChildOfWFPSwitchExtension;
    }
    
    public class VmNetworkDefinition
    {
        [XmlElement]
        public string id;
        [XmlElement]
        public string name;
        [XmlElement]
        public string description;
        [XmlElement]
        public string networkSegmentPool;
        [XmlElement]
        public string ipPoolName;
        [XmlElement]
        public string ipPoolId;
        [XmlElement]
        public string vmNetwork;
        [XmlElement]
        public string vmNetworkId;
        [XmlElement] 
        public int? maxNumberOfPorts;
        [XmlElement] 
        public string segmentType;
    }
    public class IpAddressPool
    {
        [XmlElement]
        public string name;
        [XmlElement]
        public string description;
        [XmlElement]
        public bool dhcp;
        [XmlElement]
        public string dnsSuffixList;
        [XmlElement]
        public string netbiosServersList;
        [XmlElement]
        public string ipAddressSubnet;
        [XmlElement]
        public string addressRangeStart;
        [XmlElement]
        public string addressRangeEnd;
        [XmlElement]
        public string gateway;
        [XmlElement]
        public bool? netbt;
        [XmlElement]
        public string dnsServersList;
        [XmlElement]
        public string reservedIpList;
        [XmlElement]
        public string addressFamily;
    }
    public class UplinkPortProfile
    {
        [XmlElement]
        public string id;
        [XmlElement]
        public string name;
        [XmlElement]
        public string type;
        [XmlElement]
        public string switchId;
        [XmlElement]
        public string networkSegmentPool;
    }
    public class VirtualPortProfile
    {
        [XmlElement]
        public string id;
        [XmlElement]
        public string name;
        [XmlElement]
        public string type;
        [XmlElement]
        public string switchId;
        /// <summary>
        /// These two counts are long? here, while the matching counts in other classes are int?.
        /// </summary>
        [XmlElement]
        public long? maxPorts;
        [XmlElement]
        public long? maxNumberOfPortsPerHost;
    }
    public class FabricNetworkDefinition
    {
        [XmlElement]
        public string id;
        [XmlElement]
        public string name;
        [XmlElement]
        public string logicalNetwork;
        [XmlElement]
        public bool intraPortCommunication;
        [XmlElement]
        public bool supportsVMNetworkProvisioning;
        [XmlElement]
        public bool supportsIpPool;
        [XmlElement]
        public int? maximumNetworkSegmentsPerVMNetwork;
    }

    public class VMNetwork
    {
        /// <summary>
        /// The element text must parse as a Guid, or deserializing the whole file fails.
        /// </summary>
        [XmlElement]
        public Guid id;
        [XmlElement]
        public string name;
        [XmlElement]
        public string networkSegmentPool;
        [XmlElement]
        public string networkSegment;
    }
}
