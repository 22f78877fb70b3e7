using System.Runtime.CompilerServices;

// The tests drive internal jobs (ProcessJob) the way an agent runs them.
[assembly: InternalsVisibleTo("Privobex.Agents.Tests")]
