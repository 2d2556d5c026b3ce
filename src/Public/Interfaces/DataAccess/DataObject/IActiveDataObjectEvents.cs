namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Change events of a data object: its attributes and its nested data objects, each in a
    /// normal and a transient form.
    /// </summary>
    public interface IActiveDataObjectEvents
    {
        /// <summary>Attributes were added.</summary>
        event DataAttributeEventHandler DataAttributeAdded;

        /// <summary>Attributes were removed.</summary>
        event DataAttributeEventHandler DataAttributeRemoved;

        /// <summary>Attribute values changed.</summary>
        event DataAttributeEventHandler DataAttributeChanged;

        /// <summary>Attributes were added in a transient scope.</summary>
        event DataAttributeEventHandler DataAttributeTransientAdded;

        /// <summary>Attributes were removed in a transient scope.</summary>
        event DataAttributeEventHandler DataAttributeTransientRemoved;

        /// <summary>Attribute values changed in a transient scope.</summary>
        event DataAttributeEventHandler DataAttributeTransientChanged;

        /// <summary>Nested data objects were added.</summary>
        event NestedDataObjectEventHandler NestedDataObjectAdded;

        /// <summary>Nested data objects were removed.</summary>
        event NestedDataObjectEventHandler NestedDataObjectRemoved;

        /// <summary>Nested data objects changed.</summary>
        event NestedDataObjectEventHandler NestedDataObjectChanged;

        /// <summary>Nested data objects were added in a transient scope.</summary>
        event NestedDataObjectEventHandler NestedDataObjectTransientAdded;

        /// <summary>Nested data objects were removed in a transient scope.</summary>
        event NestedDataObjectEventHandler NestedDataObjectTransientRemoved;

        /// <summary>Nested data objects changed in a transient scope.</summary>
        event NestedDataObjectEventHandler NestedDataObjectTransientChanged;
    }
}
