// Stand-in for the WPF runtime in the tests: Linux has no PresentationFramework, yet Symbolics
// (003) implements INumberSystem.ToCanvas from another assembly, so loading it resolves
// System.Windows.Controls.Canvas, and the cubic and quartic roots resolve System.Windows.Media.Brush.
// This supplies in-memory PresentationFramework and PresentationCore assemblies that hold only those
// empty type names; no test draws anything.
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
                string? type = name.Name switch
                {
                    "PresentationFramework" => "System.Windows.Controls.Canvas",
                    "PresentationCore" => "System.Windows.Media.Brush",
                    _ => null,
                };
                if (type == null)
                    return null;
                var builder = new PersistedAssemblyBuilder(new AssemblyName(name.Name!) { Version = name.Version }, typeof(object).Assembly);
                builder.DefineDynamicModule(name.Name!).DefineType(type, TypeAttributes.Public).CreateType();
                var image = new MemoryStream();
                builder.Save(image);
                image.Position = 0;
                return context.LoadFromStream(image);
            };
        }
    }
}
