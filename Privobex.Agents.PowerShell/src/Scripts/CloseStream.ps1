$s.Dispose()
Remove-Variable -Name s -Scope Global
