namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// Tags of the InstancesStoredObject.
    /// </summary>
    public static class InstancesStoredAttributes
    {
        /// <summary>Nested object: the node the instances came from (the IHE RemoteNode).</summary>
        public const uint SourceMedia = 0x30016022;
    }
}
