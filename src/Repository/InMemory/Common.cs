namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory;

using System;

//
// Enums
//

/// <summary>
/// OR-able bits for various checks that we may or may not want to perform
/// </summary>
[Flags]
internal enum Checks : ushort
{
    None = 0,
    Bulk = 1 << 0,
    DataObject = 1 << 1,

    /// <summary>
    /// All sets every bit of the 16-bit range, so it also covers checks added later.
    /// </summary>
    All = 0xFFFF
}

/// <summary>
/// OR-able bits for various states that we are in (or not in) to make business
/// logic control decisions
/// </summary>
[Flags]
internal enum States : ushort
{
    /// <summary>
    /// Null is the empty state with no flags set, not a null reference.
    /// </summary>
    Null = 0,
    Annotated = 1 << 0,
    DeleteProtected = 1 << 1
}
