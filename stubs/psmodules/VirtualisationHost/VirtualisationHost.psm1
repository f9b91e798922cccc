# Stand-in for the virtualisation host's network-adapter, team and virtual-switch cmdlets, which
# exist only on the real host. It holds just the commands and parameters NexusPowerShellProxy uses,
# and keeps the host in one JSON file named by VIRTUALISATION_HOST_STATE, made from
# seed-state.json beside this file when missing, so that what one call sets the next one sees.

# The proxy casts setting data with [wmi], which PowerShell 7 lacks. Under this accelerator the
# cast returns the very settings object, which Add and Set then store.
$accelerators = [psobject].Assembly.GetType('System.Management.Automation.TypeAccelerators')
if (-not $accelerators::Get.ContainsKey('wmi')) {
    $accelerators::Add('wmi', [psobject])
}

function Read-HostState {
    $path = $env:VIRTUALISATION_HOST_STATE
    if (-not (Test-Path $path)) {
        Copy-Item (Join-Path $PSScriptRoot 'seed-state.json') $path
    }
    Get-Content -Raw $path | ConvertFrom-Json -AsHashtable
}

function Save-HostState($State) {
    $State | ConvertTo-Json -Depth 10 | Set-Content $env:VIRTUALISATION_HOST_STATE
}

function Find-Adapter($State, [string]$Name, [string]$InterfaceDescription) {
    $State.Adapters | Where-Object {
        (-not $Name -or $_.Name -like $Name) -and
        (-not $InterfaceDescription -or $_.InterfaceDescription -like $InterfaceDescription)
    }
}

function Get-NetAdapter {
    [CmdletBinding()]
    param([string]$Name)
    $adapters = @(Find-Adapter (Read-HostState) -Name $Name)
    if ($Name -and $adapters.Count -eq 0) {
        Write-Error "No network adapter found with Name '$Name'."
    }
    $adapters | ForEach-Object {
        [pscustomobject]@{
            Name = $_.Name; InterfaceDescription = $_.InterfaceDescription
            InterfaceGuid = $_.InterfaceGuid; MtuSize = $_.MtuSize
        }
    }
}

function Get-NetAdapterAdvancedProperty {
    [CmdletBinding()]
    param([string]$InterfaceDescription, [switch]$AllProperties)
    $adapters = @(Find-Adapter (Read-HostState) -InterfaceDescription $InterfaceDescription)
    if ($InterfaceDescription -and $adapters.Count -eq 0) {
        Write-Error "No network adapter found with InterfaceDescription '$InterfaceDescription'."
    }
    foreach ($adapter in $adapters) {
        foreach ($property in $adapter.AdvancedProperties) {
            [pscustomobject]@{
                Name = $adapter.Name; InterfaceDescription = $adapter.InterfaceDescription
                DisplayName = $property.DisplayName; RegistryKeyword = $property.RegistryKeyword
                RegistryValue = $property.RegistryValue; ValidRegistryValues = $property.ValidRegistryValues
            }
        }
    }
}

function Set-NetAdapterAdvancedProperty {
    [CmdletBinding()]
    param([string]$InterfaceDescription, [string]$RegistryKeyword, [string[]]$RegistryValue, [switch]$AllProperties)
    $state = Read-HostState
    $adapters = @(Find-Adapter $state -InterfaceDescription $InterfaceDescription)
    if ($adapters.Count -eq 0) {
        Write-Error "No network adapter found with InterfaceDescription '$InterfaceDescription'."
        return
    }
    foreach ($adapter in $adapters) {
        $property = $adapter.AdvancedProperties | Where-Object { $_.RegistryKeyword -eq $RegistryKeyword }
        if (-not $property) {
            Write-Error "Adapter '$($adapter.Name)' has no property '$RegistryKeyword'."
            continue
        }
        $property.RegistryValue = $RegistryValue
        if ($RegistryKeyword -eq '*JumboPacket') {
            # The jumbo packet size counts the 14-byte Ethernet header; the MTU does not.
            $adapter.MtuSize = [int]$RegistryValue[0] - 14
        }
    }
    Save-HostState $state
}

