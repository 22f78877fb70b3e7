# Zips the directory's contents into the file (replaced when it exists).
param([string]$sourceDir, [string]$fileName)
Add-Type -AssemblyName System.IO.Compression.FileSystem
if ([System.IO.File]::Exists($fileName)) {
    [System.IO.File]::Delete($fileName)
}
[System.IO.Compression.ZipFile]::CreateFromDirectory($sourceDir, $fileName)
