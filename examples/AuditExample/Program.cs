using System;
using System.IO;
using System.Threading;
using Zentevik.EvvaVex.Private.Base.Utilities.Audit;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.InformationModels.Audit;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

// Audits one user login: the audit trail sends it as a DICOM audit message over syslog to the
// audit repository of the shipped configuration, or keeps it in the local buffer while the
// repository is down.
class AuditExample
{
    const uint UserAuthenticatedObjectTag = 0x30016058;
    const uint ProtocolTag = 0x300110A9, HostTag = 0x300110B4, IPTag = 0x300110B5, PortTag = 0x300110B6, BufferDirTag = 0x300110B1;

    static int Main()
    {
        IAuditTrail trail = AuditTrailUtil.CreateAuditTrailComponent();
        if (!trail.IsAuditEnabled)
        {
            Console.WriteLine("Auditing is off: the configuration has no audit trail record.");
            return 1;
        }

        // The record: an "IHEYr4" object holding one user-authenticated object.
        IDataObjectFactory factory = (IDataObjectFactory)trail;
        IDataObject login = factory.CreateDataObject("UserAuthenticatedObject");
        DataItemsFactoryUtil.SetIString(login, UserAuthTrailAttributes.UserID, Environment.UserName);
        DataItemsFactoryUtil.SetIString(login, UserAuthTrailAttributes.UserActionCode, "Login");
        IDataObject record = factory.CreateDataObject("IHEYr4");
        record.SetDataObject(UserAuthenticatedObjectTag, (int)DorlelioRepresentation.IDATAOBJECT, -1, new[] { login });

        trail.Audit(record);

        // A record that met the repository down waits in the buffer; the read thread forwards
        // it as soon as the connection thread sees the repository.
        IDataObject config = AuditTrailUtil.AuditTrailConfig;
        string bufferDir = DAIUtil.GetStringValue(config, BufferDirTag);
        for (int i = 0; i < 30 && Buffered(bufferDir) > 0; i++)
        {
            Thread.Sleep(100);
        }
        string repository = AuditTrailUtil.GetStringValue(config, IPTag, AuditTrailUtil.GetStringValue(config, HostTag, "(none)"));
        string where = AuditTrailUtil.GetStringValue(config, ProtocolTag, "UDP") + " " + repository + ":"
            + AuditTrailUtil.GetIntValue(config, PortTag, DAIDictionaryUtil.ConfigDictionary, 514);
        int waiting = Buffered(bufferDir);
        if (waiting == 0)
        {
            Console.WriteLine("Audited the login of " + Environment.UserName + ": sent as syslog message over " + where + ".");
        }
        else
        {
            Console.WriteLine("Audited the login of " + Environment.UserName + ": the audit repository (" + where
                + ") is not reachable, so the record waits in the local buffer " + bufferDir
                + " (" + waiting + " file(s)) and goes out when the repository is back.");
        }
        return 0;
    }

    static int Buffered(string dir)
    {
        return Directory.Exists(dir) ? Directory.GetFiles(dir, "LB_*").Length : 0;
    }
}
