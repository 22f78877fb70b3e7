using System.Runtime.CompilerServices;

// The tests run commands on the internal session the way the client's file and environment calls do.
[assembly: InternalsVisibleTo("Privobex.Agents.Tests")]
