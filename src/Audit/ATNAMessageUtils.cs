using System;
using System.Diagnostics;
using System.Net;
using System.Xml.Serialization;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Audit;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.InformationModels.Audit;

namespace Zentevik.EvvaVex.Private.Base.Audit
{
    /// <summary>
    /// Class for ATNA Message Audit Utilities
    /// </summary>
    public class ATNAMessageUtils 
    {
        /// <summary>
        /// Evaluate the user value to see if it is null or empty.  If it is, use the windows user name.
        /// </summary>
        /// <param name="auditTrailRecord"></param>
        /// <returns></returns>
        static public string GetUserID(IDataObject auditTrailRecord, bool isSource, uint tag)
        {
            string userID = "";
            IDataObject auditTrailRecType = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);

            IDataObject aDO = null;
            if ((String.Compare(auditTrailRecType.Type, "Export", true) != 0) && (String.Compare(auditTrailRecType.Type, "Import", true) != 0))
            {
                // This covers IPT for both source and destination and also covers
                // DICOM Export for the source only
                aDO = DAIUtil.FindFirstTagInNestedDataObjects(auditTrailRecord, 0x30016012u);
                userID = DAIUtil.GetStringValue(aDO, 0x30016012u);
            }
            else
            {
                // DICOM Store Destination or DICOM Export destinaton
                IDataObject userText = DAIUtil.FindFirstTagInNestedDataObjects(auditTrailRecType, 0x30016031u);
                if (userText == null)
                {
                    // These cover IPT for both source and destination and also covers
                    // DICOM Export for the source only
                    aDO = DAIUtil.FindFirstTagInNestedDataObjects(auditTrailRecord, 0x30016012u);
                    userID = DAIUtil.GetStringValue(aDO, 0x30016012u);
                }
                else
                {
                    userID = DAIUtil.GetStringValue(userText, 0x30016032u);
                }             
            }
                       
            // The fallback is the account running this process, so the audit always names some
            // user even when the record carries none.
            if (string.IsNullOrEmpty(userID)) // get user identification
            {
                userID = Environment.UserName;
            }

            return userID;
        }

        static public string GetAlternateUserID(IDataObject auditTrailRecord, bool isSource, bool isProcess, uint tag)
        {
            string userID = "";
            IDataObject auditTrailRecType = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);

            if (!isSource)
            {
                if (!auditTrailRecType.Type.Equals("Export", StringComparison.InvariantCultureIgnoreCase) &&
                    !auditTrailRecType.Type.Equals("Import", StringComparison.InvariantCultureIgnoreCase))
                {
                    // This covers the IPT transaction also and DICOM Export
                    IDataObject recordType = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
                    IDataObject netAccessPointType = DAIUtil.GetDataObjectValue(recordType, 0x30016005u);
                    if (netAccessPointType != null)
                    {
                        // The AE title is prefixed with "AETITLE=", so an alternate user id built
                        // from it cannot be mistaken for a user@domain value.
                        userID = "AETITLE=" + DAIUtil.GetStringValue(netAccessPointType, 0x30016001u);
                    }
                }
                else
                {
                    // DICOM Retrieve destiantion
                    IDataObject netAccessPointType = DAIUtil.GetDataObjectValue(auditTrailRecType, 0x30016033u);
                    if (netAccessPointType != null)
                    {
                        userID = "AETITLE=" + DAIUtil.GetStringValue(netAccessPointType, 0x30016001u);
                    }
                }
                // If the record gives no AE title for the destination, the locally configured
                // DICOM AE title is used instead.
                if (string.IsNullOrEmpty(userID))
                {
                    ConfigurationAccessLayer cfg = Factory.ConfigurationAccessLayer;
                    IDataObject dicomServAEN = cfg.LocalDICOMNetworkRepository;
                    userID = "AETITLE=" + DAIUtil.GetStringValue(dicomServAEN, 0x30011028u);
                }
            }
            else if (isProcess)
            {
                ConfigurationAccessLayer cfg = Factory.ConfigurationAccessLayer;
                IDataObject dicomServAEN = cfg.LocalDICOMNetworkRepository;
                userID = "AETITLE=" + DAIUtil.GetStringValue(dicomServAEN, 0x30011028u);
            }

