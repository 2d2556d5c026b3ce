/*
 * Buffers audit records in local files while the central repository is unreachable, and forwards
 * them through a syslog client once it is marked available. StoreAuditTrailRecord appends each
 * record, with its facility number, as a UTF-8 line to the current file and rolls to a new file
 * after a configured count; each new file name is appended to a FIFO list. A background ReadThread
 * waits on lockObject until CentralRepStatus is set true, then opens the oldest listed file, sends
 * its lines, deletes it and drops it from the list. lockObject guards the status flag, the file
 * list, the counter and the current handle, and PulseAll on it wakes the reader.
 */
using System;
using System.Collections;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.SysLog;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using System.Globalization;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;
using Zentevik.EvvaVex.Public.Exceptions;
using System.IO;
using Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Zentevik.EvvaVex.Private.Base.Audit
{
    public class LocalBufferAdministration : IDisposable
    {
        private const string localBufferFilePrefix = "LB_";
        /// <summary>
        /// Read once per process from the "AuditTrailComponent" configuration section, defaulting
        /// to 1000. WriteToLocalBuffer rolls over only when its counter equals this value exactly,
        /// and that counter starts at 1 after the first write, so a value below 1 means no rollover
        /// ever happens.
        /// </summary>
        private static readonly int maxAuditRecordsPerFile = Wall.RootGetInt("AuditTrailComponent", "AuditRecordsPerFile", 1000);
        /// <summary>
        /// Serves both for mutual exclusion and as the Wait/PulseAll channel between writers,
        /// CentralRepStatus, Dispose and the reader thread.
        /// </summary>
        private Object lockObject = new Object();
        /// <summary>
        /// The loop condition of ReadThread.Run. It is cleared only by Dispose(true) under
        /// lockObject, which then pulses so that a waiting reader rechecks it and exits.
        /// </summary>
        private bool readThreadActive = true;
        /// <summary>
        /// Changed through CentralRepStatus, including by the reader itself when a send fails. True
        /// makes the reader drain files; false makes it wait while records pile up in files.
        /// </summary>
        private bool centralAuditRepAvailable;
        /// <summary>
        /// Queue of buffer file paths. Index 0 is the file the reader drains. Files found at
        /// start-up come first in creation order, and NextLocalBufferHandle appends each newly
        /// created file.
        /// </summary>
        private System.Collections.ArrayList localBufferFileNames;
        /// <summary>
        /// The file currently being written. A null or closed handle makes the next write create
        /// and open a new file.
        /// </summary>
        private SafeFileHandle currentFileHandle;
        /// <summary>
        /// Records written since the last rollover. It is reset to 0 at rollover, and also by the
        /// reader when it empties the file list.
        /// </summary>
        private int numOfRecordsStored;
        private ISyslog syslogClient;
        private string dirPath;
        private ReadThread readThread;

        /// <summary>
        /// Leftover buffer files in dir are queued before the reader starts, so records from an
        /// earlier run are sent ahead of new ones. The directory is created if it is missing. The
        /// reader starts idle, because centralAuditRepAvailable stays false until CentralRepStatus
        /// is set.
        /// </summary>
        public LocalBufferAdministration(string dir, ISyslog syslogClnt)
        {
            dirPath = dir;
            this.syslogClient = syslogClnt;
            InitLocalBufferFileNames();
            if (readThread == null)
            {
                readThread = new ReadThread(this);
                readThread.Start();
            }
        }
        /// <summary>
        /// Background drain loop. Across passes it keeps the open handle, the current file and a
        /// line that failed to send, so that a later pass resumes exactly where the previous one
        /// stopped.
        /// </summary>
        public class ReadThread
        {
            private LocalBufferAdministration localBufferAdministration;
            private System.Threading.Thread localBufferReadThread;
            private SafeFileHandle fileHandle;
            private bool endOfFile;
            /// <summary>
            /// A line that was read but not delivered. It is used before reading any further bytes,
            /// so it is the first line retried once the repository is available again.
            /// </summary>
            private byte[] pendingLine;

            public ReadThread(LocalBufferAdministration localBufferAdministration)
            {
                this.localBufferAdministration = localBufferAdministration;
                localBufferReadThread = ThreadUtil.CreateThread(new System.Threading.ThreadStart(Run));
                localBufferReadThread.Name = "ReadThread";
                // A background thread, so it does not keep the process alive at exit.
                localBufferReadThread.IsBackground = true;
            }

            public void Start()
            {
                localBufferReadThread.Start();
            }

            /// <summary>
            /// Each pass reads the status flag under the lock, then either waits for a pulse or
            /// drains. While draining it opens the oldest file, sends lines until ReadLine returns
            /// null, then closes and deletes the file and removes list entry 0. If a send fails,
            /// the status is set false, the line is kept and the inner loop breaks. The handle
            /// stays open, so the next available period continues mid-file.
            /// </summary>
            public virtual void Run()
            {
                FileInfo file = null;

                while (localBufferAdministration.readThreadActive)
                {
                    bool status = false;
                    lock (localBufferAdministration.lockObject)
                    {
                        if (localBufferAdministration.centralAuditRepAvailable)
                            status = true;
                    }

                    if (status)
                    {
                        localBufferReadThread.Priority = System.Threading.ThreadPriority.Lowest;
                        if (fileHandle == null)
                        {
                            string fileName = null;
                            fileHandle = localBufferAdministration.GetLocalBufferFileHandle(out fileName);
                            // No file could be opened. The thread waits until CentralRepStatus or
                            // Dispose pulses lockObject; new writes alone do not wake it.
                            if (fileHandle == null || fileHandle.IsClosed)
                            {
                                try
                                {
                                    lock (localBufferAdministration.lockObject) { System.Threading.Monitor.Wait(localBufferAdministration.lockObject); }
                                }
                                catch (System.Threading.ThreadInterruptedException e)
                                {
                                    Log.LogWarning(LogEvent.readThread, "Interrupted Exception Received by Read Thread " + e.Message, e);
                                }
                                continue;
                            }
                            if (fileName != null)
                            {
                                file = new FileInfo(fileName);
                                endOfFile = false;
                            }
                        }
                        // file is the FileInfo captured when the handle was opened. It carries
                        // over between passes while the same handle stays open.
                        if (LogEvent.readThread.isOn)
                        {
                            Log.LogInfo(LogEvent.readThread, "Flushing Audit Records from file " + file.Name);
                        }
                        try
                        {
                            while (!endOfFile)
                            {
                                // ReadLine returns null when no bytes come before the next newline
                                // or the end of the stream. Either case ends this file.
                                byte[] lineStream = pendingLine ?? LocalBufferFile.ReadLine(fileHandle);
                                pendingLine = null;

                                if (lineStream == null)
                                {
                                    endOfFile = true;
                                    LocalBufferFile.CloseLocalBufferFile(fileHandle);
                                    fileHandle = null;
                                    // The delete runs after the close because the file was opened
                                    // with FileShare.None.
                                    if (File.Exists(file.FullName))
                                    {
                                        File.Delete(file.FullName);
                                    }
                                    // Drops the just-deleted file from the front of the queue.
                                    // This runs under lockObject as the writer may be
                                    // appending to the same list.
                                    lock (localBufferAdministration.lockObject)
                                    {
                                        localBufferAdministration.localBufferFileNames.RemoveAt(0);
                                        if (localBufferAdministration.localBufferFileNames.Count == 0)
                                            localBufferAdministration.numOfRecordsStored = 0;
                                    }
                                }
                                else
                                {
                                    // The bytes are decoded as UTF-8, matching WriteLine. ReadLine
                                    // has already removed the '\n' and any '\r'.
                                    UTF8Encoding encodingScheme = new UTF8Encoding();
                                    string syslogMessage = encodingScheme.GetString(lineStream);
                                    lock (localBufferAdministration.lockObject)
                                    {
                                        // Checked again under the lock, because CentralRepStatus
                                        // may have gone false since the check at the top of the
                                        // loop.
                                        if (localBufferAdministration.centralAuditRepAvailable)
                                        {
                                            bool flushStatus = localBufferAdministration.SendAuditRecord(syslogMessage);
                                            if (!flushStatus)
                                            {
                                                // Re-enters the setter, and thus lockObject, which
                                                // this thread already holds; Monitor allows that.
                                                // The setter pulses, and the next outer pass sees
                                                // false and waits.
                                                localBufferAdministration.CentralRepStatus = flushStatus;
                                                pendingLine = lineStream;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (IOException e)
                        {
                            localBufferAdministration.localBufferFileNames.RemoveAt(0);
                            Log.LogWarning(LogEvent.readThread, "IOException Received while Flushing the Audit Trail Records from File " + PatientAnonymization.AnonymizePatientInfoForDeployment(file.Name + e.Message), e);
                        }
                        catch (System.Security.SecurityException  e)
                        {
                            localBufferAdministration.localBufferFileNames.RemoveAt(0);
                            Log.LogWarning(LogEvent.readThread, "SecurityException while Deleting the File " + file.Name + " " + e.Message, e);
                        }
                        catch (Exception e)
                        {
                            Log.LogWarning(LogEvent.readThread, "UnExpected Exception Received by Read Thread. " + e.Message, e);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Both flags are checked again inside the same lock as the Wait. A
                            // status change or Dispose that happened after the earlier check is
                            // therefore not slept through.
                            lock (localBufferAdministration.lockObject) { if (!localBufferAdministration.centralAuditRepAvailable && localBufferAdministration.readThreadActive) System.Threading.Monitor.Wait(localBufferAdministration.lockObject); }
                        }
                        catch (System.Threading.ThreadInterruptedException e)
                        {
                            Log.LogWarning(LogEvent.readThread, "Interrupted Exception Received by Read Thread " + e.Message, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the central audit repository status.
        /// </summary>
        /// <value> status of the central repository. </value>
        /// <remarks> true or false. true if the repository available, false if not available.
        /// The value true indicates to start flushing the audit records stored in the local buffer file;
        /// the value false indicates to start storing the audit records in the  local buffer file.   </remarks>
        virtual public bool CentralRepStatus
        {
            // Runs under lockObject. Setting true closes the writer's open file, so the reader can
            // open it despite FileShare.None, and the next write starts a new file. The closed
            // file stays in the list and is drained. PulseAll wakes the reader for both true and
            // false.
            set
            {
                System.Object temp;
                System.Threading.Monitor.Enter(temp = lockObject);
                try
                {
                    centralAuditRepAvailable = value;
                    if (centralAuditRepAvailable && currentFileHandle != null && !currentFileHandle.IsClosed)
                    {
                        try
                        {
                            LocalBufferFile.CloseLocalBufferFile(currentFileHandle);
                        }
                        catch (IOException e)
                        {
                            Log.LogWarning(LogEvent.localBuffer, "Failed to Close the Local Buffer File..", e);
                        }
                        finally
                        {
                            currentFileHandle.Close();
                        }
                    }
                    System.Threading.Monitor.PulseAll(lockObject);
                }
                finally
                {
                    System.Threading.Monitor.Exit(temp);
                }
            }
        }

        /// <summary>
        /// This method stores the audit trail record into the local buffer.
        /// </summary>
        /// <param name="auditRecord"> the actual record that needs to be stored in the file as string.</param>
        public virtual void StoreAuditTrailRecord(string auditRecord, int facility)
        {
            // The instance lock serializes callers of this method; WriteToLocalBuffer also takes
            // lockObject. A null record is ignored without any message.
            lock (this)
            {
                if (auditRecord != null)
                {
                    if (LogEvent.localBuffer.isOn)
                    {
                        Log.LogInfo(LogEvent.localBuffer, "Writing the Audit Trail Record into the Local buffer");
                    }
                    // The facility number is appended directly after the record text.
                    // SendAuditRecord later splits off the trailing digits. For example,
                    // "...>msg" with facility 13 is stored as "...>msg13".
                    WriteToLocalBuffer(auditRecord + facility);
                }
            }
        }

        /// <summary>
        /// The finalizer takes the branch that stops the reader, closes the current file, pulses
        /// and closes the syslog client.
        /// </summary>
        ~LocalBufferAdministration()
        {
            Dispose(true);
        }

        /// <summary>
        /// The public Dispose takes the branch that only flushes an open current file. The reader
        /// thread and the syslog client are left running.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// false flushes the current file; true stops the reader loop, closes the current file,
        /// wakes any waiter and closes the syslog client, all under lockObject.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                if (currentFileHandle != null && !currentFileHandle.IsClosed)
                {
                    LocalBufferFile.FlushLocalBufferFile(currentFileHandle);
                }
            }
            else
            {
                lock (lockObject)
                {
                    readThreadActive = false;

                    if (currentFileHandle != null && !currentFileHandle.IsClosed)
                        LocalBufferFile.CloseLocalBufferFile(currentFileHandle);

                    System.Threading.Monitor.PulseAll(lockObject);
                    if (syslogClient != null)
                    {
                        syslogClient.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the Local Buffer files from the directory the file exists.
        /// </summary>
        private void InitLocalBufferFileNames()
        {
            // The list is created only once, so GetLocalBufferFileHandle can call this again to
            // refill the same list when it has emptied.
            if (localBufferFileNames == null)
                localBufferFileNames = new System.Collections.ArrayList();
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            // Directory.GetFiles gives no ordering guarantee, so the files found at start-up are
            // sorted to be drained oldest first.
            string[] existingFiles = Directory.GetFiles(dirPath, "LB_*");
            if (existingFiles != null)
            {
                Array.Sort(existingFiles, (left, right) => File.GetCreationTimeUtc(left).CompareTo(File.GetCreationTimeUtc(right)));
                CollectionsUtil.AddAll(localBufferFileNames, existingFiles);
            }
        }

        /// <summary>
        /// Opens a file when none is open, writes the record with a '\n' and flushes at once, so
        /// every stored record reaches the disk. An IOException is logged and rethrown as
        /// NotEnoughResourcesException, and the counter is not increased. Example with a limit of
        /// 1000: the 1000th write closes the file and resets the counter, and the 1001st write
        /// creates a new file.
        /// </summary>
        private void WriteToLocalBuffer(string auditRecord)
        {
            lock (lockObject)
            {
                if (currentFileHandle == null || currentFileHandle.IsClosed)
                {
                    // The getter creates a new uniquely named file, opens it and appends its path
                    // to localBufferFileNames.
                    currentFileHandle = NextLocalBufferHandle;
                }
                try
                {
                    LocalBufferFile.WriteLine(currentFileHandle, auditRecord + "\n");
                    LocalBufferFile.FlushLocalBufferFile(currentFileHandle);
                }
                catch (IOException e)
                {
                    string message = "IOException while writing to the LocalBuffer " + PatientAnonymization.AnonymizePatientInfoForDeployment(e.Message);
                    Log.LogNonRecoverableError(LogEvent.localBuffer, message, e);
                    throw new NotEnoughResourcesException(message, e);
                }
                numOfRecordsStored++;
                if (numOfRecordsStored == maxAuditRecordsPerFile)
                {
                    try
                    {
                        LocalBufferFile.CloseLocalBufferFile(currentFileHandle);
                    }
                        
                    catch (IOException e)
                    {
                        string msg = "Failed to Close the Local Buffer File.." + PatientAnonymization.AnonymizePatientInfoForDeployment(e.Message);
                        Log.LogWarning(LogEvent.localBuffer, msg, e);
                    }
                    finally
                    {
                        currentFileHandle.Close();
                        numOfRecordsStored = 0;
                    }


                }
            }
        }

        /// <summary>
        /// Splits the trailing digits off as the facility. For example, "...&gt;msg13" becomes
        /// facility 13 and message "...&gt;msg". With no trailing digits the digit string is empty,
        /// Int32.Parse throws FormatException, a warning is logged and facility stays 16. Returns
        /// true only when the client exists, reports IsAlive and Log does not throw; false makes
        /// the reader keep the line for a retry.
        /// </summary>
        private bool SendAuditRecord(string syslogMessage)
        {
            bool success = false;
            lock (lockObject)
            {
                string message = syslogMessage;
                int facility = 16;
                // The trailing digits appended by StoreAuditTrailRecord are taken as the facility.
                int facIndex = syslogMessage.Length;
                // Walks back from the end over '0'..'9'. facIndex ends at the first digit of the
                // trailing run, or at Length if there is none.
                while (facIndex > 0 && syslogMessage[facIndex - 1] >= '0' && syslogMessage[facIndex - 1] <= '9')
                    facIndex--;
                if (facIndex <= syslogMessage.Length)
                {
                    string facString = syslogMessage.Substring(facIndex, syslogMessage.Length - facIndex);
                    message = syslogMessage.Substring(0, facIndex);
                    try
                    {
                        facility = Int32.Parse(facString, CultureInfo.InvariantCulture);
                    }
                    catch (System.FormatException e)
                    {
                        Log.LogWarning(LogEvent.readThread, "NumberFormatException while decoding Facility " + e.Message, e);
                    }
                }
                try
                {
                    if (syslogClient != null && syslogClient.IsAlive)
                    {
                        syslogClient.Log(facility, message);
                        success = true;
                    }
                    else
                    {
                        Log.LogWarning(LogEvent.readThread, "Could not log the message record " + message + " remote server is not up");
                    }
                }
                catch (Exception e)
                {
                    Log.LogWarning(LogEvent.readThread, "RuntimeException received while Sending the Audit Trail Record. Discarding the Record" + message + " " + e.Message, e);
                }
                if (LogEvent.readThread.isOn)
                {
                    Log.LogInfo(LogEvent.readThread, "Successfully Flushed the Audit Record to Central Audit Record Repository");
                }
            }
            return success;
        }

        /// <summary>
        /// Loops until it gets an open handle. Failures throw instead of looping: a naming failure
        /// becomes InConstraintException and an open failure becomes NotEnoughResourcesException.
        /// The new path goes to the end of the queue, so files are drained in the order they were
        /// created.
        /// </summary>
        private SafeFileHandle NextLocalBufferHandle
        {
            get
            {
                SafeFileHandle file = null;
                string fileName = null;
                while (file == null || file.IsClosed)
                {
                    try
                    {
                        fileName = LocalBufferFile.GetLocalBufferFileName(dirPath);
                    }
                    catch (IOException e)
                    {
                        throw new InConstraintException("Unable to Create the LocalBuffer File in the directory " + dirPath + " " + PatientAnonymization.AnonymizePatientInfoForDeployment(e.Message), e);
                    }
                    if (fileName != null)
                    {
                        try
                        {
                            file = LocalBufferFile.OpenLocalBufferFile(fileName);
                        }
                        catch (IOException e)
                        {
                            throw new NotEnoughResourcesException(e.Message, e);
                        }
                    }
                }
                if (file != null && !file.IsClosed && fileName != null)
                {
                    localBufferFileNames.Add(fileName);
                }
                return file;
            }
        }
        /// <summary>
        /// Refills the list from the directory when it is empty. It then opens entry 0, dropping
        /// each entry that cannot be opened, until one opens or the list empties; an empty list
        /// gives null. fileName holds the last path tried.
        /// </summary>
        private SafeFileHandle GetLocalBufferFileHandle(out string fileName)
        {
            fileName = null;
            if (localBufferFileNames.Count == 0)
            {
                InitLocalBufferFileNames();
            }
            SafeFileHandle handle = null;
            while (localBufferFileNames.Count > 0)
            {
                fileName = (string)localBufferFileNames[0];
                try
                {
                    handle = LocalBufferFile.OpenLocalBufferFile(fileName);
                }
                catch (IOException e)
                {
                    Log.LogWarning(LogEvent.readThread, "IOException Received while Opening the File " + PatientAnonymization.AnonymizePatientInfoForDeployment(fileName + e.Message), e);
                }
                if (handle != null && !handle.IsClosed)
                {
                    break;
                }
                else
                {
                    localBufferFileNames.RemoveAt(0);
                }
            }
            if (localBufferFileNames.Count == 0) return null;
            return handle;
        }
    }
}
