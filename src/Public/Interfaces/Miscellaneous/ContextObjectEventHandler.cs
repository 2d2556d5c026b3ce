namespace Zentevik.EvvaVex.Public.Interfaces.Miscellaneous
{
    /// <summary>
    /// Handles context objects added, removed or changed: the tags and the objects stored under them.
    /// </summary>
    public delegate void ContextObjectEventHandler(object sender, uint[] tags, object[] contextObjects);
}
