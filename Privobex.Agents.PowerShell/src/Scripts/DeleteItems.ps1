# Deletes each file or directory (with its contents) that exists.
param([string[]]$paths)
foreach ($path in $paths) {
    if (Test-Path -LiteralPath $path) {
        Remove-Item -LiteralPath $path -Recurse -Force
    }
}
