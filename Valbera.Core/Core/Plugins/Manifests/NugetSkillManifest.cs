using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Valbera.Core.Plugins.Manifests.Extensions;
using Valbera.Integration;

namespace Valbera.Core.Plugins.Manifests
{
    /// <summary>
    /// A skill that runs on this machine, shipped as a NuGet package (attributes Package, Version, PackageUrl, SkillType).
    /// </summary>
    public class NugetSkillManifest : AbstractSkillManifest
    {
        public string PackageId { get; }
        public string Version { get; }
        public string PackageUrl { get; }
        /// <summary>Full name of the skill class in the package; null takes the first skill found.</summary>
        public string SkillType { get; }

        public NugetSkillManifest(XElement element) : base(element)
        {
            PackageId = element.Attr("Package");
            Version = element.Attr("Version");
            PackageUrl = element.Attr("PackageUrl");
            SkillType = element.Attr("SkillType");
        }

        public override async Task<AbstractSkill> GetSkillAsync()
        {
            string packagePath;
            try
            {
                packagePath = await NugetPackageDownloader.DownloadAsync(PackageUrl, PackageId, Version).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is ArgumentException))
            {
                throw new ArgumentException($"Failed to download skill '{Title ?? FullId}': {ex.Message}", ex);
            }
            OnSkillEvent("skill-downloaded", FullId);
            return NugetPackagePluginLoader.Load(packagePath, PackageId, Version, SkillType);
        }
    }
}
