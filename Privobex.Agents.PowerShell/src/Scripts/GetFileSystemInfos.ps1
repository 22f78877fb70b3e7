# One base64 string: the deflated list of the entries under rootPath (all levels with recurse), each its full
# name (length-prefixed UTF-8), last write time (UTC ticks, Int64), attributes (Int32) and length (Int64, 0 for
# a directory), ended by an empty name.
param([string]$rootPath, [bool]$recurse)
$option = if ($recurse) { [System.IO.SearchOption]::AllDirectories } else { [System.IO.SearchOption]::TopDirectoryOnly }
$buffer = New-Object System.IO.MemoryStream
$deflate = New-Object System.IO.Compression.DeflateStream($buffer, [System.IO.Compression.CompressionMode]::Compress)
$writer = New-Object System.IO.BinaryWriter($deflate, (New-Object System.Text.UTF8Encoding($false)))
foreach ($info in (New-Object System.IO.DirectoryInfo($rootPath)).EnumerateFileSystemInfos('*', $option)) {
    $writer.Write([string]$info.FullName)
    $writer.Write([long]$info.LastWriteTimeUtc.Ticks)
    $writer.Write([int]$info.Attributes)
    if ($info -is [System.IO.FileInfo]) { $writer.Write([long]$info.Length) } else { $writer.Write([long]0) }
}
$writer.Write([string]'')
$writer.Dispose()
[System.Convert]::ToBase64String($buffer.ToArray())
