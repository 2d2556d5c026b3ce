/*
 * Checks how data dictionaries are built and queried. It covers index files that list .dad, .dotd,
 * .xml and nested index files, extension chains, and an index with no header. It also checks the
 * shipped PIIM, PIM and DICOM network and media dictionaries, private recognition codes, coded
 * concepts, and the data object verifier run against PIIM. TempDir writes each test's files to a
 * new temporary directory, and the test deletes that directory in its finally block. An index
 * opens with three header lines, followed by the names of the files to load in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.InformationModels.Dicom;
using Zentevik.EvvaVex.Private.Base.InformationModels.Dicom.NativeModel;
using Zentevik.EvvaVex.Private.Base.InformationModels.Piim;
using Zentevik.EvvaVex.Private.Base.Job.Performer;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using PublicDictionary = Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary.Dictionary;

namespace Zentevik.EvvaVex.Tests
{
  public class InformationModelsTests
  {
    /// <summary>
    /// The arguments alternate file name and content; an odd count throws on the missing content.
    /// The GUID makes the directory name unique.
    /// </summary>
    private static string TempDir(params string[] nameAndText)
    {
      string dir = Path.Combine(Path.GetTempPath(), "dd" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      for (int i = 0; i < nameAndText.Length; i += 2)
      {
        File.WriteAllText(Path.Combine(dir, nameAndText[i]), nameAndText[i + 1]);
      }
      return dir;
    }

    [Fact]
    public void DictionaryFromIndexWithDadDotdAndXml()
    {
      string dir = TempDir(
        "idx.apf", "DORLELIOModelVersion = 2.1\nProductGroup = Test\nProductModelVersion = T1\na.dad\nb.dotd\nc.xml\n",
        "a.dad", "PatientName { 0010,0010 dicomVR = PN dicomVM = 1 }\nScores { 0011,1001 dorlelioVR = IInt32Array dicomVM = 1-n }\n",
        "b.dotd", "module M1 {\n PatientName { 2 1 }\n}\nPatient {\n modules { M1 M }\n}\nSub {\n super = Patient\n}\n",
        "c.xml", "<Dictionary><Attribute Name=\"Note\" Tag=\"0x00204000\" DICOMVR=\"LT\" Multiplicity=\"1\" MaxMultiplicity=\"1\"/>"
          + "<Module Name=\"M2\"><Attribute Name=\"Note\" Mandatoriness=\"3\" Queryable=\"0\"/></Module>"
          + "<Class Name=\"Comment\" Parent=\"Patient\"><Module Name=\"M2\" Usage=\"M\"/></Class></Dictionary>");
      try
      {
        IDataDictionary dd = DataDictionaryFactory.CreateDataDictionary(dir, "idx.apf");
        Assert.Equal("2.1", dd.DataDictionaryIdVersion);
        Assert.Equal("Test", dd.DataDictionaryIdIssuer);
        Assert.Equal("PatientName", dd[0x00100010].Name);
        Assert.Equal(-1, ((IDataAttributeDefinitionModify)dd[0x00111001]).MaxMultiplicity);
        Assert.Equal("Note", dd[0x00204000].Name);
        IDataObjectTypeDefinition patient = dd.GetObjectTypeDefinition("Patient");
        Assert.True(patient.HasAttributeDefinition(0x00100010));
        Assert.Equal(2, patient.GetMandatoriness(0x00100010));
        Assert.Equal("Patient", dd.GetObjectTypeDefinition("Sub").Super.Name);
        Assert.Equal("Patient", dd.GetObjectTypeDefinition("Comment").Parent.Name);

        // The same directory and index give back the same instance, so the factory caches built
        // dictionaries.
        Assert.Same(dd, DataDictionaryFactory.CreateDataDictionary(dir, "idx.apf"));
        IDataDictionaryModify copy = ((IDataDictionaryModify)dd).Copy();
        Assert.Equal("PatientName", ((IDataDictionary)copy)[0x00100010].Name);

        File.WriteAllText(Path.Combine(dir, "ext.apf"), "DORLELIOModelVersion = 2.2\nProductGroup = Test\nProductModelVersion = T2\next.dad\n");
        File.WriteAllText(Path.Combine(dir, "ext.dad"), "Extra { 0013,1010 dicomVR = LO dicomVM = 1 }\n");
        // The extension adds its own attribute and still resolves the base dictionary's
        // attributes.
        IDataDictionary extended = DataDictionaryFactory.CreateExtendedDataDictionary(dd, dir, "ext.apf");
        Assert.Equal("Extra", extended[0x00131010].Name);
        Assert.Equal("PatientName", extended[0x00100010].Name);
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void NestedXmlClassAndTwoLevelExtension()
    {
      // A Class nested in a Class keeps the outer class open for the Module after it; a
      // dictionary extending an extension replays the base files, a nested index among them,
      // before the extension's.
      string dir = TempDir(
        "idx.apf", "DORLELIOModelVersion = 1\nProductGroup = T\nProductModelVersion = T\nc.xml\nsub.apf\n",
        "sub.apf", "DORLELIOModelVersion = 1\nProductGroup = T\nProductModelVersion = S\ns.dad\n",
        "s.dad", "Nested { 0013,1020 dicomVR = LO dicomVM = 1 }\n",
        "c.xml", "<Dictionary><Attribute Name=\"Note\" Tag=\"0x00204000\" DICOMVR=\"LT\" Multiplicity=\"1\" MaxMultiplicity=\"1\"/>"
          + "<Module Name=\"M2\"><Attribute Name=\"Note\" Mandatoriness=\"3\" Queryable=\"0\"/></Module>"
          + "<Class Name=\"Item\"/>"
          + "<Class Name=\"Report\"><Class Name=\"Item\" Usage=\"M\"/><Module Name=\"M2\" Usage=\"M\"/></Class></Dictionary>",
        "e1.apf", "DORLELIOModelVersion = 1\nProductGroup = T\nProductModelVersion = E1\ne1.dad\n",
        "e1.dad", "Note { 0020,4000 dicomVR = LT dicomVM = 1-n }\n",
        "e2.apf", "DORLELIOModelVersion = 1\nProductGroup = T\nProductModelVersion = E2\ne2.dad\n",
        "e2.dad", "Extra { 0013,1010 dicomVR = LO dicomVM = 1 }\n");
      try
      {
        IDataDictionary dd = DataDictionaryFactory.CreateDataDictionary(dir, "idx.apf");
        // Report gets Note from module M2 even though a nested Class comes before the Module.
        Assert.True(dd.GetObjectTypeDefinition("Report").HasAttributeDefinition(0x00204000));
        IDataDictionary e1 = DataDictionaryFactory.CreateExtendedDataDictionary(dd, dir, "e1.apf");
        IDataDictionary e2 = DataDictionaryFactory.CreateExtendedDataDictionary(e1, dir, "e2.apf");
        // e1 redefines Note with "1-n". e2, built on e1, must keep that redefinition and not fall
        // back to the single-valued definition in c.xml.
        Assert.Equal(-1, ((IDataAttributeDefinitionModify)e1[0x00204000]).MaxMultiplicity);
        Assert.Equal(-1, ((IDataAttributeDefinitionModify)e2[0x00204000]).MaxMultiplicity);
        Assert.Equal("Extra", e2[0x00131010].Name);
        Assert.Equal("Nested", e2[0x00131020].Name);
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void IndexWithoutHeaderFails()
    {
      // The index starts straight with a file name. The error text must name the missing header
      // key.
      string dir = TempDir("bad.apf", "a.dad\n", "a.dad", "");
      try
      {
        FailException e = Assert.Throws<FailException>(() => DataDictionaryFactory.CreateDataDictionary(dir, "bad.apf"));
        Assert.Contains("DORLELIOModelVersion", e.ToString());
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void PiimDictionaryLoadsFromShippedFiles()
    {
      // The static PIIM dictionary from the public Dictionary class, referred to through the
      // alias.
      IDataDictionary piim = PublicDictionary.PIIMDictionary;
      PMSDICOMDataDictionaryFactory factory = new PMSDICOMDataDictionaryFactory();
      Assert.Equal("PIIM", factory.DataDictionaryIdModality);
      Assert.True(factory.Dictionary.HasObjectTypeDefinition("EnhancedMRImage"));
      Assert.Equal("Zentevik", piim.DataDictionaryIdIssuer);
      Assert.Equal("PIIM", piim.DataDictionaryIdModality);
      Assert.Equal("DICOM_PATIENT_SEX", piim[0x00100040].Name);
      Assert.Equal(3, piim[0x00100040].DICOMRepresentation); // CS
      IDataObjectTypeDefinition xray = piim.GetObjectTypeDefinition("XRayMFImage");
      // XRayMFImage derives from Image through one intermediate type.
      Assert.Equal("Image", xray.Super.Super.Name);
      Assert.True(piim.GetObjectTypeDefinition("Patient").HasAttributeDefinition(0x00100040));

      // The PIIM dictionary is a MultiDataDictionary with the predefined SOP mapping: X-Ray
      // Angiographic goes to XRayImage, then to XRayMFImage.
      ISopTypeMapping mapping = (MultiDataDictionary)piim;
      Assert.Equal("XRayMFImage", mapping.SopClassUIDToDataObjectType("1.2.840.10008.5.1.4.1.1.12.1"));
      // A SOP class that maps in one step.
      Assert.Equal("MRImage", mapping.SopClassUIDToDataObjectType("1.2.840.10008.5.1.4.1.1.4"));
    }

    [Fact]
    public void PimDictionaryFromItsFactory()
    {
      PIMDataDictionaryFactory factory = new PIMDataDictionaryFactory();
      Assert.Equal("PIM", factory.DataDictionaryIdModality);
      Assert.Equal("Zentevik", factory.DataDictionaryIdIssuer);
      Assert.True(factory.Dictionary.HasObjectTypeDefinition("Job"));
      Assert.True(factory.Dictionary.HasObjectTypeDefinition("Queue"));
    }

    [Fact]
    public void DicomNetworkAndMediaDictionaries()
    {
      DICOMDataDictionaryFactory network = new DICOMDataDictionaryFactory();
      // Both arguments are null and the shipped defaults are used; SupportedSOPs is set before
      // either dictionary is read.
      network.InitNetwork(null, null);
      network.SupportedSOPs = new ArrayList { "1.2.840.10008.5.1.4.1.2.2.1" };
      Assert.True(network.Dictionary.HasObjectTypeDefinition("FindStudyRoot_STUDY"));
      // The network factory also exposes the DICOM dictionary as a separate property.
      Assert.True(network.DICOMDictionary.HasObjectTypeDefinition("MppsCreate"));
      // The dictionary's own SOP mapping, for a SOP class with one object type.
      Assert.Equal("FindWorklist", ((ISopTypeMapping)network.Dictionary).SopClassUIDToDataObjectType("1.2.840.10008.5.1.4.31"));

      DICOMDataDictionaryFactory media = new DICOMDataDictionaryFactory();
      // The same factory class, started for media instead of the network.
      media.InitMedia(null, null);
      // The Media* types appear under their DICOMDIR record names.
      Assert.True(media.Dictionary.HasObjectTypeDefinition("PATIENT"));
      Assert.True(media.Dictionary.HasObjectTypeDefinition("STUDY"));
    }

    [Fact]
    public void PrivateRecognitionCodesResolve()
    {
      // A DICOM dictionary from the DICOM broker, built from the DICOM index and two
      // recognition-code files.
      IDICOMDataDictionary dicom = (IDICOMDataDictionary)Broker.GetBroker("DICOM").CreateInstance("DataDictionary");
      ((IDICOMDataDictionaryModify)dicom).InitDICOM(null, "InformationModels/Dicom/DICOMDataDictionaryIndex.apf",
        new string[] { "Dicom/DICOMServiceSessionRecognitionCodes.apf", "Dicom/DICOMRecognitionCodeDefinition.apf" }, null, null);
      // A known private creator in this group resolves to element 0x10, and an unknown creator to
      // -1.
      Assert.Equal(0x10, dicom.GetReallocationElement(0x7053, 0x1000, "Zentevik PET Private Group"));
      Assert.Equal(-1, dicom.GetReallocationElement(0x7053, 0x1000, "Unknown Creator"));
      // A group without definitions: the element comes from the reservation's code string.
      Assert.Equal(0x12, dicom.GetReallocationElement(0x2005, 0x1000, "Zentevik MR Imaging DD 003"));
      // Calling the plain Init with another index on this already set-up dictionary throws
      // InitializationException.
      Assert.Throws<InitializationException>(() => ((IDICOMDataDictionaryModify)dicom).Init(null, "x.apf", false));
    }

    [Fact]
    public void DicomCodedConcepts()
    {
      DICOMCodedConcept concept = DICOMConcepts.KeyObjectDescription;
      // The concept's value, coding scheme designator and meaning are fixed properties of the
      // predefined instance.
      Assert.Equal("113012", concept.Value);
      Assert.Equal("DCM", concept.Designator);
      Assert.Equal("Key Object Description", concept.InvariantMeaning);
      // LookupCode hands back the predefined instance itself, and returns null for a code that is
      // not registered.
      Assert.Same(concept, DICOMCodeDictionaries.LookupCode("DCM", "01", "113012"));
      Assert.Null(DICOMCodeDictionaries.LookupCode("DCM", "01", "999999"));
      IDataObject code = concept.DataObject;
      Assert.Equal("Key Object Description", DAIUtil.GetStringValue(code, 0x00080104));
      // Building a concept from its own data object gives one equal to the original.
      Assert.Equal(concept, new DICOMCodedConcept(code));
    }

    [Fact]
    public void VerifierChecksAgainstPiim()
    {
      // A verifier from the DEFAULT broker, checking objects against the PIIM dictionary at the
      // attribute level.
      IDataObjectVerifier verifier = (IDataObjectVerifier)Broker.GetBroker("DEFAULT").CreateInstance("IDataObjectVerifier");
      verifier.DataDictionary = PublicDictionary.PIIMDictionary;
      verifier.DataObjectCheckLevel = 1;    // attributes too
      verifier.LogLevel = Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.ATTRIBUTE;
      IDataObject patient = DataItemsFactoryUtil.CreateDataObject("Patient", PublicDictionary.PIIMDictionary, null);
      DAIUtil.SetStringValue(patient, 0x00100010, "Doe^John");
      DAIUtil.SetStringValue(patient, 0x00100020, "ID1");
      DAIUtil.SetStringValue(patient, 0x00100030, "19700101");
      DAIUtil.SetStringValue(patient, 0x00100040, "F");
      // With the four attributes set to valid values, verification passes.
      Assert.True(verifier.VerifyDataObject(patient));
      // At attribute log level an unknown tag fails verification with its message.
      DAIUtil.SetStringValue(patient, 0x00191001, "unknown");
      ((DataObjectVerifier)verifier).ErrorMessagesToString = true;
      // ErrorMessagesToString makes the verifier keep its messages, so the unknown tag's text can
      // be checked.
      Assert.False(verifier.VerifyDataObject(patient));
      Assert.Contains("0019,1001", ((DataObjectVerifier)verifier).ErrorMessages);
      patient.RemoveTag(0x00191001);

      DAIUtil.SetStringValue(patient, 0x00100040, "X");
      List<IDataAttributeDefinition> invalid = new List<IDataAttributeDefinition>();
      // An invalid value for the sex attribute fails verification, and the overload with a list
      // collects that attribute's definition.
      Assert.False(verifier.VerifyDataObject(patient, invalid));
      Assert.Contains(invalid, d => d.Tag == 0x00100040);

      // Two values for the single-valued (type 2) patient sex (stored as a string array, which
      // is tolerated here): repair empties it.
      verifier.SetAcceptanceTolerance(false, true, false, false, false, false, false);
      patient.SetString(0x00100040, (int)DorlelioRepresentation.ISTRINGARRAY, 3, new string[] { "F", "M" });
      // Without repair, two values for a single-valued attribute fail even under the tolerance set
      // above.
      Assert.False(verifier.VerifyDataObject(patient));
      verifier.RepairInvalidDataObjects = true;
      Assert.True(verifier.VerifyDataObject(patient));
      Assert.Null(DAIUtil.GetStringValue(patient, 0x00100040));
      Assert.True(patient.HasAttribute(0x00100040));

      DAIUtil.SetStringValue(patient, 0x00191001, "unknown");
      ((DataObjectVerifier)verifier).FilterDataObject(patient);
      Assert.False(patient.HasAttribute(0x00191001));
      Assert.True(patient.HasAttribute(0x00100010));
    }
  }
}
