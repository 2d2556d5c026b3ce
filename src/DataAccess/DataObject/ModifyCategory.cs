/*
 * Lists three internal modification kinds; none has an explicit value, so Change is 0.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;

internal enum ModifyCategory
{
    Change,
    Remove,
    Add
};
