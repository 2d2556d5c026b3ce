using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query
{
    /// <summary>
    /// Builds query expressions: TRUE, AND, OR, NOT, EXISTS, the comparisons (=, &lt;, &lt;=, &gt;,
    /// &gt;=) of an attribute with a value, LIKE with a wildcard string and CONTAINS of a
    /// sub-expression in a sequence attribute.
    /// </summary>
    public interface IDataQueryExpressionFactory
    {
        /// <summary>An expression every object matches.</summary>
        IDataQueryExpression AlwaysTrue();

        /// <summary>Both expressions match.</summary>
        IDataQueryExpression And(IDataQueryExpression firstExpression, IDataQueryExpression secondExpression);

        /// <summary>Either expression matches.</summary>
        IDataQueryExpression Or(IDataQueryExpression firstExpression, IDataQueryExpression secondExpression);

        /// <summary>The expression does not match.</summary>
        IDataQueryExpression Not(IDataQueryExpression expression);

        /// <summary>The attribute is present.</summary>
        IDataQueryExpression Exists(uint tag);

        /// <summary>The attribute value equals val.</summary>
        IDataQueryExpression Equals(uint tag, IDataAttributeValue val);

        /// <summary>The attribute value is less than val.</summary>
        IDataQueryExpression Less(uint tag, IDataAttributeValue val);

        /// <summary>The attribute value is less than or equal to val.</summary>
        IDataQueryExpression LessEqual(uint tag, IDataAttributeValue val);

        /// <summary>The attribute value is greater than val.</summary>
        IDataQueryExpression Greater(uint tag, IDataAttributeValue val);

        /// <summary>The attribute value is greater than or equal to val.</summary>
        IDataQueryExpression GreaterEqual(uint tag, IDataAttributeValue val);

        /// <summary>The string value matches the wildcard ('*' any characters, '?' one).</summary>
        IDataQueryExpression Matches(uint tag, string wildcard);

        /// <summary>An object of the sequence attribute matches the sub-expression.</summary>
        IDataQueryExpression Contains(uint tag, IDataQueryExpression subquery);
    }
}
