<#
.SYNOPSIS
    Pipe host of the DaldaTra agent: connects to the agent's named pipe, runs the scripts the agent
    sends and streams each output object back as CLIXML. Started by PowerShellExecutionHost; the bytes
    are those of PowerShellExecutionHostProtocol.cs. Valid for Windows PowerShell 5.1 and PowerShell 7.
#>
param(
    [Parameter(Mandatory = $true)][uint32]$AgentPID,
    [Parameter(Mandatory = $true)][string]$PipeName,
    [Parameter(Mandatory = $true)][string]$InstanceName
)

# Agent -> host request headers, then host -> agent response codes.
$ExecuteScript = 1; $Ping = 2; $Quit = 3
$OutputContinueExact = 1; $RequestClose = 2
$Ready = 1

$utf8 = New-Object System.Text.UTF8Encoding($false)
$logPath = Join-Path ([System.IO.Path]::GetTempPath()) ('PSPipeHost_{0}_{1}.clef' -f $InstanceName, $PID)
$logStream = New-Object System.IO.FileStream($logPath, [System.IO.FileMode]::Append, [System.IO.FileAccess]::Write, [System.IO.FileShare]'ReadWrite, Delete')
$logWriter = New-Object System.IO.StreamWriter($logStream, $utf8)
$logWriter.AutoFlush = $true

# One compact JSON line (CLEF) per event; braces are escaped, so the message is its own template.
function Write-PipeHostLog([string]$Message, [string]$Level = 'Information') {
    $logEvent = [ordered]@{ '@t' = [DateTime]::UtcNow.ToString('o'); '@mt' = $Message.Replace('{', '{{').Replace('}', '}}'); '@l' = $Level }
    $logWriter.WriteLine(($logEvent | ConvertTo-Json -Compress))
}

function Send-Output($OutputObject) {
    $writer.Write([byte]$OutputContinueExact)
    $writer.Write([string][System.Management.Automation.PSSerializer]::Serialize($OutputObject))
    $writer.Flush()
}

# Runs one script with its parameters (a CLIXML hashtable or object, or nothing) and sends every
# object of every stream as it comes; an error that stops the script is sent as its error record.
function Invoke-AgentScript([string]$CliXmlParams, [string]$Script) {
    try {
        $parameters = @{}
        if (-not [string]::IsNullOrWhiteSpace($CliXmlParams)) {
            $deserialized = [System.Management.Automation.PSSerializer]::Deserialize($CliXmlParams)
            if ($deserialized -is [System.Collections.IDictionary]) { $parameters = $deserialized }
            else { foreach ($property in $deserialized.PSObject.Properties) { $parameters[$property.Name] = $property.Value } }
        }
        $scriptBlock = [scriptblock]::Create($Script)
        & $scriptBlock @parameters *>&1 | ForEach-Object { Send-Output $_ }
    }
    catch {
        Write-PipeHostLog ('Script failed: {0}' -f $_) 'Warning'
        Send-Output $_
    }
    $writer.Write([byte]$RequestClose)
    $writer.Flush()
}

$pipe = New-Object System.IO.Pipes.NamedPipeClientStream('.', $PipeName, [System.IO.Pipes.PipeDirection]::InOut)
try {
    $pipe.Connect(30000)
    $reader = New-Object System.IO.BinaryReader($pipe, $utf8)
    $writer = New-Object System.IO.BinaryWriter($pipe, $utf8)

    # Handshake: this process's id, then where its log is.
    $writer.Write([uint32]$PID)
    $writer.Write([string]$logPath)
    $writer.Flush()
    Write-PipeHostLog ('Connected to agent {0} on pipe {1}.' -f $AgentPID, $PipeName)

    while ($true) {
        $header = $reader.ReadByte()
        if ($header -eq $ExecuteScript) {
            $cliXmlParams = $reader.ReadString()
            $script = $reader.ReadString()
            Write-PipeHostLog 'Running script.'
            Invoke-AgentScript $cliXmlParams $script
            Write-PipeHostLog 'Script done.'
        }
        elseif ($header -eq $Ping) {
            $writer.Write([byte]$Ready)
            $writer.Flush()
        }
        elseif ($header -eq $Quit) {
            Write-PipeHostLog 'Quit requested.'
            break
        }
        else {
            Write-PipeHostLog ('Unknown request header {0}.' -f $header) 'Warning'
        }
    }
}
catch {
    # The agent closing the pipe ends the host as well.
    Write-PipeHostLog ('Pipe host stopped: {0}' -f $_) 'Warning'
}
finally {
    Write-PipeHostLog 'Pipe host exiting.'
    $pipe.Dispose()
    $logWriter.Dispose()
}
