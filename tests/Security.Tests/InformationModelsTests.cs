using System;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Tests
{
  public class InformationModelsTests
  {
    [Fact]
    public void PiimDictionaryLoadsFromShippedFiles()
    {
      IDataDictionary piim = Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary.Dictionary.PIIMDictionary;
      Assert.NotNull(piim);
      Assert.Same(piim, DAIDictionaryUtil.PIIMDictionary);
      Assert.Equal("Zentevik", piim.DataDictionaryIdIssuer);
      Assert.Equal("PIIM", piim.DataDictionaryIdModality);

      IDataAttributeDefinition sex = piim[0x00100040];
      Assert.Equal("DICOM_PATIENT_SEX", sex.Name);
      Assert.Equal(3, sex.DICOMRepresentation); // CS

      IDataObjectTypeDefinition xray = piim.GetObjectTypeDefinition("XRayMFImage");
      Assert.Equal("MFImage", xray.Super.Name);
      Assert.Equal("Image", xray.Super.Super.Name);
      Assert.True(piim.GetObjectTypeDefinition("Patient").HasAttributeDefinition(0x00100040));

      // The predefined SOP mapping: X-Ray Angiographic goes to XRayImage, then to XRayMFImage.
      ISopTypeMapping mapping = (ISopTypeMapping) piim;
      Assert.Equal("XRayMFImage", mapping.SopClassUIDToDataObjectType("1.2.840.10008.5.1.4.1.1.12.1"));
      Assert.Equal("MRImage", mapping.SopClassUIDToDataObjectType("1.2.840.10008.5.1.4.1.1.4"));
    }
  }
}
