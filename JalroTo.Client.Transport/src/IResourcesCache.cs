namespace JalroTo.Client.Transport
{
    /// <summary>
    /// Local store of the assets that the server may replace with newer versions.
    /// </summary>
    public interface IResourcesCache
    {
        /// <summary>
        /// Names of the assets that can be updated.
        /// </summary>
        string[] Names { get; }

        /// <summary>
        /// MD5 of the asset as it is used now, or null when unknown.
        /// </summary>
        byte[] GetResourceHash(string name);

        /// <summary>
        /// Drops the downloaded copy, so the packaged asset is used again.
        /// </summary>
        void DropResourceFromCache(string name);

        /// <summary>
        /// Stores the downloaded bytes of the asset.
        /// </summary>
        void UpdateResource(string name, byte[] data);
    }
}
