# Deletes everything in the directory (read-only files too), or creates it when it is missing.
param([string]$fullPath)
if (Test-Path -LiteralPath $fullPath -PathType Container) {
    Get-ChildItem -LiteralPath $fullPath -Force | Remove-Item -Recurse -Force
}
else {
    [void][System.IO.Directory]::CreateDirectory($fullPath)
}
