using System.Reflection;

[assembly: AssemblyVersion("3.0.9842.19872")]
[assembly: AssemblyFileVersion("3.0.9842.19872")]
[assembly: AssemblyInformationalVersion("3.0.9.8")]
[assembly: AssemblyTitleAttribute("FenviLin")]
[assembly: AssemblyDescriptionAttribute("Example Software Co")]
[assembly: AssemblyCompanyAttribute("Example Software Co")]
[assembly: AssemblyProductAttribute("FenviLin")]
#if DEBUG
[assembly: AssemblyConfiguration("Debug")]
#else
[assembly: AssemblyConfiguration("Release")]
#endif
