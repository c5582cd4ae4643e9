/*
 * Registers a handler on the current AppDomain that finds Ivi.Visa.dll when the runtime fails to
 * load it by itself. The handler looks under the folder named by VXIPNPPATH64 in a 64-bit process,
 * or by VXIPNPPATH in a 32-bit one. Call Initialize before any code that needs Ivi.Visa types
 * first runs; later calls do nothing. If the search finds several copies, the newest file version
 * is loaded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cybevel.Hardware.AssemblyResolvers;

public static class VisaResolver
{
    /// <summary>
    /// Set once the handler is attached, so repeated Initialize calls never add a second handler.
    /// </summary>
    private static bool isInitialized = false;

    public static void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
        {
            // Requests whose name does not begin with Ivi.Visa fall through to the final null,
            // leaving them to other resolvers or the normal load failure.
            if (args.Name.StartsWith("Ivi.Visa"))
            {
                string? rootPath;

                if (Environment.Is64BitProcess)
                {
                    rootPath = Environment.GetEnvironmentVariable("VXIPNPPATH64");

                    if (string.IsNullOrEmpty(rootPath) || !Directory.Exists(rootPath))
                    {
                        return null;
                    }

                    rootPath = Path.Combine(rootPath, "Microsoft.NET\\Framework64");
                }
                else
                {
                    rootPath = Environment.GetEnvironmentVariable("VXIPNPPATH");

                    if (string.IsNullOrEmpty(rootPath) || !Directory.Exists(rootPath))
                    {
                        return null;
                    }

                    rootPath = Path.Combine(rootPath, "Microsoft.NET\\Framework32");
                }

                if (!Directory.Exists(rootPath))
                {
                    return null;
                }

                var ivi = new DirectoryInfo(rootPath).GetFiles("Ivi.Visa.dll", SearchOption.AllDirectories)
                    .Select(assembly => new { Path = assembly.FullName, Version = Version.Parse(FileVersionInfo.GetVersionInfo(assembly.FullName).FileVersion) })
                    .OrderByDescending(assembly => assembly.Version)
                    .FirstOrDefault();

                if (ivi != null)
                {
                    return Assembly.LoadFrom(ivi.Path);
                }
            }

            return null;
        };

        isInitialized = true;
    }
}
