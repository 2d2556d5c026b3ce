namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// The level of an object type in the patient hierarchy, from the root down; a level is "kept"
    /// when it is at or above (numerically at most) a given level.
    /// </summary>
    public enum ObjectTypeLevel
    {
        /// <summary>No level given (0: no level filter).</summary>
        Null = 0,
        Root = 0,
        Patient = 1,
        Study = 2,
        Examination = 3,
        Series = 4,
        Image = 5,
        Instance = Image,
        /// <summary>Objects below an instance: frames, nested multi-frame parts, observations.</summary>
        Frame = 6,
        MultiFrameImage = Frame,
        Observation = Frame,
        /// <summary>Volume objects (7); the deepest level.</summary>
        THREE_D = 7,
        /// <summary>Groups of series, kept whatever the level.</summary>
        SERIES_GROUP = 8,
        /// <summary>Not yet determined (0, the default of a level field).</summary>
        Unknown = 0,
        /// <summary>Undefined level (255): every level is kept.</summary>
        UNDEF = 255
    }
}
