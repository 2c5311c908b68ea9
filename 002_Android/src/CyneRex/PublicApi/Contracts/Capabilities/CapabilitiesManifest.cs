namespace CyneRex.PublicApi.Contracts.Capabilities
{
    public class CapabilitiesManifest
    {
        /// <summary>
        /// The host program serving PublicApi: "projectmaker" or "zennoposter".
        /// </summary>
        public string? Host { get; set; }
    }
}