function Get-NetSwitchTeamMember {
    [CmdletBinding()]
    param([string]$Team)
    $anyTeam = -not $PSBoundParameters.ContainsKey('Team')
    (Read-HostState).Adapters | Where-Object { $_.Team -and ($anyTeam -or $_.Team -eq $Team) } |
        ForEach-Object { [pscustomobject]@{ Name = $_.Name; InterfaceDescription = $_.InterfaceDescription; Team = $_.Team } }
}

function Restart-NetAdapter {
    [CmdletBinding()]
    param([string]$Name)
    $state = Read-HostState
    $adapters = @(Find-Adapter $state -Name $Name)
    if (-not $Name -or $adapters.Count -eq 0) {
        Write-Error "No network adapter found with Name '$Name'."
        return
    }
    foreach ($adapter in $adapters) {
        $adapter.RestartCount++
    }
    Save-HostState $state
}

function Get-VMNetworkAdapter {
    [CmdletBinding()]
    param([switch]$All)
    (Read-HostState).VMNetworkAdapters | ForEach-Object {
        [pscustomobject]@{ Id = $_.Id; Name = $_.Name; VMName = $_.VMName; SwitchName = $_.SwitchName }
    }
}

function Get-VMSwitchExtension {
    [CmdletBinding()]
    param([string]$VMSwitchName, [string]$Name)
    foreach ($switch in (Read-HostState).Switches | Where-Object { $_.Name -like $VMSwitchName }) {
        $switch.Extensions | Where-Object { $_.Name -like $Name } | ForEach-Object {
            [pscustomobject]@{ Name = $_.Name; Enabled = $_.Enabled; SwitchName = $switch.Name }
        }
    }
}

function New-Feature([string]$FeatureId, [string]$InstanceId, [hashtable]$SettingData) {
    [pscustomobject]@{ Id = $FeatureId; InstanceId = $InstanceId; SettingData = $SettingData }
}

function Get-VMSystemSwitchExtensionPortFeature {
    [CmdletBinding()]
    param([string]$FeatureId)
    New-Feature $FeatureId $null @{}
}

function Get-VMSystemSwitchExtensionSwitchFeature {
    [CmdletBinding()]
    param([string]$FeatureId)
    New-Feature $FeatureId $null @{}
}

# Returns the stored object whose feature list a port or switch feature command works on, and
# the key of that list: a VM adapter's port, the switch's external port, or the switch itself.
function Find-FeatureOwner($State, [string]$SwitchName, [switch]$ExternalPort, $VMNetworkAdapter) {
    if ($VMNetworkAdapter) {
        $owner = $State.VMNetworkAdapters | Where-Object { $_.Id -eq $VMNetworkAdapter.Id }
        $key = 'PortFeatures'
    }
    else {
        $owner = $State.Switches | Where-Object { $_.Name -eq $SwitchName }
        $key = if ($ExternalPort) { 'ExternalPortFeatures' } else { 'SwitchFeatures' }
    }
    if (-not $owner) {
        Write-Error "No switch or VM network adapter found for '$SwitchName$($VMNetworkAdapter.Id)'."
    }
    $owner, $key
}

function Get-FeatureOf($State, [string]$FeatureId, $Where) {
    $owner, $key = Find-FeatureOwner $State @Where
    if ($owner) {
        $owner[$key] | Where-Object { -not $FeatureId -or $_.Id -eq $FeatureId } |
            ForEach-Object { New-Feature $_.Id $_.InstanceId $_.SettingData }
    }
}

# As on the real host, the port features of a saved VM's adapters can't change until it runs.
function Test-Changeable($Owner) {
    if ($Owner.VMState -eq 'Saved') {
        Write-Error "The virtual machine '$($Owner.VMName)' is saved; its adapters can't change."
        return $false
    }
    [bool]$Owner
}

