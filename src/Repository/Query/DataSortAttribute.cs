using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query {
   /// <summary>	Data sort attribute. </summary>
   /// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.Query.IDataSortAttribute"/>
   public class DataSortAttribute : IDataSortAttribute {

      /// <summary>
      /// The tag whose value is compared when results are sorted.
      /// </summary>
      private uint tag;
      private int sortOrder;

      /// <summary>	Gets or sets the tag. </summary>
      /// <value>	The tag. </value>
      public virtual uint Tag {
         get {
            return tag;
         }
         set {
            tag = value;
         }
      }

      /// <summary>	Gets or sets the sort order. </summary>
      /// <value>	The sort order. </value>
      public virtual int SortOrder {
         get {
            return sortOrder;
         }
         set {
            sortOrder = value;
         }
      }

      /// <summary>	Returns a fully qualified type name representing this instance, wrapped to string as the initial name. </summary>
      /// <returns>	A fully qualified type name representing this instance, wrapped to string as the initial name . </returns>
      public override string ToString() {
         // The text is built by the shared helper, so its format matches other data-access
         // objects.
         return DAIToString.ComposeDataSortAttributeToString(this);
      }
   }
}
