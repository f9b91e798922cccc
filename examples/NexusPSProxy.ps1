# Does the COM client's part with NexusPSProxy: creates NexusPowerShellProxy, calls each of its
# methods and prints each out value, then the virtualisation host's state file.
param(
    [string]$Adapter = "Stand-in Ethernet Adapter #1",
    [string]$TeamPartner = "Stand-in Ethernet Adapter #2",
    [string]$VmAdapter = "6f1c2f3a-0b8e-4c57-9d2b-3a1e5f7c9d10--8e2d4b6a-1c3f-4a5b-9e7d-0f2a4c6e8b13",
    [uint32]$Mtu = 9014,
    [uint32]$SpeedDuplex = 6,
    [string]$PodData = "pod-config-1",
    [string]$Dll = "$PSScriptRoot/../NexusPSProxy/bin/Debug/net10.0/NexusPSProxy.dll"
)

Add-Type -Path $Dll
$proxy = New-Object NexusPSProxy.NexusPowerShellProxy
[uint32]$valid = 0
[int]$ret = 0

$proxy.IsPortMtuValid($Adapter, $Mtu, [ref]$valid); "IsPortMtuValid($Adapter, $Mtu): $valid"
$proxy.SetPortMtu($Adapter, $Mtu, [ref]$ret); "SetPortMtu($Adapter, $Mtu): $ret"
$proxy.SetPortMtu($TeamPartner, $Mtu, [ref]$ret); "SetPortMtu($TeamPartner, $Mtu): $ret"
$proxy.SetPortSpeedDuplex($Adapter, $SpeedDuplex, [ref]$ret); "SetPortSpeedDuplex($Adapter, $SpeedDuplex): $ret"
$proxy.GetPortSpeedDuplexValid($Adapter, [ref]$valid); "GetPortSpeedDuplexValid($Adapter): $valid"
$proxy.GetPortAdvancedPropertyValid([ref]$valid); "GetPortAdvancedPropertyValid: $valid"
$proxy.SetPnicPortPodConfig($Adapter, "", "", $PodData, [ref]$ret); "SetPnicPortPodConfig($Adapter): $ret"
$proxy.SetVnicPortPodState($VmAdapter, "", "", "", "$PodData-state", [ref]$ret); "SetVnicPortPodState($VmAdapter): $ret"
$proxy.SetVnicPortPodConfig($VmAdapter, "", "", "", $PodData, [ref]$ret); "SetVnicPortPodConfig($VmAdapter): $ret"
$proxy.SetSwitchOpaqueData("$PodData-switch", [ref]$ret); "SetSwitchOpaqueData: $ret"
$proxy.SetVnicVlanPortProperty($VmAdapter, 0, 1, 100, 0, 0, 0, 0, [ref]$ret); "SetVnicVlanPortProperty($VmAdapter, access VLAN 100): $ret"

"State of the host ($env:VIRTUALISATION_HOST_STATE):"
Get-Content $env:VIRTUALISATION_HOST_STATE