            // Source entries that are not processes end up here, as user@domain, where GetUserID
            // has already fallen back to the Windows user name, e.g. "jdoe@CORP".
            if (string.IsNullOrEmpty(userID))
            {
                string tmpDomain = "";
                tmpDomain = Environment.UserDomainName;
                userID = GetUserID(auditTrailRecord, isSource, tag) + "@" + tmpDomain;
            }

            return userID;
        }

        static public string GetUserIDAtDomain(IDataObject auditTrailRecord)
        {
            // get the logged on machine's domain
            string domain = Environment.UserDomainName;
            // This joins the host name, not a user name, with the domain; if the record has no
            // host, the result is like "MACHINE@DOMAIN".
            string tmpUserName = GetHostName(auditTrailRecord)+ "@" + domain;
            return tmpUserName;
        }

        static public string GetHostName(IDataObject auditTrailRecord, bool isSource, uint tag)
        {
            string userName = "";
            if (isSource)
            {
                // For the source, the host comes from the record itself, and the local machine
                // name is only a fallback.
                userName = DAIUtil.GetStringValue(auditTrailRecord, 0x30016038u);

                if (string.IsNullOrEmpty(userName)) // get machine identification
                {
                    userName = Environment.MachineName;
                }
            }
            else
            {
                IDataObject auditTrailRecType = null;
                auditTrailRecType = DAIUtil.GetDataObjectValue(auditTrailRecord, tag);
                IDataObject netAccessPointType = DAIUtil.GetDataObjectValue(auditTrailRecType, 0x30016005u);

                // For a destination without a network access point the result stays empty, because
                // no machine-name fallback applies here.
                if (netAccessPointType != null)
                {
                    userName = DAIUtil.GetStringValue(netAccessPointType, 0x30016002u);
                }
            }

            return userName;
        }

        static public string GetHostName(IDataObject auditTrailRecord)
        {
            string tmpUserName = DAIUtil.GetStringValue(auditTrailRecord, 0x30016038u);

            if (string.IsNullOrEmpty(tmpUserName))
            {
                tmpUserName = Environment.MachineName;
            }

            return tmpUserName;
        }

        static public string GetProcessID()
        {
            string processID = "";
            char[] trimChar = { ' ' };
            Process currProcess = Process.GetCurrentProcess();
            int tmpProcedID = currProcess.Id;
            // The "{0,-6:}" format left-pads the id to six characters, and TrimEnd strips that
            // padding again, so the result is the plain decimal id: for example 4242 becomes "4242
            // " and then "4242".
            processID = String.Format("{0,-6:}", tmpProcedID);
            return processID.TrimEnd(trimChar);
        }

        /// <summary>
        /// ParseMediaIdForIPAddress
        /// This function searches the mediaID string for an IPAddress delimited by the '#' chacter
        /// and if found, sets the active participate's Network Access Point ID with the IP address.
        /// </summary>
        /// <param name="mediaID">The source Media ID.</param>
        /// <param name="activeParticipant">The ActiveParticipantType object to modify </param>
        /// <returns>True if an Ip address is found and set as the entityID, otherwise, false.</returns>
        static public bool ParseMediaIdForIPAddress(string mediaID, ref AuditMessageActiveParticipant activeParticipant)
        {
            bool returnValue = false;

            // A '#' at index 0 is rejected as well as a missing one, so the part before the '#' is
            // never empty.
            if (mediaID.IndexOf('#') > 0)
            {
                string[] mediaIdList = mediaID.Split(new string[] { "#" }, StringSplitOptions.None);
                if (mediaIdList.Length == 2)
                {
                    IPAddress ipAddress = null;
                    if (IPAddress.TryParse(mediaIdList[0], out ipAddress))
                    {
                        activeParticipant.NetworkAccessPointTypeCodeSpecified = true;
                        activeParticipant.NetworkAccessPointID = mediaIdList[0];
                        // The type code is set only together with the Specified flag, so the
                        // serialized participant carries the code only when an address was found.
                        activeParticipant.NetworkAccessPointTypeCode = 2; //IP (N=2, DNS=1), see DICOM PartE C 7.3.1.2.2
                        returnValue = true;
                    }
                }
            }

            // On any failure both fields are reset, so a participant reused across calls never
            // keeps an address from an earlier media id.
            if (!returnValue)
            {
                activeParticipant.NetworkAccessPointTypeCodeSpecified = false;
                activeParticipant.NetworkAccessPointID = null;
            }

            return returnValue;
        }

    }
}
