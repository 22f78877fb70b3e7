param([string]$srcPath, [string]$destPath, [bool]$overwrite)
[System.IO.File]::Copy($srcPath, $destPath, $overwrite)
