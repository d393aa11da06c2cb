using System.Reflection;
using System.Windows;
using NationalInstruments.Internal;

[assembly: AssemblyVersion(NIAssemblyInfo.Version)]
[assembly: AssemblyFileVersion(NIAssemblyInfo.FileVersion)]
[assembly: AssemblyInformationalVersion(NIAssemblyInfo.ProductVersion)]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
