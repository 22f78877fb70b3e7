using System.Runtime.CompilerServices;

// bmservice installs the integrated web server's service from its settings (IntegratedWebServerConfig).
[assembly: InternalsVisibleTo("bmservice")]
