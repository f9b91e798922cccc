# Does the management server's part with the provider module: imports it, opens a connection to
# the switch (the stand-in from stubs/SwitchRestApi), runs each cmdlet and prints what it returns,
# then reads through XMLDummyCiscoConnection from the stand-in's data folder.
param(
    [int]$Port = $env:SWITCH_API_PORT,
    [string]$User = $env:SWITCH_API_USER,
    [string]$Password = $env:SWITCH_API_PASSWORD,
    [string]$Module = "$PSScriptRoot/../Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex/bin/Debug/net10.0/VSEMProvider.dll",
    [string]$DataFolder = "$PSScriptRoot/../stubs/SwitchRestApi/data/"
)
$ErrorActionPreference = 'Stop'

function Show([string]$Title, $Value) {
    "== $Title"
    $Value | Format-List | Out-String -Width 120
}

Import-Module $Module -DisableNameChecking
$credential = New-Object System.Management.Automation.PSCredential($User, (ConvertTo-SecureString $Password -AsPlainText -Force))
$params = New-Object Microsoft.SystemCenter.DataCenterManager.ConnectionParams -Property @{
    ConnectionString = "http://127.0.0.1:$Port"; Credential = $credential
}

$connection = Open-Cisco.VSEMConnection -ConnectionParams $params
Show "Open-Cisco.VSEMConnection" $connection
Show "Retrieve-Cisco.VSEMSystemInfo" (Retrieve-Cisco.VSEMSystemInfo -Connection $connection)
foreach ($noun in "SwitchExtensionInfo", "FabricNetworkDefinition", "VmNetworkDefinition", "IPAddressPool",
                  "UplinkPortProfile", "VirtualPortProfile", "VmNetwork") {
    $all = & "Retrieve-Cisco.VSEM$noun" -Connection $connection
    Show "Retrieve-Cisco.VSEM$noun" $all
    $first = @($all)[0]
    Show "Retrieve-Cisco.VSEM$noun -ID $($first.Id)" (& "Retrieve-Cisco.VSEM$noun" -Connection $connection -ID $first.Id)
}

$staticPool = @(Retrieve-Cisco.VSEMIPAddressPool -Connection $connection | Where-Object { -not $_.SupportsDHCP })[0]
$fabric = @(Retrieve-Cisco.VSEMFabricNetworkDefinition -Connection $connection)[0]
$network = New-Cisco.VSEMVmNetwork -Connection $connection -VMNetworkName "VMNet-App" -VMNetworkDefinitionName "Segment-App" `
    -FabricNetworkDefinitionId $fabric.Id -IPPool @($staticPool)
Show "New-Cisco.VSEMVmNetwork VMNet-App" $network
Show "  its definition" $network.VMNetworkDefinition

$existing = @(Retrieve-Cisco.VSEMVmNetwork -Connection $connection)[0]
$added = Add-Cisco.VSEMVmNetworkDefinition -Connection $connection -Name "$($existing.Name)-Segment-2" -VMNetworkId $existing.Id `
    -FabricNetworkDefinitionId $fabric.Id -MaxNumberOfPorts 1000 -IPPool @($staticPool)
Show "Add-Cisco.VSEMVmNetworkDefinition to $($existing.Name)" $added
Show "Retrieve-Cisco.VSEMVmNetwork -ID $($existing.Id), its definitions" `
    (Retrieve-Cisco.VSEMVmNetwork -Connection $connection -ID $existing.Id).VMNetworkDefinition

Remove-Cisco.VSEMVmNetworkDefinition -Connection $connection -VMNetworkDefinitionId $network.VMNetworkDefinition[0].Id
Show "Remove-Cisco.VSEMVmNetworkDefinition Segment-App, then Retrieve-Cisco.VSEMVmNetworkDefinition" `
    (Retrieve-Cisco.VSEMVmNetworkDefinition -Connection $connection | Select-Object Name, Id, VMNetworkId)

Show "Close-Cisco.VSEMConnection" (Close-Cisco.VSEMConnection -Connection $connection | Select-Object ConnectionState)

$files = New-Object Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex.XMLDummyCiscoConnection -Property @{
    ConnectionParams = New-Object Microsoft.SystemCenter.DataCenterManager.ConnectionParams -Property @{ ConnectionString = $DataFolder }
}
Show "Retrieve-Cisco.VSEMVmNetwork through XMLDummyCiscoConnection on $DataFolder" (Retrieve-Cisco.VSEMVmNetwork -Connection $files)
