/*
 * Plain string record of one installed deployment: names, public key token, version and URL.
 */
namespace Fusion.ClickOnce.Installer
{
    internal sealed class InstalledDeployment
    {
        public string Name;
        public string IdentityName;
        public string PublicKeyToken;
        public string Version;
        public string Url;
    }
}
