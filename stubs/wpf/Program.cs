// Stand-in for the WPF assemblies of the Windows client: Mono has no WPF, but it loads every type a
// class names (IniFile's MessageBox, DragAndDrop's Button fields ...). This tool copies the WPF
// reference assemblies of Microsoft.NETFramework.ReferenceAssemblies.net48 into the run folder with
// ReferenceAssemblyAttribute removed, which Mono refuses otherwise. WPF types then load; their
// method bodies stay empty, so no WPF screen runs.
// Usage: dotnet run --project stubs/wpf -- <v4.8 reference assembly folder> <output folder>
using System.IO;
using System.Linq;
using Mono.Cecil;

foreach (var name in new[] { "PresentationFramework", "PresentationCore", "WindowsBase", "System.Xaml", "WindowsFormsIntegration" })
{
    var resolver = new DefaultAssemblyResolver();
    resolver.AddSearchDirectory(args[0]);
    using var assembly = AssemblyDefinition.ReadAssembly(Path.Combine(args[0], name + ".dll"), new ReaderParameters { AssemblyResolver = resolver });
    foreach (var attribute in assembly.CustomAttributes.Where(a => a.AttributeType.FullName == "System.Runtime.CompilerServices.ReferenceAssemblyAttribute").ToList())
        assembly.CustomAttributes.Remove(attribute);
    assembly.Write(Path.Combine(args[1], name + ".dll"));
}
