/*
 * Fills the bundle with three verifiers keyed by entries 19, 20 and 21 of
 * dorlelioVRInterfaceStrings: one for data objects, one for arrays of data objects and one for
 * bulk data.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels.Properties
{
  public class DORLELIORepresentationVerifiersBundle : PropertyBundle
  {
    private void BuildUpVerifiersTable()
    {
      // The keys are array positions, so the table depends on the order of that shared string
      // array.
      this[Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.DORLELIOValueRepresentationStrings.dorlelioVRInterfaceStrings[19]] =
        new PMSVRDataObjectAttributeValueVerifier();
      this[Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.DORLELIOValueRepresentationStrings.dorlelioVRInterfaceStrings[20]] =
        new PMSVRDataObjectArrayAttributeValueVerifier();
      this[Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.DORLELIOValueRepresentationStrings.dorlelioVRInterfaceStrings[21]] =
        new PMSVRBulkDataAttributeValueVerifier();
    }

    public override void InitializeContents()
    {
      BuildUpVerifiersTable();
    }
  }
}
