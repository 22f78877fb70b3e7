# Stops the process's event subscriptions and releases it.
Unregister-Event -SourceIdentifier ProcessOutput -ErrorAction SilentlyContinue
Unregister-Event -SourceIdentifier ProcessError -ErrorAction SilentlyContinue
Unregister-Event -SourceIdentifier ProcessExited -ErrorAction SilentlyContinue
$process.Dispose()
