namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
	/// <summary>
	/// The namespace for the classes and interface specified by <see cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess"/>
	///, <see cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess.Object"/>
	///, <see cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess.Query"/>
	///, or <see cref="Zentevik.EvvaVex.Private.Interfaces.DataAccess.Service"/> ,which follow users specification, 
	/// but whose data is stored in memory.
	/// </summary>
	public class NamespaceDoc { }

    /// <summary>
    /// Helpers for testing single flags in a States value.
    /// </summary>
    static class State
    {
        internal static bool Annotated(States state)
        {
            return IsSet(state, States.Annotated);
        }

        internal static bool DeleteProtected(States state)
        {
            return IsSet(state, States.DeleteProtected);
        }

        static bool IsSet(States state, States oneBitOnly)
        {
            // True only when every bit of the mask is set, so the mask is expected to hold exactly
            // one flag.
            return (ushort) (state & oneBitOnly) == (ushort) oneBitOnly;
        }
    }
}
