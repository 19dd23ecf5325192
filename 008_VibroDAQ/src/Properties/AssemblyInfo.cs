using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DAQ.Tests")]
