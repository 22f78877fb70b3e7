# Two values: the root of the temp path ("/" on a non-Windows host) and the directory separator.
[System.IO.Path]::GetPathRoot([System.IO.Path]::GetTempPath())
[string][System.IO.Path]::DirectorySeparatorChar
