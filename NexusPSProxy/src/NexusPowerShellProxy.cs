/*
 * Configures host network adapters and a Hyper-V virtual switch extension from a COM-visible class
 * by running PowerShell commands and scripts in-process. Public methods report through out
 * parameters, with 0/1 for checks and 0/-1 for setters, and log each step with Trace. Most setters
 * first find the one switch with the named extension enabled. They then resolve a physical adapter
 * by interface description or a virtual adapter by Id, and look for an existing feature setting.
 * If none exists they add one built from the system template; otherwise they update it in place.
 * Caller strings reach script text only through EscapeScriptString. Each method that runs
 * PowerShell creates its own instance, and the class has no fields, so calls share no state.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;

namespace NexusPSProxy
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach these methods only through
    /// INexusPowerShellProxy, and the fixed Guid keeps the class identifier the same across builds.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), ComVisible(true), Guid("47720078-0BE1-4E32-BC3E-420B4AF8C0B6")]
    public class NexusPowerShellProxy : INexusPowerShellProxy
    {
        /// <summary>
        /// Makes a value safe to place between double quotes in a PowerShell script by putting a
        /// backtick before each backtick, straight double quote, curly quote and dollar sign. Curly
        /// quotes are included because PowerShell accepts them as string delimiters too, and
        /// escaping dollar signs stops variable and subexpression expansion. For example, a"$b
        /// becomes a`"`$b. A null result concatenates as empty text.
        /// </summary>
        string EscapeScriptString(string value)
        {
            if (value == null) {
                return null;
            }
            // Backticks must be doubled first; if this ran last, the backticks added for quotes
            // and dollar signs would themselves be doubled and the escapes would cancel out.
            return value.Replace("`", "``")
                        .Replace("\"", "`\"")
                        .Replace("\u201C", "`\u201C")
                        .Replace("\u201D", "`\u201D")
                        .Replace("\u201E", "`\u201E")
                        .Replace("$", "`$");
        }

        /// <summary>
        /// Returns the lone element only when the collection is non-null, holds exactly one item
        /// and that item is non-null. Empty output and two or more results both give null. For
        /// example, two switches matching a lookup count as failure, not as "take the first".
        /// </summary>
        PSObject GetSingleObj(Collection<PSObject> psObjColl)
        {
            if (psObjColl == null || psObjColl.Count != 1 || psObjColl[0] == null) {
                Trace.WriteLine("N1K-PSProxy: GetSingleObj Failed!");
                return null;
            }
            return psObjColl[0];
        }

        /// <summary>
        /// Lists every host adapter with Get-NetAdapter and returns the first whose
        /// InterfaceDescription equals the argument exactly, using C# ordinal, case-sensitive
        /// comparison. Returns null when none matches. SetPnicPortPodConfig reads InterfaceGuid
        /// from the result.
        /// </summary>
        PSObject GetPNicObject(string pNicDescription)
        {
            using PowerShell ps = PowerShell.Create();
            ps.AddCommand("Get-NetAdapter");

            foreach (PSObject obj in ps.Invoke()) {
                if (obj.Members["InterfaceDescription"].Value.ToString() == pNicDescription) {
                    ps.Dispose();
                    return obj;
                }
            }

            ps.Dispose();
            Trace.WriteLine("N1K-PSProxy: GetPNicObject Failed for " + pNicDescription);
            return null;
        }

        /// <summary>
        /// Uses -All so the search covers every network adapter Get-VMNetworkAdapter can return,
        /// not just those of one VM. The match against Id is an exact, case-sensitive C#
        /// comparison, so callers must pass the Id in exactly the form the cmdlet reports. Callers
        /// build that form as "Microsoft:" plus the upper-cased input.
        /// </summary>
        PSObject GetVNicObject(string guid)
        {
            using PowerShell ps = PowerShell.Create();

            ps.AddCommand("Get-VMNetworkAdapter");
            ps.AddParameter("All");

            foreach (PSObject obj in ps.Invoke()) {
                if (obj.Members["Id"].Value.ToString() == guid) {
                    ps.Dispose();
                    return obj;
                }
            }

            ps.Dispose();
            Trace.WriteLine("N1K-PSProxy: GetVNicObject Failed for " + guid);
            return null;
        }

        /// <summary>
        /// Returns 1 when the named switch has an external-port feature with featureId whose WMI
        /// setting data carries the given NetCfgInstanceId, and 0 otherwise. The script loads each
        /// feature's SettingData path as a WMI object and emits 1 at the first match or 0 after the
        /// loop. That gives exactly one output object for GetSingleObj.
        /// </summary>
        int IsPnicPortFeatureObjectPresent(string featureId, string switchName, string netCfgInstanceId)
        {
            using PowerShell ps = PowerShell.Create();
            string script;
            int retVal = 0;
            PSObject obj;

            // featureId goes in unquoted and unescaped; every caller passes one of this class's
            // GUID constants. The switch name and instance id are escaped because they sit inside
            // double quotes. PowerShell's -eq on strings ignores case.
            script = "$feature = Get-VMSwitchExtensionPortFeature -FeatureId "
                     + featureId
                     + " -SwitchName \""
                     + EscapeScriptString(switchName)
                     + "\" -ExternalPort\r\n"
                     + "foreach ($f in $feature) {\r\n"
                     + "   $wmiObj = [wmi]$f.SettingData\r\n"
                     + "   if ($wmiObj.NetCfgInstanceId -eq \"" + EscapeScriptString(netCfgInstanceId) + "\") {\r\n"
                     + "       return 1\r\n"
                     + "   }\r\n"
                     + "}\r\n"
                     + "return 0";

            ps.AddScript(script);

            obj = GetSingleObj(ps.Invoke());
            // Only the exact text "1" counts as present; any other single output leaves retVal at
            // 0.
            if (obj.ToString() == "1") {
                retVal = 1;
            }

            ps.Dispose();
            return retVal;
        }

        /// <summary>
        /// Passes the adapter PSObject and feature id as parameter values rather than script text,
        /// so nothing needs escaping. Returns null when the adapter has no feature with this id or
        /// has more than one.
        /// </summary>
        PSObject GetVnicPortFeatureObject(string featureId,
                                          PSObject vNicObject)
        {
            Collection<PSObject> psObjColl;

            using PowerShell ps = PowerShell.Create();
            ps.AddCommand("Get-VMSwitchExtensionPortFeature");
            ps.AddParameter("FeatureId", featureId);
            ps.AddParameter("VMNetworkAdapter", vNicObject);

            psObjColl = ps.Invoke();
            // Invoke returns a fully built collection, so it can still be read after the instance
            // is disposed.
            ps.Dispose();

            return GetSingleObj(psObjColl);
        }

        /// <summary>
        /// Searches every switch (-VMSwitchName *) for the extension named below, keeps only
        /// enabled entries, and returns that entry's SwitchName. Returns "" when no switch or more
        /// than one switch matches. Every setter that calls this treats "" as failure and returns
        /// -1 before changing anything.
        /// </summary>
        string GetN1kSwitchName()
        {

            using PowerShell ps = PowerShell.Create();
            string requiredExtensionName = "Calranex Nexus 1000V Series Switch";
            string retVal = "";
            string script;
            PSObject obj = null;

            script = "Get-VMSwitchExtension -VMSwitchName * -Name \"" +
                        requiredExtensionName + "\" | Where-Object {$_.Enabled -eq 'True'} ";

            ps.AddScript(script);

            obj = GetSingleObj(ps.Invoke());
            if (obj != null) {
                retVal = obj.Members["SwitchName"].Value.ToString();
                Trace.WriteLine("N1K-PSProxy: Found the switch with N1k extension enabled: " + retVal);
            }
            else {
                Trace.WriteLine("N1K-PSProxy: Could not find a switch with N1k extension enabled ");
            }

            ps.Dispose();
            Trace.WriteLine("N1K-PSProxy: GetN1kSwitchName returns name: " + retVal);

            return retVal;
        }

        /// <summary>
        /// Gets the switch-level feature setting with featureId on the named switch, passing both
        /// as parameter values. Returns null when the setting is absent or ambiguous, which makes
        /// SetSwitchOpaqueData take its add branch.
        /// </summary>
        PSObject GetSwitchODFeatureObject(string featureId, string switchName)
        {
            Collection<PSObject> psObjColl;

            using PowerShell ps = PowerShell.Create();
            ps.AddCommand("Get-VMSwitchExtensionSwitchFeature");
            ps.AddParameter("FeatureId", featureId);
            ps.AddParameter("SwitchName", switchName);

            psObjColl = ps.Invoke();
            ps.Dispose();

            return GetSingleObj(psObjColl);
        }

        /// <summary>
        /// Sets IsValidOut to 1 only when the adapter's advanced property whose keyword ends in
        /// JumboPacket lists mtu among its ValidRegistryValues. For example, if mtu is 9014 and the
        /// list holds "1514" and "9014", -contains matches because PowerShell compares the number
        /// as text against string elements. Any other case, including an exception, leaves 0.
        /// </summary>
        public void IsPortMtuValid(string ifDescription, uint mtu, out uint IsValidOut)
        {

            Trace.WriteLine("N1K-PSProxy: IsPortMtuValid Begin : " + ifDescription +
                " MTU: " + mtu.ToString());

            // Set before the try so the out parameter holds 0 on the exception path and when the
            // script emits nothing.
            IsValidOut = 0;

            try {

                using PowerShell ps = PowerShell.Create();
                string script;

                // mtu is a uint, so its text is digits only and needs no escaping. Assignments and
                // the if statement emit nothing, so the script's only output is the final $valid
                // line.
                script = "$valid = 0 \r\n" +
                        "$mtu = " + mtu.ToString() + "\r\n" +
                        "$prop = Get-NetAdapterAdvancedProperty -InterfaceDescription \"" + EscapeScriptString(ifDescription) +
                        "\" -AllProperties | where { $_.RegistryKeyword -like \"*JumboPacket\" } \r\n" +
                        "if ($prop -ne $null) { " +
                        "  if ($prop.ValidRegistryValues -contains $mtu) { $valid = 1 } " +
                        "} \r\n" +
                        "$d = Get-Date; $log = $prop.name + \" MTU:$mtu valid:$valid \" + $d \r\n" +
                        "$valid \r\n";

                ps.AddScript(script);

                // Stops at the first output whose text is "1"; any other output leaves IsValidOut
                // at 0.
                foreach (PSObject obj in ps.Invoke()) {
                    Trace.WriteLine("N1K-PSProxy: IsPortMtuValid result = " + obj.ToString());
                    if (obj.ToString() == "1") {
                        IsValidOut = 1;
                        break;
                    }
                }
                Trace.WriteLine("N1K-PSProxy: IsPortMtuValid returns " + IsValidOut.ToString());
            }
            catch (Exception ex) {
                Trace.WriteLine("N1K-PSProxy: IsPortMtuValid exception: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Writes mtu to the adapter's JumboPacket property, then checks the switch team the
        /// adapter belongs to. retVal is 0 whenever Invoke returns and -1 only when it throws,
        /// because HadErrors is not read here.
        /// </summary>
        public void SetPortMtu(string ifDescription, uint mtu, out int retVal)
        {
            Trace.WriteLine("N1K-PSProxy: SetPortMtu Begin : " + ifDescription +
                " MTU: " + mtu.ToString());

            try {

                using PowerShell ps = PowerShell.Create();
                string script;

                // The team and its members are restarted only when every team member's MtuSize
                // equals this adapter's. For example, in a two-member team, updating the first
                // member gives 1 matching of 2 and no restart; updating the second gives 2 of 2
                // and one restart of all of them.
                script = "Set-NetAdapterAdvancedProperty -InterfaceDescription \"" + EscapeScriptString(ifDescription) +
                         "\" -RegistryKeyword *JumboPacket -RegistryValue \"" + mtu.ToString() +
                         "\" -AllProperties \r\n" +
                         "$Member = Get-NetSwitchTeamMember | Where-Object { $_.InterfaceDescription -eq \"" + EscapeScriptString(ifDescription) + "\" } \r\n" +
                         "$Pnic = Get-NetAdapter -Name $Member.Name \r\n" +
                         "$TeamMembers = Get-NetSwitchTeamMember -Team $Member.Team \r\n" +
                         "$Mbrs = $TeamMembers | foreach { Get-NetAdapter -Name $_.name | where { $_.Mtusize -eq $Pnic.Mtusize }} \r\n" +
                         "$d = Get-Date; $log = $Member.Name + \" MTU=" + mtu.ToString() + "\" + \" : \" + $d \r\n" +
                         "if ($TeamMembers.Count -eq $Mbrs.Count) {  " +
                        " $log += \" : restarting team\" ;  " +
                        " Restart-NetAdapter -Name $Member.Team ; " +
                        " $TeamMembers | ForEach-Object { Restart-NetAdapter -Name $_.Name }} \r\n";

                ps.AddScript(script);

                ps.Invoke();
                Trace.WriteLine("N1K-PSProxy: SetPortMtu return 0 ");
                retVal = 0;
            }
            catch (Exception ex) {
                Trace.WriteLine("N1K-PSProxy: SetPortMtu exception: " + ex.Message.ToString());
                retVal = -1;
            }
        }

        /// <summary>
        /// Passes every value as a cmdlet parameter, so ifDescription needs no escaping, and
        /// speedDuplex goes as its decimal text. retVal is -1 when the command recorded errors
        /// without throwing or when it threw, and 0 otherwise.
        /// </summary>
        public void SetPortSpeedDuplex(string ifDescription, uint speedDuplex, out int retVal)
        {
            Trace.WriteLine("N1K-PSProxy: SetPortSpeedDuplex Begin " + ifDescription +
                " SpeedDuplex: " + speedDuplex.ToString());

            try {

                using PowerShell ps = PowerShell.Create();
                ps.AddCommand("Set-NetAdapterAdvancedProperty");
                ps.AddParameter("RegistryValue", speedDuplex.ToString());
                ps.AddParameter("InterfaceDescription", ifDescription);
                ps.AddParameter("RegistryKeyword", "*SpeedDuplex");
                ps.AddParameter("AllProperties");

                ps.Invoke();
                retVal = ps.HadErrors ? -1 : 0;
                Trace.WriteLine("N1K-PSProxy: SetPortSpeedDuplex returns " + retVal);
            }
            catch (Exception ex) {
                Trace.WriteLine("N1K-PSProxy: SetPortSpeedDuplex exception: " + ex.Message.ToString());
                retVal = -1;
            }
        }

        /// <summary>
        /// Reports 1 when the adapter exposes an advanced property whose DisplayName is exactly
        /// "Speed &amp; Duplex". Any other display name, no properties, or an exception gives 0.
        /// </summary>
        public void GetPortSpeedDuplexValid(string ifDescription, out uint SpeedDuplexValidOut)
        {
            Trace.WriteLine("N1K-PSProxy: GetPortSpeedDuplexValid Begin  "+ ifDescription);
            try {
                // Assigned inside the try and again in the catch, so the out parameter is
                // definitely assigned on every path the compiler sees.
                SpeedDuplexValidOut = 0;

                using PowerShell ps = PowerShell.Create();
                ps.AddCommand("Get-NetAdapterAdvancedProperty");
                ps.AddParameter("InterfaceDescription", ifDescription);

                foreach (PSObject obj in ps.Invoke()) {
                    if (obj.Members["DisplayName"].Value.ToString() == "Speed & Duplex") {
                        SpeedDuplexValidOut = 1;
                        break;
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLine("N1K-PSProxy: GetPortSpeedDuplexValid exception: " + ex.Message.ToString());
                SpeedDuplexValidOut = 0;
            }
            Trace.WriteLine("N1K-PSProxy: GetPortSpeedDuplexValid return  "+ SpeedDuplexValidOut.ToString());
        }

        /// <summary>
        /// Runs Get-NetAdapterAdvancedProperty with no adapter filter. Reports 1 if any adapter on
        /// the host returns at least one advanced property, and 0 if none does or the call throws.
        /// </summary>
        public void GetPortAdvancedPropertyValid(out uint AdvancedPropertyValidOut)
        {
            Trace.WriteLine("N1K-PSProxy: GetPortAdvancedPropertyValid Begin  ");
            try {
                AdvancedPropertyValidOut = 0;

                using PowerShell ps = PowerShell.Create();
                ps.AddCommand("Get-NetAdapterAdvancedProperty");

                Collection<PSObject> coll = ps.Invoke();
                if (coll.Count() > 0) {
                    AdvancedPropertyValidOut = 1;
                }
            }
            catch (Exception ex) {
                Trace.WriteLine("N1K-PSProxy: GetPortAdvancedPropertyValid exception: " + ex.Message.ToString());
                AdvancedPropertyValidOut = 0;
            }
            Trace.WriteLine("N1K-PSProxy: GetPortAdvancedPropertyValid return  " + AdvancedPropertyValidOut.ToString());
        }

        /// <summary>
        /// Stores podData as PortOpaqueConfigData on the extension switch's external-port feature
        /// bound to the physical adapter matching ifDescription. It finds the switch, then the
        /// adapter, then uses the adapter's InterfaceGuid as the binding key. It checks for an
        /// existing setting and adds or updates accordingly. retVal is -1 on a failed lookup, on
        /// recorded script errors, or on an exception.
        /// </summary>
        public void SetPnicPortPodConfig(string ifDescription,
                                         string macAddress,
                                         string switchNameIn,
                                         string podData,
                                         out int retVal)
        {
            Trace.WriteLine("N1K-PSProxy: SetPnicPortPodConfig begin " + ifDescription);

            try {
                using PowerShell ps = PowerShell.Create();
                PSObject pNicObject;
                string netCfgInstanceId;
                int IsPnicPortFeaturePresent;
                string n1kSwitchName;
                string script;
                string featureId = "3B2ACE0B-5E21-4001-A78E-7DA44BB56D89";

                n1kSwitchName = this.GetN1kSwitchName();
                if (n1kSwitchName == "") {
                    retVal = -1;
                    return;
                }

                pNicObject = GetPNicObject(ifDescription);
                if (pNicObject == null) {
                    retVal = -1;
                    return;
                }
                // The adapter's InterfaceGuid is the value the feature settings carry as
                // NetCfgInstanceId; it ties a feature entry to this particular physical adapter.
                netCfgInstanceId = pNicObject.Members["InterfaceGuid"].Value.ToString();
                IsPnicPortFeaturePresent = IsPnicPortFeatureObjectPresent(featureId, n1kSwitchName, netCfgInstanceId);
                if (IsPnicPortFeaturePresent == 0) {
                    // vm switch extension port feature not available, so add it
                    script = "$feature = Get-VMSystemSwitchExtensionPortFeature -FeatureId "
                               + featureId
                               + "\r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.PortOpaqueConfigData = \""
                               + EscapeScriptString(podData)
                               + "\"\r\n$wmiObj.NetCfgInstanceId  = \""
                               + EscapeScriptString(netCfgInstanceId)
                               + "\"\r\nAdd-VMSwitchExtensionPortFeature -SwitchName \""
                               + EscapeScriptString(n1kSwitchName)
                               + "\" -ExternalPort -VMSwitchExtensionFeature $feature\r\n";
                    ps.AddScript(script);
                    ps.Invoke();
                    retVal = ps.HadErrors ? -1 : 0;
                }
                else {
                    // vm switch extension port feature available so update it
                    script = "$feature = Get-VMSwitchExtensionPortFeature -FeatureId "
                              + featureId
                              + " -SwitchName \""
                              + EscapeScriptString(n1kSwitchName)
                              + "\" -ExternalPort\r\n"
                              + "foreach ($f in $feature) {\r\n"
                              + "   $wmiObj = [wmi]$f.SettingData\r\n"
                              + "   if ($wmiObj.NetCfgInstanceId -eq \"" + EscapeScriptString(netCfgInstanceId) + "\") {\r\n"
                              + "       $wmiObj.PortOpaqueConfigData = \"" + EscapeScriptString(podData) + "\"\r\n"
                              + "       $wmiObj.NetCfgInstanceId  = \"" + EscapeScriptString(netCfgInstanceId) + "\"\r\n"
                              + "       Set-VMSwitchExtensionPortFeature -SwitchName \""
                              + EscapeScriptString(n1kSwitchName)
                              + "\" -ExternalPort -VMSwitchExtensionFeature $f\r\n"
                              + "   }\r\n"
                              + "}\r\n";

                    ps.AddScript(script);
                    ps.Invoke();
                    retVal = ps.HadErrors ? -1 : 0;

                }
                
                ps.Dispose();

            }
            catch (Exception ex) {
                Trace.WriteLine("N1K-PSProxy: SetPnicPortPodConfig exception: " + ex.Message.ToString());
                retVal = -1;
            }
            Trace.WriteLine("N1K-PSProxy: SetPnicPortPodConfig return ");
        }

        /// <summary>
        /// Stores podData as PortOpaqueRuntimeStateData in the feature with this id on the virtual
        /// adapter identified by guid_in. It adds the feature from the template when the adapter
        /// has none and updates it otherwise. The switch lookup runs before the try, so a missing
        /// switch returns -1 without creating a PowerShell instance.
        /// </summary>
        public void SetVnicPortPodState(string guid_in,
                                        string ifDescription,
                                        string macAddress,
                                        string switchNameIn,
                                        string podData,
                                        out int retVal)
        {
            string featureId = "CEB88633-7AA3-4B00-A951-9806F6A2E5E8";
            string vmNetworkAdapterGuid;
            string n1kSwitchName;
            Trace.WriteLine("N1K-PSProxy: SetVnicPortPodState begin: ");

            n1kSwitchName = this.GetN1kSwitchName();
            if (n1kSwitchName == "") {
                retVal = -1;
                return;
            }
            try {

                using PowerShell ps = PowerShell.Create();
                PSObject vNicObject;
                string script;
                PSObject portFeatureObject;

                // Converts guid_in into the adapter Id form GetVNicObject compares against. It
                // upper-cases the value, turns each "--" into a backslash and adds the
                // "Microsoft:" prefix. For example, "vm1--nic1" becomes "Microsoft:VM1\NIC1".
                vmNetworkAdapterGuid = guid_in;
                vmNetworkAdapterGuid = vmNetworkAdapterGuid.ToUpper();
                vmNetworkAdapterGuid = vmNetworkAdapterGuid.Replace("--", "\\");
                vmNetworkAdapterGuid = "Microsoft:" + vmNetworkAdapterGuid;

                vNicObject = GetVNicObject(vmNetworkAdapterGuid);
                if (vNicObject == null) {
                    retVal = -1;
                    return;
                }

                portFeatureObject = GetVnicPortFeatureObject(featureId, vNicObject);
                if (portFeatureObject == null) {
                    // vm switch extension port feature not available so add it
                    script = "$vNic = Get-VMNetworkAdapter -All | Where-Object {$_.Id -eq \""
                               + EscapeScriptString(vmNetworkAdapterGuid)
                               + "\"}\r\n$feature = Get-VMSystemSwitchExtensionPortFeature -FeatureId "
                               + featureId
                               + "\r\n$nullGuid = [guid]\"00000000-0000-0000-0000-000000000000\"\r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.PortOpaqueRuntimeStateData = \""
                               + EscapeScriptString(podData)
                               + "\"\r\n$wmiObj.NetCfgInstanceId  = \"$nullGuid\""
                               + "\r\nAdd-VMSwitchExtensionPortFeature -VMNetworkAdapter $vNic -VMSwitchExtensionFeature $feature\r\n";
                    ps.AddScript(script);
                    ps.Invoke();

                }
                else {
                    // vm switch extension port feature available so update it
                    script = "$vNic = Get-VMNetworkAdapter -All | Where-Object {$_.Id -eq \""
                               + EscapeScriptString(vmNetworkAdapterGuid)
                               + "\"}\r\n$feature = Get-VMSwitchExtensionPortFeature -FeatureId "
                               + featureId
                               + " -VMNetworkAdapter $vNic\r\n$nullGuid = [guid]\"00000000-0000-0000-0000-000000000000\"\r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.PortOpaqueRuntimeStateData = \""
                               + EscapeScriptString(podData)
                               + "\"\r\n$wmiObj.NetCfgInstanceId  = \"$nullGuid\""
                               + "\r\nSet-VMSwitchExtensionPortFeature -VMNetworkAdapter $vNic -VMSwitchExtensionFeature $feature\r\n";

                    ps.AddScript(script);
                    ps.Invoke();
                }

                ps.Dispose();
                retVal = ps.HadErrors ? -1 : 0;
            }
            catch (Exception ex) {
                retVal = -1;
                Trace.WriteLine("N1K-PSProxy: SetVnicPortPodState exception: " + ex.Message.ToString());
            }
            Trace.WriteLine("N1K-PSProxy: SetVnicPortPodState return ");
        }

        /// <summary>
        /// Same flow as SetVnicPortPodState, but writes podData to PortOpaqueConfigData. It uses
        /// the same feature id as SetPnicPortPodConfig, which sets that feature on the external
        /// port instead of on a virtual adapter.
        /// </summary>
        public void SetVnicPortPodConfig(string guid_in,
                                         string ifDescription,
                                         string macAddress,
                                         string switchNameIn,
                                         string podData,
                                         out int retVal)
        {
            string featureId = "3B2ACE0B-5E21-4001-A78E-7DA44BB56D89";
            string vmNetworkAdapterGuid;
            string n1kSwitchName;
            Trace.WriteLine("N1K-PSProxy: SetVnicPortPodConfig begin: ");

            n1kSwitchName = this.GetN1kSwitchName();
            if (n1kSwitchName == "") {
                retVal = -1;
                return;
            }
            try {

                using PowerShell ps = PowerShell.Create();
                PSObject vNicObject;
                string script;
                PSObject portFeatureObject;

                vmNetworkAdapterGuid = guid_in;
                vmNetworkAdapterGuid = vmNetworkAdapterGuid.ToUpper();
                vmNetworkAdapterGuid = vmNetworkAdapterGuid.Replace("--", "\\");
                vmNetworkAdapterGuid = "Microsoft:" + vmNetworkAdapterGuid;

                vNicObject = GetVNicObject(vmNetworkAdapterGuid);
                if (vNicObject == null) {
                    retVal = -1;
                    return;
                }

                portFeatureObject = GetVnicPortFeatureObject(featureId, vNicObject);
                if (portFeatureObject == null) {
                    // vm switch extension port feature not available so add it
                    script = "$vNic = Get-VMNetworkAdapter -All | Where-Object {$_.Id -eq \""
                               + EscapeScriptString(vmNetworkAdapterGuid)
                               + "\"}\r\n$feature = Get-VMSystemSwitchExtensionPortFeature -FeatureId "
                               + featureId
                               + "\r\n$nullGuid = [guid]\"00000000-0000-0000-0000-000000000000\"\r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.PortOpaqueConfigData = \""
                               + EscapeScriptString(podData)
                               + "\"\r\n$wmiObj.NetCfgInstanceId  = \"$nullGuid\""
                               + "\r\nAdd-VMSwitchExtensionPortFeature -VMNetworkAdapter $vNic -VMSwitchExtensionFeature $feature\r\n";
                    ps.AddScript(script);
                    ps.Invoke();

                }
                else {
                    // vm switch extension port feature available so update it
                    script = "$vNic = Get-VMNetworkAdapter -All | Where-Object {$_.Id -eq \""
                               + EscapeScriptString(vmNetworkAdapterGuid)
                               + "\"}\r\n$feature = Get-VMSwitchExtensionPortFeature -FeatureId "
                               + featureId
                               + " -VMNetworkAdapter $vNic\r\n$nullGuid = [guid]\"00000000-0000-0000-0000-000000000000\"\r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.PortOpaqueConfigData = \""
                               + EscapeScriptString(podData)
                               + "\"\r\n$wmiObj.NetCfgInstanceId  = \"$nullGuid\""
                               + "\r\nSet-VMSwitchExtensionPortFeature -VMNetworkAdapter $vNic -VMSwitchExtensionFeature $feature\r\n";

                    ps.AddScript(script);
                    ps.Invoke();
                }

                ps.Dispose();
                retVal = ps.HadErrors ? -1 : 0;
            }
            catch (Exception ex) {
                Trace.WriteLine("N1K-PSProxy: SetVnicPortPodConfig exception: " + ex.Message.ToString());
                retVal = -1;
            }
            Trace.WriteLine("N1K-PSProxy: SetVnicPortPodConfig return ");
        }

        /// <summary>
        /// Writes opaqueData to the OpaqueData property of the switch-level feature on the
        /// extension switch. It adds the feature from the system template when
        /// GetSwitchODFeatureObject finds none, and updates it otherwise. retVal is -1 when the
        /// switch is not found, the script records errors, or an exception occurs.
        /// </summary>
        public void SetSwitchOpaqueData(string opaqueData,
                                        out int retVal)
        {
            string featureId = "2ABD62F9-0E77-4E4C-B7B0-B2DBAF9B7CBB";
            string n1kSwitchName;
            Trace.WriteLine("N1K-PSProxy: SetSwitchOpaqueData begin: ");

            n1kSwitchName = this.GetN1kSwitchName();
            if (n1kSwitchName == "") {
                retVal = -1;
                return;
            }
            try {

                PSObject switchODObject;
                using PowerShell ps = PowerShell.Create();
                string script;


                switchODObject = GetSwitchODFeatureObject(featureId, n1kSwitchName);
                if (switchODObject == null) {
                    // vm switch extension switch feature not available so add it
                    script = "$feature = Get-VMSystemSwitchExtensionSwitchFeature -FeatureId "
                               + featureId
                               + "\r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.OpaqueData = \""
                               + EscapeScriptString(opaqueData)
                               + "\"\r\nAdd-VMSwitchExtensionSwitchFeature -SwitchName \""
                               + EscapeScriptString(n1kSwitchName)
                               + "\" -VMSwitchExtensionFeature $feature\r\n";
                    ps.AddScript(script);
                    ps.Invoke();

                }
                else {
                    // vm switch extension switch feature available so update it
                    script = "$feature = Get-VMSwitchExtensionSwitchFeature -FeatureId "
                               + featureId
                               + " -SwitchName \""
                               + EscapeScriptString(n1kSwitchName)
                               + "\"\r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.OpaqueData = \""
                               + EscapeScriptString(opaqueData)
                               + "\"\r\nSet-VMSwitchExtensionSwitchFeature -SwitchName \""
                               + EscapeScriptString(n1kSwitchName)
                               + "\" -VMSwitchExtensionFeature $feature\r\n";

                    ps.AddScript(script);
                    ps.Invoke();
                }

                ps.Dispose();
                retVal = ps.HadErrors ? -1 : 0;
            }
            catch (Exception ex) {
                retVal = -1;
                Trace.WriteLine("N1K-PSProxy: SetSwitchOpaqueData exception: " + ex.Message.ToString());
            }
            Trace.WriteLine("N1K-PSProxy: SetSwitchOpaqueData return: ");

        }

        /// <summary>
        /// Writes the operation mode (taken from VlanMode), access, native, PVLAN mode, primary and
        /// secondary VLAN ids into the VLAN feature on the virtual adapter from guid_in. It adds
        /// the feature or updates it using the same Id conversion as the other vNic setters. The
        /// int values are placed in the script as decimal text, so they need no escaping.
        /// </summary>
        public void SetVnicVlanPortProperty(string guid_in,
                                         int ConfigMode,
                                         int VlanMode,
                                         int AccessVlanId,
                                         int NativeVlanId,
                                         int PVlanMode,
                                         int PrimaryVlanId,
                                         int SecondaryVlanId,
                                         out int retVal)
        {
            string featureId = "952c5004-4465-451c-8cb8-fa9ab382b773";
            Trace.WriteLine("N1K-PSProxy: SetVnicVlanPortProperty begin ");
            // Starts at 0 so the later return paths only need to override it on failure.
            retVal = 0;
            string n1kSwitchName;

            Trace.WriteLine("SetVnicVlanPortProperty: GUID: " + guid_in);
            Trace.WriteLine("SetVnicVlanPortProperty: OperMode: " + VlanMode + " AccessVLAN: " + AccessVlanId
                +" NativeVLAN: " + NativeVlanId 
                +" PVLAN Mode: "+ PVlanMode
                +" Primary: " + PrimaryVlanId
                +" Secondary: " + SecondaryVlanId);

            n1kSwitchName = this.GetN1kSwitchName();
            if (n1kSwitchName == "") {
                retVal = -1;
                return;
            }
            try {

                using PowerShell ps = PowerShell.Create();
                PSObject vNicObject;
                string script, vmNetworkAdapterGuid;
                PSObject portFeatureObject;

                vmNetworkAdapterGuid = guid_in;
                vmNetworkAdapterGuid = vmNetworkAdapterGuid.ToUpper();
                vmNetworkAdapterGuid = vmNetworkAdapterGuid.Replace("--", "\\");
                vmNetworkAdapterGuid = "Microsoft:" + vmNetworkAdapterGuid;

                vNicObject = GetVNicObject(vmNetworkAdapterGuid);
                if (vNicObject == null) {
                    retVal = -1;
                    return;
                }

                portFeatureObject = GetVnicPortFeatureObject(featureId, vNicObject);
                if (portFeatureObject == null) {
                    // vm switch extension port feature not available so add it
                    script = "$vNic = Get-VMNetworkAdapter -All | Where-Object {$_.Id -eq \""
                               + EscapeScriptString(vmNetworkAdapterGuid)
                               + "\"}\r\n$feature = Get-VMSystemSwitchExtensionPortFeature -FeatureId "
                               + featureId
                               + "\r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.OperationMode = \""
                               + VlanMode
                               + "\"\r\n$wmiObj.AccessVlanId = \""
                               + AccessVlanId
                               + "\"\r\n$wmiObj.NativeVlanId = \""
                               + NativeVlanId
                               + "\"\r\n$wmiObj.PvlanMode = \""
                               + PVlanMode
                               + "\"\r\n$wmiObj.PrimaryVlanId = \""
                               + PrimaryVlanId
                               + "\"\r\n$wmiObj.SecondaryVlanId = \""
                               + SecondaryVlanId
                               + "\"\r\nAdd-VMSwitchExtensionPortFeature -VMNetworkAdapter $vNic -VMSwitchExtensionFeature $feature\r\n";
                    ps.AddScript(script);
                    // The returned object is discarded, so this call only adds a trace line when
                    // the add script does not produce exactly one output object.
                    GetSingleObj(ps.Invoke());

                }
                else {
                    // vm switch extension port feature available so update it
                    script = "$vNic = Get-VMNetworkAdapter -All | Where-Object {$_.Id -eq \""
                               + EscapeScriptString(vmNetworkAdapterGuid)
                               + "\"}\r\n$feature = Get-VMSwitchExtensionPortFeature -FeatureId "
                               + featureId
                               + " -VMNetworkAdapter $vNic\r\n$vNic \r\n$feature.SettingData \r\n$wmiObj = [wmi]$feature.SettingData\r\n$wmiObj.OperationMode = \""
                               + VlanMode
                               + "\"\r\n$wmiObj.AccessVlanId = \""
                               + AccessVlanId
                               + "\"\r\n$wmiObj.NativeVlanId = \""
                               + NativeVlanId
                               + "\"\r\n$wmiObj.PvlanMode = \""
                               + PVlanMode
                               + "\"\r\n$wmiObj.PrimaryVlanId = \""
                               + PrimaryVlanId
                               + "\"\r\n$wmiObj.SecondaryVlanId = \""
                               + SecondaryVlanId
                               + "\"\r\nSet-VMSwitchExtensionPortFeature -VMNetworkAdapter $vNic -VMSwitchExtensionFeature $feature\r\n";
                    
                    ps.AddScript(script);
                    ps.Invoke();
                }
                // Read after both branches, so errors recorded by either the add or the update
                // script turn into -1.
                retVal = ps.HadErrors ? -1 : 0;
            }

            catch (Exception ex) {
                retVal = -1;
                Trace.WriteLine("N1K-PSProxy: SetVnicVlanPortProperty begin " + ex.Message.ToString());
            }
            Trace.WriteLine("N1K-PSProxy: SetVnicVlanPortProperty return ");

        }
    }
}
