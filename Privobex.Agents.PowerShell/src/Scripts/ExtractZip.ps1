# Extracts every entry under the target directory; existing files are replaced when overwrite is set,
# read-only ones too when overwriteReadOnly is set.
param([string]$sourceFileName, [string]$targetPath, [bool]$overwrite, [bool]$overwriteReadOnly)
Add-Type -AssemblyName System.IO.Compression.FileSystem
$zip = [System.IO.Compression.ZipFile]::OpenRead($sourceFileName)
try {
    foreach ($entry in $zip.Entries) {
        $dest = [System.IO.Path]::Combine($targetPath, $entry.FullName)
        if ($entry.FullName.EndsWith('/')) {
            [void][System.IO.Directory]::CreateDirectory($dest)
            continue
        }
        [void][System.IO.Directory]::CreateDirectory([System.IO.Path]::GetDirectoryName($dest))
        if ($overwriteReadOnly -and [System.IO.File]::Exists($dest)) {
            [System.IO.File]::SetAttributes($dest, [System.IO.FileAttributes]::Normal)
        }
        [System.IO.Compression.ZipFileExtensions]::ExtractToFile($entry, $dest, $overwrite)
    }
}
finally {
    $zip.Dispose()
}
