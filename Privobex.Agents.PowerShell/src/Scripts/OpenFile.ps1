# Opens the file as $s in the session, where the stream's later calls ($s.Read, $s.Write...) find it.
param([string]$path, [System.IO.FileMode]$fileMode, [System.IO.FileAccess]$fileAccess)
$global:s = [System.IO.File]::Open($path, $fileMode, $fileAccess)
