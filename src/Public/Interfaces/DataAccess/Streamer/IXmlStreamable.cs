namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// An object that can write itself in the XML data-object format.
    /// </summary>
    public interface IXmlStreamable
    {
        /// <summary>A stream positioned at the start of the object's XML.</summary>
        System.IO.Stream ToXmlStream();
    }
}
