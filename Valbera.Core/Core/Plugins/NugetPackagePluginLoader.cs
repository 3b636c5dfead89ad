using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Valbera.Integration;

namespace Valbera.Core.Plugins
{
    /// <summary>
    /// Loads a skill from its NuGet package: extracts the package's lib/net48 assemblies to the plugins folder,
    /// loads them and creates the <see cref="AbstractSkill"/> they hold.
    /// </summary>
    public static class NugetPackagePluginLoader
    {
        private const string LibFolder = "lib/net48/";
        // Lazy, so one package is extracted once even when two threads load it at the same time.
        private static readonly ConcurrentDictionary<string, Lazy<Assembly[]>> LoadedPackages = new ConcurrentDictionary<string, Lazy<Assembly[]>>();

        /// <summary>Creates the skill <paramref name="skillType"/> (or the first skill found) of the package.</summary>
        public static AbstractSkill Load(string packagePath, string packageId, string version, string skillType = null)
        {
            try
            {
                var assemblies = LoadedPackages.GetOrAdd(packageId + "." + version, key => new Lazy<Assembly[]>(() => Extract(packagePath, Path.Combine(NugetPackageDownloader.PluginsDirectoryPath, key))
                    .Select(Assembly.LoadFrom).ToArray())).Value;
                var type = assemblies.SelectMany(e => e.GetTypes())
                    .FirstOrDefault(e => !e.IsAbstract && typeof(AbstractSkill).IsAssignableFrom(e) && (skillType == null || e.FullName == skillType));
                if (type == null)
                    throw new ArgumentException($"The package '{packageId}' holds no skill{(skillType == null ? "" : " " + skillType)}.");
                return (AbstractSkill)Activator.CreateInstance(type);
            }
            catch (Exception ex) when (!(ex is ArgumentException))
            {
                throw new ArgumentException($"Failed to load skill package '{packageId}': {ex.Message}", ex);
            }
        }

        /// <summary>Extracts the package's lib/net48 files into <paramref name="directory"/>; returns the assemblies' paths.</summary>
        private static string[] Extract(string packagePath, string directory)
        {
            Directory.CreateDirectory(directory);
            using (var archive = new ZipArchive(File.OpenRead(packagePath), ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries.Where(e => e.FullName.Replace('\\', '/').StartsWith(LibFolder, StringComparison.OrdinalIgnoreCase) && e.Name != ""))
                {
                    using (var source = entry.Open())
                    using (var target = File.Create(Path.Combine(directory, Uri.UnescapeDataString(entry.Name))))
                    {
                        source.CopyTo(target);
                    }
                }
            }
            return Directory.GetFiles(directory, "*.dll");
        }

        /// <summary>
        /// For <see cref="AppDomain.AssemblyResolve"/>: a skill's references are found among the loaded assemblies
        /// (e.g. the engine) or in the extracted packages.
        /// </summary>
        public static Assembly PluginResolveEventHandler(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(e => e.GetName().Name == name);
            if (loaded != null)
                return loaded;
            if (!Directory.Exists(NugetPackageDownloader.PluginsDirectoryPath))
                return null;
            var file = Directory.GetFiles(NugetPackageDownloader.PluginsDirectoryPath, name + ".dll", SearchOption.AllDirectories).FirstOrDefault();
            return file != null ? Assembly.LoadFrom(file) : null;
        }
    }
}
