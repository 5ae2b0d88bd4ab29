/*
 * Serves dependent assemblies and resources from the executing program's embedded manifest
 * resources rather than from disk. ResolveAssembly turns a requested assembly name into a resource
 * name and loads that resource's bytes; ResolveResource answers with mainAssembly when that
 * assembly lists the requested resource.
 */
using System;
using System.Linq;
using System.Reflection;

namespace FileBackup
{
    internal partial class EmbeddedAssemblyLoader
    {
        private static string GetFullName(Assembly assembly)
        {
            return assembly.FullName;
        }

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            // Only the simple name is used, so a request whose simple name is RestSharp looks up
            // the resource RestSharp.dll, whatever its version or culture.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(new AssemblyName(args.Name).Name + ".dll"))
            {
                if (stream == null)
                {
                    // Null tells the runtime that this handler cannot supply the assembly.
                    return null;
                }
                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                return Assembly.Load(data);
            }
        }

        private static Assembly ResolveResource(object sender, ResolveEventArgs args)
        {
            // With mainAssembly still null, the handler declines.
            return mainAssembly != null && mainAssembly.GetManifestResourceNames().Contains(args.Name) ? mainAssembly : null;
        }
    }
}
