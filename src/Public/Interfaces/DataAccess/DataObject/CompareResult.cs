namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Outcome of comparing two values. The code spells each outcome several ways; every spelling is
    /// a member here, and the spellings of one outcome share one value (Equal == EQUAL == equal ...).
    /// Less sorts first, Greater sorts last; NotEqual and NotComparable carry no order.
    /// </summary>
    public enum CompareResult
    {
        /// <summary>The first value sorts before the second.</summary>
        Less = -1,
        /// <summary>Same as Less.</summary>
        LESS = Less,
        /// <summary>Same as Less.</summary>
        lessThan = Less,
        /// <summary>Same as Less (spelling used by the unsigned value classes).</summary>
        lessThen = Less,
        /// <summary>Same as Less.</summary>
        IS_SMALLER = Less,
        /// <summary>Same as Less: unequal bulk, the first is shorter or has the smaller byte.</summary>
        COMP_UNEQUAL_BUT_SIMILAR = Less,

        /// <summary>Both values are equal.</summary>
        Equal = 0,
        /// <summary>Same as Equal.</summary>
        EQUAL = Equal,
        /// <summary>Same as Equal.</summary>
        equal = Equal,
        /// <summary>Same as Equal.</summary>
        EQUALS = Equal,
        /// <summary>Same as Equal.</summary>
        FirstIsEqualToSecond = Equal,
        /// <summary>Same as Equal.</summary>
        COMP_EQUAL = Equal,
        /// <summary>Same as Equal.</summary>
        CompareEqual = Equal,

        /// <summary>The first value sorts after the second.</summary>
        Greater = 1,
        /// <summary>Same as Greater.</summary>
        GREATER = Greater,
        /// <summary>Same as Greater.</summary>
        greaterThan = Greater,
        /// <summary>Same as Greater.</summary>
        FirstIsBiggerThanSecond = Greater,
        /// <summary>Same as Greater.</summary>
        IS_GREATER = Greater,
        /// <summary>Same as Greater: unequal bulk, the first is longer or has the larger byte.</summary>
        COMP_UNEQUAL_BUT_COMPATIBLE = Greater,

        /// <summary>The values differ, but no order is given (e.g. read-once streams).</summary>
        CompareNotEqual = 2,
        /// <summary>Same as CompareNotEqual.</summary>
        CompareResultNotEqual = CompareNotEqual,

        /// <summary>The values cannot be compared at all.</summary>
        NotComparable = 3,
        /// <summary>Same as NotComparable: the two values are of different kinds.</summary>
        COMP_ERROR_UNEQUAL_COMPARE_TYPES = NotComparable,
        /// <summary>Same as NotComparable.</summary>
        unknownCompareResult = NotComparable,
    }
}
