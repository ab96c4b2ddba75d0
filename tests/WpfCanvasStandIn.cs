// Stand-in for the WPF runtime in the tests: Linux has no PresentationFramework, yet Symbolics
// (003) implements INumberSystem.ToCanvas from another assembly, so loading it resolves
// System.Windows.Controls.Canvas. This supplies an in-memory PresentationFramework that holds only
// that empty type name; no test draws anything.
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Tests
{
    internal static class WpfCanvasStandIn
    {
        [ModuleInitializer]
        internal static void Register()
        {
            if (OperatingSystem.IsWindows())
                return;
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                if (name.Name != "PresentationFramework")
                    return null;
                var builder = new PersistedAssemblyBuilder(new AssemblyName(name.Name) { Version = name.Version }, typeof(object).Assembly);
                builder.DefineDynamicModule(name.Name).DefineType("System.Windows.Controls.Canvas", TypeAttributes.Public).CreateType();
                var image = new MemoryStream();
                builder.Save(image);
                image.Position = 0;
                return context.LoadFromStream(image);
            };
        }
    }
}
