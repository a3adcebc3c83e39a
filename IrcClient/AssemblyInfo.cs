using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("dotIRC")]
[assembly: InternalsVisibleTo("IrcClient.Tests")]
