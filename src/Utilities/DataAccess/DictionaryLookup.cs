namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
  /// <summary>
  /// Tags of the configuration dictionary (InformationModels/Config/Config.dad) that the code
  /// looks up by meaning.
  /// </summary>
  public static class DictionaryLookup
  {
    /// <summary>A performer record's implementing class (full type name).</summary>
    public const uint PerformerImplementationType = 0x30011301;

    /// <summary>The job type a performer does (procedure type).</summary>
    public const uint ProcedureType = 0x30011302;

    /// <summary>The node name a performer goes by in messages.</summary>
    public const uint MsgNodeName = 0x30011303;
  }
}