function Add-FeatureTo($State, $Feature, $Where) {
    $owner, $key = Find-FeatureOwner $State @Where
    if (Test-Changeable $owner) {
        $owner[$key] = @($owner[$key]) + @{
            Id = $Feature.Id; InstanceId = [guid]::NewGuid().ToString(); SettingData = $Feature.SettingData
        }
        Save-HostState $State
    }
}

function Set-FeatureOf($State, $Feature, $Where) {
    $owner, $key = Find-FeatureOwner $State @Where
    if (-not (Test-Changeable $owner)) {
        return
    }
    $stored = $owner[$key] | Where-Object { $_.InstanceId -eq $Feature.InstanceId }
    if (-not $stored) {
        Write-Error "Feature instance '$($Feature.InstanceId)' is not applied there."
        return
    }
    $stored.SettingData = $Feature.SettingData
    Save-HostState $State
}

function Get-VMSwitchExtensionPortFeature {
    [CmdletBinding()]
    param([string]$FeatureId, [string]$SwitchName, [switch]$ExternalPort, $VMNetworkAdapter)
    $where = @{ SwitchName = $SwitchName; ExternalPort = $ExternalPort; VMNetworkAdapter = $VMNetworkAdapter }
    Get-FeatureOf (Read-HostState) $FeatureId $where
}

function Add-VMSwitchExtensionPortFeature {
    [CmdletBinding()]
    param([string]$SwitchName, [switch]$ExternalPort, $VMNetworkAdapter, $VMSwitchExtensionFeature)
    $where = @{ SwitchName = $SwitchName; ExternalPort = $ExternalPort; VMNetworkAdapter = $VMNetworkAdapter }
    Add-FeatureTo (Read-HostState) $VMSwitchExtensionFeature $where
}

function Set-VMSwitchExtensionPortFeature {
    [CmdletBinding()]
    param([string]$SwitchName, [switch]$ExternalPort, $VMNetworkAdapter, $VMSwitchExtensionFeature)
    $where = @{ SwitchName = $SwitchName; ExternalPort = $ExternalPort; VMNetworkAdapter = $VMNetworkAdapter }
    Set-FeatureOf (Read-HostState) $VMSwitchExtensionFeature $where
}

function Get-VMSwitchExtensionSwitchFeature {
    [CmdletBinding()]
    param([string]$FeatureId, [string]$SwitchName)
    Get-FeatureOf (Read-HostState) $FeatureId @{ SwitchName = $SwitchName }
}

function Add-VMSwitchExtensionSwitchFeature {
    [CmdletBinding()]
    param([string]$SwitchName, $VMSwitchExtensionFeature)
    Add-FeatureTo (Read-HostState) $VMSwitchExtensionFeature @{ SwitchName = $SwitchName }
}

function Set-VMSwitchExtensionSwitchFeature {
    [CmdletBinding()]
    param([string]$SwitchName, $VMSwitchExtensionFeature)
    Set-FeatureOf (Read-HostState) $VMSwitchExtensionFeature @{ SwitchName = $SwitchName }
}

Export-ModuleMember -Function Get-NetAdapter, Get-NetAdapterAdvancedProperty, Set-NetAdapterAdvancedProperty,
    Get-NetSwitchTeamMember, Restart-NetAdapter, Get-VMNetworkAdapter, Get-VMSwitchExtension,
    Get-VMSystemSwitchExtensionPortFeature, Get-VMSystemSwitchExtensionSwitchFeature,
    Get-VMSwitchExtensionPortFeature, Add-VMSwitchExtensionPortFeature, Set-VMSwitchExtensionPortFeature,
    Get-VMSwitchExtensionSwitchFeature, Add-VMSwitchExtensionSwitchFeature, Set-VMSwitchExtensionSwitchFeature
