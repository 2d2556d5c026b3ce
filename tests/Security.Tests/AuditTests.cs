/*
 * Drives the audit component end to end. Each test points a fresh copy of the audit configuration
 * at a loopback UDP or TCP receiver, or at a port nobody listens on. It then builds IHEYr4 records
 * that each hold one event object, calls Audit, and parses what arrives as syslog-framed XML.
 * Configure rewrites static fields of AuditTrailUtil and AuditTrailComponent by reflection. Every
 * component made afterwards, even by a plain CreateAuditTrailComponent call, shares that set-up
 * until the next Configure. The tests therefore rely on xUnit running the tests of one class one
 * after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Audit;
using Zentevik.EvvaVex.Private.Base.Utilities.Audit;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.InformationModels.Audit;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

namespace Zentevik.EvvaVex.Tests
{
  /// <summary>
  /// The audit trail end to end: records through AuditTrailComponent (made by the Broker) to a
  /// syslog receiver on loopback. The component keeps its set-up in static fields, made once per
  /// process from the audit configuration record; each test gives it a copy of that record
  /// pointing at its own receiver and buffer directory and has the component set up again.
  /// </summary>
  public class AuditTests
  {
    /// <summary>
    /// Tags of the audit configuration fields that Configure overwrites in its copy of the record.
    /// </summary>
    private const uint ProtocolTag = 0x300110A9, PortTag = 0x300110B6, IPTag = 0x300110B5, BufferDirTag = 0x300110B1, AuditTypeTag = 0x300110B3, FacilityTag = 0x300110B2;
    /// <summary>
    /// Tags under which Record nests the event object in the IHEYr4 record; the tag used decides
    /// which event the component reports.
    /// </summary>
    private const uint UserAuthenticatedTag = 0x30016058, InstancesStoredTag = 0x30016051, ExportTag = 0x30016048;

    // <PRI>MMM dd HH:mm:ss host message; the message runs to the next such header (TCP has no framing).
    private static readonly Regex syslogLine = new Regex(@"<(\d+)>[A-Z][a-z]{2} [ \d]\d \d\d:\d\d:\d\d \S+ (.*?)(?=<\d+>[A-Z][a-z]{2} [ \d]\d \d\d:|$)", RegexOptions.Singleline);

    /// <summary>
    /// Points the audit configuration at the receiver and has the component set up again on its
    /// next construction.
    /// </summary>
    private static IAuditTrail Configure(string protocol, int port, string bufferDir, string auditType, int facility = 16)
    {
      // A copy of the shipped record, so the configuration other tests read stays as shipped.
      IDataObject config = DataItemsFactoryUtil.CopyDataObject(Factory.ConfigurationAccessLayer.AuditTrailConfiguration, DAIDictionaryUtil.ConfigDictionary, "DEFAULT");
      // The protocol, "UDP" or "TCP" in these tests, and the other fields go into the copy only;
      // the component reads them when it sets itself up.
      DataItemsFactoryUtil.SetIString(config, ProtocolTag, protocol);
      config.SetInt32(PortTag, (int)DorlelioRepresentation.IINT32, -1, new[] { port });
      DataItemsFactoryUtil.SetIString(config, IPTag, "127.0.0.1");
      DataItemsFactoryUtil.SetIString(config, BufferDirTag, bufferDir);
      DataItemsFactoryUtil.SetIString(config, AuditTypeTag, auditType);
      // The facility defaults to 16, which gives the syslog priority 16 * 8 + 6 = 134 that
      // ReceiveUdp checks.
      config.SetInt32(FacilityTag, (int)DorlelioRepresentation.IINT32, -1, new[] { facility });
      // Installing the copy as the cached configuration and marking it read keeps AuditTrailUtil
      // from loading the shipped record over it.
      typeof(AuditTrailUtil).GetField("auditTrailConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config);
      typeof(AuditTrailUtil).GetField("configRead", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
      Type component = typeof(AuditTrailComponent);
      // Clearing initialised makes the next constructed component run its set-up again with the
      // new configuration, as a restart would. Clearing centralAuditRepAvailable makes it start
      // out treating the repository as unreachable until its connection thread finds it.
      component.GetField("initialised", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
      component.GetField("centralAuditRepAvailable", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
      IAuditTrail trail = AuditTrailUtil.CreateAuditTrailComponent();
      // The type check ties the test to AuditTrailComponent, whose static fields were just reset.
      Assert.IsType<AuditTrailComponent>(trail);
      return trail;
    }

    private static string TempDir()
    {
      // A GUID in "N" form gives each call its own directory, so buffer files from one test never
      // reach another.
      string dir = Path.Combine(Path.GetTempPath(), "AuditTests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    private static int FreePort()
    {
      // Binding port 0 lets the operating system pick an unused port. The listener is stopped at
      // once so the port is free again, either for a receiver that never comes (records get
      // buffered) or for a TcpListener opened later.
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    private static IDataObject Record(IAuditTrail trail, uint objectTag, IDataObject iheObject)
    {
      // Every record the component accepts is an IHEYr4 object with the event object nested under
      // the event's tag; a bare event object throws, as AuditRejectsAnotherTypeAndOverlongMessages
      // shows.
      IDataObject record = ((IDataObjectFactory)trail).CreateDataObject("IHEYr4");
      record.SetDataObject(objectTag, (int)DorlelioRepresentation.IDATAOBJECT, -1, new[] { iheObject });
      return record;
    }

    private static IDataObject UserAuthenticated(IAuditTrail trail, string user, string action)
    {
      // The action code shapes the event: Login and Logout keep the user ID as given, while
      // Failure arrives as "Failure : u3" in the TCP test.
      IDataObject login = ((IDataObjectFactory)trail).CreateDataObject("UserAuthenticatedObject");
      DataItemsFactoryUtil.SetIString(login, UserAuthTrailAttributes.UserID, user);
      DataItemsFactoryUtil.SetIString(login, UserAuthTrailAttributes.UserActionCode, action);
      return Record(trail, UserAuthenticatedTag, login);
    }

    private static IDataObject InstancesStored(IAuditTrail trail)
    {
      IDataObjectFactory factory = (IDataObjectFactory)trail;
      IDataObject stored = factory.CreateDataObject("InstancesStoredObject");
      // One patient with two studies (the single-patient layout of instances transferred).
      IDataObject[] patients = new IDataObject[1];
      // With a single pass, patient 0 gets name Doe^Pat0, ID PID0 and studies 1.2.3.0.1 and
      // 1.2.3.0.2, which are the values the UDP and BSD tests look for.
      for (int i = 0; i < 1; i++)
      {
        patients[i] = factory.CreateDataObject("AuditPatient");
        DataItemsFactoryUtil.SetIString(patients[i], DeleteTrailAttributes.DeletedPatientName, "Doe^Pat" + i);
        DataItemsFactoryUtil.SetIString(patients[i], DeleteTrailAttributes.DeletedPatientUID, "PID" + i);
        patients[i].SetString(DeleteTrailAttributes.DeletedStudyUIDs, (int)DorlelioRepresentation.ISTRINGARRAY, -1, new[] { "1.2.3." + i + ".1", "1.2.3." + i + ".2" });
      }
      // The instances-stored object carries its patient list under the same DeleteTrailAttributes
      // tags a deletion uses.
      stored.SetDataObject(DeleteTrailAttributes.DeletedPatients, (int)DorlelioRepresentation.IDATAOBJECTARRAY, -1, patients);
      return Record(trail, InstancesStoredTag, stored);
    }

    private static XElement Xml(string message)
    {
      // Buffered records are kept one per line, so a message with a line break could not be read
      // back; Parse then fails the test on any malformed XML.
      Assert.DoesNotContain("\n", message);
      return XDocument.Parse(message).Root;
    }

    private static string ReceiveUdp(UdpClient receiver, int facility = 16)
    {
      IPEndPoint from = null;
      // Each UDP datagram holds one syslog message. Receive blocks for up to the 10-second
      // ReceiveTimeout the tests set, and throws a SocketException if nothing comes.
      System.Text.RegularExpressions.Match m = syslogLine.Match(Encoding.ASCII.GetString(receiver.Receive(ref from)));
      Assert.True(m.Success);
      // The priority is the facility times 8 plus severity 6 (informational): facility 16 gives
      // 134 and facility 17 gives 142.
      Assert.Equal((facility * 8 + 6).ToString(), m.Groups[1].Value);
      return m.Groups[2].Value;
    }

    /// <summary>Reads from the TCP connection until count syslog messages have come, in order.</summary>
    private static List<string> ReceiveTcp(NetworkStream stream, int count)
    {
      StringBuilder text = new StringBuilder();
      byte[] buffer = new byte[65536];
      // A 20-second limit bounds the loop while messages trickle in; a single Read can still block
      // until the socket's own ReceiveTimeout.
      DateTime until = DateTime.UtcNow.AddSeconds(20);
      List<string> messages = new List<string>();
      while (DateTime.UtcNow < until)
      {
        // The whole text is matched again each round, because a message can be split across reads;
        // the lazy group ends at the next header or at the end of the text.
        messages = syslogLine.Matches(text.ToString()).Select(m => m.Groups[2].Value).ToList();
        // Enough matches is not sufficient on its own, since the last one may be cut off mid-XML.
        // The loop also waits until the text ends with ">", as a complete XML message does.
        if (messages.Count >= count && text.ToString().EndsWith(">"))
        {
          break;
        }
        int n = stream.Read(buffer, 0, buffer.Length);
        // Zero bytes means the component closed the connection; whatever has been matched so far
        // is returned.
        if (n == 0)
        {
          break;
        }
        text.Append(Encoding.ASCII.GetString(buffer, 0, n));
      }
      return messages;
    }

    [Fact]
    public void AuditSendsDicomAuditMessagesOverUdp()
    {
      using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        receiver.Client.ReceiveTimeout = 10000;
        // The port the system chose for the receiver is read back and handed to Configure.
        IAuditTrail trail = Configure("UDP", ((IPEndPoint)receiver.Client.LocalEndPoint).Port, TempDir(), "ATNA");
        Assert.True(trail.IsAuditEnabled);
        // The connection thread finds the repository (ping) before the first record is sent.
        Thread.Sleep(500);

        trail.Audit(UserAuthenticated(trail, "alice", "Login"));
        XElement login = Xml(ReceiveUdp(receiver));
        // With audit type ATNA the message is a DICOM AuditMessage: action code "E", outcome 0,
        // and the event ID and type codes the component gives a login.
        Assert.Equal("AuditMessage", login.Name.LocalName);
        XElement eventId = login.Element("EventIdentification");
        Assert.Equal("E", (string)eventId.Attribute("EventActionCode"));
        Assert.Equal("0", (string)eventId.Attribute("EventOutcomeIndicator"));
        Assert.Equal("110114", (string)eventId.Element("EventID").Attribute("csd-code"));
        Assert.Equal("110122", (string)eventId.Element("EventTypeCode").Attribute("csd-code"));
        Assert.Equal("alice", (string)login.Element("ActiveParticipant").Attribute("UserID"));
        XElement source = login.Element("AuditSourceIdentification");
        // The audit source is this machine's host name, with a fixed enterprise site ID.
        Assert.Equal(Dns.GetHostName(), (string)source.Attribute("AuditSourceID"));
        Assert.Equal("EvvaVex", (string)source.Attribute("AuditEnterpriseSiteID"));

        trail.Audit(InstancesStored(trail));
        XElement stored = Xml(ReceiveUdp(receiver));
        Assert.Equal("110104", (string)stored.Element("EventIdentification").Element("EventID").Attribute("csd-code"));
        // The stored-instances message names two active participants, and one participant object
        // for each patient ID and each study UID.
        Assert.Equal(2, stored.Elements("ActiveParticipant").Count());
        List<string> objectIds = stored.Elements("ParticipantObjectIdentification").Select(p => (string)p.Attribute("ParticipantObjectID")).ToList();
        Assert.Contains("PID0", objectIds);
        Assert.Contains("1.2.3.0.1", objectIds);
        Assert.Contains("1.2.3.0.2", objectIds);
      }
    }

    [Fact]
    public void AuditUsesTheConfiguredFacilityInEveryComponent()
    {
      using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        receiver.Client.ReceiveTimeout = 10000;
        // Facility 17 replaces the default, so a priority of 142 proves the setting was used.
        IAuditTrail first = Configure("UDP", ((IPEndPoint)receiver.Client.LocalEndPoint).Port, TempDir(), "ATNA", 17);
        Thread.Sleep(500);
        first.Audit(UserAuthenticated(first, "first", "Login"));
        Assert.Equal("first", (string)Xml(ReceiveUdp(receiver, 17)).Element("ActiveParticipant").Attribute("UserID"));
        // A component made after the set-up (as each job's performer makes one).
        IAuditTrail later = AuditTrailUtil.CreateAuditTrailComponent();
        // No Configure precedes this component, yet it still sends with facility 17 because the
        // set-up lives in static fields.
        later.Audit(UserAuthenticated(later, "later", "Login"));
        Assert.Equal("later", (string)Xml(ReceiveUdp(receiver, 17)).Element("ActiveParticipant").Attribute("UserID"));
      }
    }

    [Fact]
    public void AuditListsEachPatientsOwnStudiesOnly()
    {
      using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        receiver.Client.ReceiveTimeout = 10000;
        IAuditTrail trail = Configure("UDP", ((IPEndPoint)receiver.Client.LocalEndPoint).Port, TempDir(), "ATNA");
        IDataObjectFactory factory = (IDataObjectFactory)trail;
        Thread.Sleep(500);
        // Two patients, the second without studies: an export (one row per patient) and
        // instances transferred (the single-patient layout).
        foreach (string type in new[] { "ExportObject", "InstancesStoredObject" })
        {
          // patients[1] has an ID but no DeletedStudyUIDs, the case where one patient's studies
          // could end up listed under another.
          IDataObject[] patients = { factory.CreateDataObject("AuditPatient"), factory.CreateDataObject("AuditPatient") };
          DataItemsFactoryUtil.SetIString(patients[0], DeleteTrailAttributes.DeletedPatientUID, "PID0");
          patients[0].SetString(DeleteTrailAttributes.DeletedStudyUIDs, (int)DorlelioRepresentation.ISTRINGARRAY, -1, new[] { "1.2.3.1", "1.2.3.2" });
          DataItemsFactoryUtil.SetIString(patients[1], DeleteTrailAttributes.DeletedPatientUID, "PID1");
          IDataObject trailObject = factory.CreateDataObject(type);
          trailObject.SetDataObject(DeleteTrailAttributes.DeletedPatients, (int)DorlelioRepresentation.IDATAOBJECTARRAY, -1, patients);
          // The tag the object sits under in the IHEYr4 record picks the event: ExportTag for the
          // export, InstancesStoredTag otherwise.
          trail.Audit(Record(trail, type == "ExportObject" ? ExportTag : InstancesStoredTag, trailObject));
          List<string> objectIds = Xml(ReceiveUdp(receiver)).Elements("ParticipantObjectIdentification").Select(p => (string)p.Attribute("ParticipantObjectID")).ToList();
          // Only the first patient's two study UIDs, in order, may appear. The filter drops
          // patient IDs and entries without an ID, so a repeated UID, or one listed again for
          // PID1, would change the sequence.
          Assert.Equal(new[] { "1.2.3.1", "1.2.3.2" }, objectIds.Where(id => id != null && id.StartsWith("1.2.3.")));
        }
      }
    }

    [Fact]
    public void AuditSendsOverTcpAndBuffersWhileTheRepositoryIsDown()
    {
      // Nothing listens on this port, so the component cannot connect and has to buffer.
      int port = FreePort();
      string bufferDir = TempDir();
      IAuditTrail trail = Configure("TCP", port, bufferDir, "ATNA");
      Thread.Sleep(500);

      // Nobody listens: the records go to the local buffer, one per line, facility appended.
      trail.Audit(UserAuthenticated(trail, "u1", "Login"));
      trail.Audit(UserAuthenticated(trail, "u2", "Logout"));
      Thread.Sleep(50);   // a new file: its creation time gives the files' order
      trail.Audit(UserAuthenticated(trail, "u3", "Failure"));
      // Buffer files match LB_*.TMP in the configured directory.
      string[] files = Directory.GetFiles(bufferDir, "LB_*.TMP");
      Assert.NotEmpty(files);
      // A file is closed after two records (Security.settings), so the first one can be read.
      Assert.Equal(2, files.Length);
      // (The file still being written is locked.)
      string[] lines = files.SelectMany(f => { try { return File.ReadAllLines(f); } catch (IOException) { return new string[0]; } }).ToArray();
      // Only the closed file can be read, giving u1 and u2; u3 sits in the locked second file.
      Assert.Equal(2, lines.Length);
      // Each buffered line is the XML message with the facility, here 16, appended after its
      // closing ">".
      Assert.All(lines, l => Assert.EndsWith(">16", l));
      // Five more records fill four files, which the component set up again (a restart) finds.
      for (int i = 4; i <= 8; i++)
      {
        // The sleeps come before u5 and u7, so each pair starts a new file with a later creation
        // time. u3 and u4 fill the second file, then u5 and u6 the third and u7 and u8 the fourth.
        if (i % 2 == 1) Thread.Sleep(50);
        trail.Audit(UserAuthenticated(trail, "u" + i, "Login"));
      }
      // Setting the component up again over the same directory acts as a restart; the new
      // component must pick up the four files left behind.
      trail = Configure("TCP", port, bufferDir, "ATNA");

      // The repository comes back: the connection thread sees it, the read thread forwards the
      // buffered records once, in order, and removes the files; new records go straight out.
      TcpListener listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      try
      {
        // AcceptTcpClient blocks until the component's connection thread connects to the now-open
        // port.
        using (TcpClient accepted = listener.AcceptTcpClient())
        {
          accepted.ReceiveTimeout = 20000;
          NetworkStream stream = accepted.GetStream();
          List<string> forwarded = ReceiveTcp(stream, 8);
          // Records arrive in file-creation order, and within a file in write order; u3's user ID
          // reads "Failure : u3" because its action was Failure.
          Assert.Equal(new[] { "u1", "u2", "Failure : u3", "u4", "u5", "u6", "u7", "u8" }, forwarded.Select(m => (string)Xml(m).Element("ActiveParticipant").Attribute("UserID")));
          // Polls up to 50 times at 100 ms, five seconds in all, for the read thread to delete the
          // forwarded files.
          for (int i = 0; i < 50 && Directory.GetFiles(bufferDir, "LB_*").Length > 0; i++)
          {
            Thread.Sleep(100);
          }
          Assert.Empty(Directory.GetFiles(bufferDir, "LB_*"));

          // With the repository reachable and the buffer empty, a new record goes out on the same
          // connection instead of into a file.
          trail.Audit(UserAuthenticated(trail, "u9", "Login"));
          string direct = ReceiveTcp(stream, 1).Single();
          Assert.Equal("u9", (string)Xml(direct).Element("ActiveParticipant").Attribute("UserID"));
        }
      }
      finally
      {
        listener.Stop();
      }
    }

    [Fact]
    public void AuditTypeBsdSendsIheYear4Messages()
    {
      using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        receiver.Client.ReceiveTimeout = 10000;
        // Audit type BSD makes the component send IHE Year 4 XML instead of a DICOM AuditMessage.
        IAuditTrail trail = Configure("UDP", ((IPEndPoint)receiver.Client.LocalEndPoint).Port, TempDir(), "BSD");
        Thread.Sleep(500);

        trail.Audit(UserAuthenticated(trail, "bob", "Create"));
        XElement login = Xml(ReceiveUdp(receiver));
        // The root is the IHEYr4 record itself, with the user name and action as child elements
        // and the host name beside them.
        Assert.Equal("IHEYr4", login.Name.LocalName);
        XElement user = login.Element("UserAuthenticated");
        Assert.Equal("bob", (string)user.Element("LocalUsername"));
        Assert.Equal("Create", (string)user.Element("Action"));
        Assert.Equal(Dns.GetHostName(), (string)login.Element("Host"));

        trail.Audit(InstancesStored(trail));
        XElement stored = Xml(ReceiveUdp(receiver)).Element("InstancesStored");
        // The patient ID sits under InstanceActionDescription/Patient/PatientID.
        Assert.Equal("PID0", (string)stored.Element("InstanceActionDescription").Element("Patient").Element("PatientID"));
      }
    }

    [Fact]
    public void AuditDictionaryAndObjects()
    {
      // No Configure is needed: the dictionary and data objects are checked without sending
      // anything.
      IDataDictionary dictionary = new AuditDataDictionaryFactory().Dictionary;
      Assert.NotNull(dictionary);
      // The factory's dictionary is the same instance DAIDictionaryUtil hands out as the audit
      // dictionary.
      Assert.Same(dictionary, DAIDictionaryUtil.AuditDictionary);
      Assert.Equal("Audit", dictionary.DataDictionaryIdModality);
      Assert.NotNull(dictionary.GetObjectTypeDefinition("IHEYr4"));
      // Each listed tag must hold a single nested object whose type has an entry in the IHE Year 4
      // to ATNA map, so every event an IHEYr4 record can carry maps to a message.
      foreach (uint tag in BasicSecurityObjectToTagMap.IheObjTagList)
      {
        IDataAttributeDefinition definition = dictionary[tag];
        Assert.Equal((int)DorlelioRepresentation.IDATAOBJECT, definition.Representation);
        string nested = ((IDataObjectTypeDefinition)definition.NestedObjectTypeDefinitions[0]).Name;
        Assert.True(BasicSecurityTypeToATNAMsgType.IheYr4ToATNAMsgMap.ContainsKey(nested), nested);
      }

      // Even when constructed directly, the component serves the audit dictionary, creates typed
      // objects and has an IHEYr4 object as its context.
      AuditTrailComponent trail = new AuditTrailComponent();
      Assert.Same(dictionary, trail.Dictionary);
      Assert.Equal("Zentevik", trail.DataDictionaryIdIssuer);
      Assert.Equal("UserAuthenticatedObject", trail.CreateDataObject("UserAuthenticatedObject").Type);
      Assert.Equal("IHEYr4", ((IDataObject)trail.Context).Type);
    }

    [Fact]
    public void AuditRejectsAnotherTypeAndOverlongMessages()
    {
      // Nobody listens on the port; both calls below are expected to throw from Audit itself.
      IAuditTrail trail = Configure("UDP", FreePort(), TempDir(), "ATNA");
      IDataObject other = ((IDataObjectFactory)trail).CreateDataObject("UserAuthenticatedObject");
      // A UserAuthenticatedObject passed without its IHEYr4 wrapper is refused.
      Assert.Contains("invalid", Assert.Throws<InConstraintException>(() => trail.Audit(other)).Message);

      // A 40,000-character user name pushes the message past the 32 KB limit named in the
      // exception.
      IDataObject overlong = UserAuthenticated(trail, new string('x', 40000), "Login");
      Assert.Contains("exceeds 32KB", Assert.Throws<InConstraintException>(() => trail.Audit(overlong)).Message);
    }
  }
}
