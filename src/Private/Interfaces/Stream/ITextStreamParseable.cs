namespace Zentevik.EvvaVex.Private.Interfaces.Stream
{
    /// <summary>An object that reads itself from a token stream.</summary>
    public interface ITextStreamParseable
    {
        /// <summary>Reads the next definition from the stream; false (logged) when it is malformed.</summary>
        bool FromStream(ITextStreamable stream);
    }
}
