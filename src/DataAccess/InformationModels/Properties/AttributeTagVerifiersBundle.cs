/*
 * Registers one attribute value verifier in the bundle's table under an unsigned numeric tag key,
 * and does so each time InitializeContents runs.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels.Properties
{
  public class AttributeTagVerifiersBundle : PropertyBundle
  {
    private void BuildUpVerifiersTable()
    {
      this[0x00100040u] = new PatientSexAttributeValueVerifier();
    }

    public override void InitializeContents()
    {
      BuildUpVerifiersTable();
    }
  }
}
