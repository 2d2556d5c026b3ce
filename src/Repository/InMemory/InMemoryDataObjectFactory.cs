/*
 * Singleton factory that builds data objects against the shared complete multi-dictionary. It
 * picks the object's class by whether the requested type is nested.
 */
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.Repository.InMemory
{
    public class InMemoryDataObjectFactory : IDataObjectFactory
    {

        private static readonly IDataObjectFactory instance = new InMemoryDataObjectFactory();

        /// <summary>
        /// Resolved once, when the class is first initialized, and used for every object this
        /// factory creates.
        /// </summary>
        private static readonly IDataDictionary dictionary = Dictionary.CompleteMultiDictionary;

        public static IDataObjectFactory Instance
        {
            get
            {
                return instance;
            }
        }

        #region IDataObjectFactory Members

        /// <summary>
        /// Nested types become a plain DataObject and all others a HierarchicalDataObjectModify.
        /// Either way, Init binds the type and the static dictionary before the object is returned.
        /// </summary>
        public IDataObject CreateDataObject(string type)
        {
            DataObject dataObject;
            if (Dictionary.IsNestedObjectType(type, dictionary))
            {
                dataObject = new DataObject();
            }
            else
            {
                dataObject = new HierarchicalDataObjectModify();

            }
            dataObject.Init(type, dictionary);
            return dataObject;
        }
        #endregion
    }
}
