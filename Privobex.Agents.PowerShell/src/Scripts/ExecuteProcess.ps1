# Starts the process and writes its id; afterwards, through the host's warnings, each output line as "O:line",
# each error line as "E:line", the ends of the two streams as ":O:COMPLETE" and ":E:COMPLETE", and the exit
# code as "X:code". With redirectInput its input is $stdin in the session.
param([string]$fileName, [string]$arguments, [string]$workingDirectory, [bool]$redirectInput)
$startInfo = New-Object System.Diagnostics.ProcessStartInfo($fileName, $arguments)
$startInfo.WorkingDirectory = $workingDirectory
$startInfo.UseShellExecute = $false
$startInfo.CreateNoWindow = $true
$startInfo.RedirectStandardOutput = $true
$startInfo.RedirectStandardError = $true
$startInfo.RedirectStandardInput = $redirectInput
$global:process = New-Object System.Diagnostics.Process
$global:process.StartInfo = $startInfo
$global:process.EnableRaisingEvents = $true
Register-ObjectEvent -InputObject $global:process -EventName OutputDataReceived -SourceIdentifier ProcessOutput -Action {
    if ($null -ne $EventArgs.Data) { $Host.UI.WriteWarningLine('O:' + $EventArgs.Data) } else { $Host.UI.WriteWarningLine(':O:COMPLETE') }
} | Out-Null
Register-ObjectEvent -InputObject $global:process -EventName ErrorDataReceived -SourceIdentifier ProcessError -Action {
    if ($null -ne $EventArgs.Data) { $Host.UI.WriteWarningLine('E:' + $EventArgs.Data) } else { $Host.UI.WriteWarningLine(':E:COMPLETE') }
} | Out-Null
Register-ObjectEvent -InputObject $global:process -EventName Exited -SourceIdentifier ProcessExited -Action {
    $Host.UI.WriteWarningLine('X:' + $Sender.ExitCode)
} | Out-Null
[void]$global:process.Start()
if ($redirectInput) {
    $global:stdin = $global:process.StandardInput
}
$global:process.BeginOutputReadLine()
$global:process.BeginErrorReadLine()
$global:process.Id
