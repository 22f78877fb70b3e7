# Copies sourceFileNames[i] (under sourceDirName) to destFileNames[i] (under destDirName); with overwrite a
# read-only target is replaced, with createDirectory each target's directory is created.
param([string]$sourceDirName, [string[]]$sourceFileNames, [string]$destDirName, [string[]]$destFileNames, [bool]$overwrite, [bool]$createDirectory)
if ($createDirectory) {
    [void][System.IO.Directory]::CreateDirectory($destDirName)
}
for ($i = 0; $i -lt $sourceFileNames.Length; $i++) {
    $sourcePath = [System.IO.Path]::Combine($sourceDirName, $sourceFileNames[$i])
    $destPath = [System.IO.Path]::Combine($destDirName, $destFileNames[$i])
    if ($overwrite -and [System.IO.File]::Exists($destPath)) {
        $info = New-Object System.IO.FileInfo($destPath)
        $info.IsReadOnly = $false
    }
    if ($createDirectory) {
        [void][System.IO.Directory]::CreateDirectory([System.IO.Path]::GetDirectoryName($destPath))
    }
    [System.IO.File]::Copy($sourcePath, $destPath, $overwrite)
}
