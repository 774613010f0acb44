# Installs OBBEMEX Support from the payloads beside this script. Installer (Click) checks this
# file's SHA-256 and runs it with exactly one of -Gui, -Silent or -ValidatePayloads.
param([switch]$Gui, [switch]$Silent, [switch]$ValidatePayloads)

$ErrorActionPreference = 'Stop'
$payloads = 'OBBEMEX Support.exe', 'obbemex-eagle.ico', 'Remote Support (Code).exe'
try {
    foreach ($payload in $payloads) {
        if (-not (Test-Path -LiteralPath (Join-Path $PSScriptRoot $payload))) { throw "A setup file is missing: $payload" }
    }
    if ($ValidatePayloads) { exit 0 }

    $target = "$env:ProgramFiles\OBBEMEX Support"
    # Starts the tray program at every login; its health check reads this value.
    Set-ItemProperty -Path 'HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Run' -Name 'OBBEMEX Support' -Value "`"$target\OBBEMEX Support.exe`""
    New-Item -ItemType Directory -Force -Path $target | Out-Null
    foreach ($payload in $payloads) { Copy-Item -LiteralPath (Join-Path $PSScriptRoot $payload) -Destination $target -Force }
    Set-Content -LiteralPath "$env:PUBLIC\Desktop\OBBEMEX Access.url" -Value "[InternetShortcut]`r`nURL=https://access.helpdesk.example"

    if ($Gui) {
        Add-Type -AssemblyName System.Windows.Forms
        [System.Windows.Forms.MessageBox]::Show('OBBEMEX Support is installed.', 'OBBEMEX Support Setup') | Out-Null
    }
} catch {
    [Console]::Error.WriteLine($_.Exception.Message)
    exit 1
}
