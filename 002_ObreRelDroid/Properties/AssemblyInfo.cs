using System.Reflection;

[assembly: AssemblyTitle("ObreRelDroid")]
[assembly: AssemblyVersion("1.0.0.0")]
