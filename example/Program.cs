/*
 * Runs the archiving manager once from the command line. A host input is linked to the manager's
 * singleton and the service is started. Three requests then go through the host in order: the
 * server, camera and schedule to archive by, a storage connect, and a file list made of the
 * arguments. Events print the record and archive paths they carry, and the ARCHIVE_COMPLETE event
 * releases the wait that ends the process.
 */
using System;
using System.Threading;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using CommonLib.Units;
using DllArchivingControl;

namespace ArchivingExample
{
    /// <summary>
    /// Plays the part of the recorder's system that loads the manager: it links its own input to
    /// the manager, sends it the objects to archive by, then the record files named on the command
    /// line, and prints what comes back.
    /// </summary>
    class HostInput : IManInput
    {
        /// <summary>
        /// OnEvent sets this on ARCHIVE_COMPLETE; Main waits on it for at most 30 seconds and exits
        /// with 0 if it came, or 1 if not.
        /// </summary>
        public readonly ManualResetEvent ArchiveComplete = new ManualResetEvent(false);

        public override int OnResponse(RequestObj ResObj)
        {
            Console.WriteLine("response " + ResObj.m_nCommand);
            return 0;
        }

        public override int OnEvent(EventObj EvtObj)
        {
            Console.WriteLine("event " + EvtObj.m_nCommand);
            foreach (BaseObj item in EvtObj.m_lstData)
            {
                RequestFileListObj fileList = item as RequestFileListObj;
                if (fileList != null)
                {
                    fileList.lstRecFilePath.ForEach(path => Console.WriteLine("  record   " + path));
                    fileList.lstArchivedFilePath.ForEach(path => Console.WriteLine("  archived " + path));
                }
            }

            if (EvtObj.m_nCommand == EVENT_TYPE.ARCHIVE_COMPLETE)
            {
                ArchiveComplete.Set();
            }
            return 0;
        }

        public override int OnMedia(MediaObj MedObj)
        {
            return 0;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            HostInput host = new HostInput();
            ArchivingControl manager = ArchivingControl.GetInstance();
            // host.Request forwards to m_InputSink, which only IManInputSink.AcceptInput sets, so
            // the link must exist before the first request below.
            manager.AcceptInput(host);
            manager.StartService();

            StorageServer server = new StorageServer();
            server.m_nUID = 1;
            // The status is NORMAL, not CD, so records on this disk are kept after they are
            // archived.
            server.m_lstDiskInfo.Add(new DiskInfo { m_strName = "/", m_nDriveType = DRIVE_TYPE.FIXED, m_nDiskStatus = DISK_STATUS.NORMAL });

            Camera camera = new Camera { m_nUID = 2, m_strName = "Camera 1", m_byteCameraOID = new byte[] { 0x0A, 0x1B, 0x2C, 0x3D }, m_nRetentionPeriod = 365 };

            ArchivingSchedule schedule = new ArchivingSchedule { m_nUID = 3, m_strName = "Schedule 1" };
            schedule.m_ArchivingCameraUIDList.Add(camera.m_nUID);
            schedule.m_ArchivingTaskList.Add(new ArchivingTask { m_nUID = 4, m_strName = "Copy to E", m_Priority = 1, m_ArchivingTargetDisk = DRIVE_INDEX.E, m_ArchivingType = ARCHIVING_TASK_TYPE.FILE_COPY, m_ArchivingPeriod = 7 });

            RequestObj addReq = new RequestObj { m_nCommand = REQ_TYPE.ADD_OBJECT };
            addReq.m_lstData.AddRange(new BaseObj[] { server, camera, schedule });
            host.Request(addReq);

            RequestObj connectReq = new RequestObj { m_nCommand = REQ_TYPE.STORAGE_CONNECT };
            connectReq.PushRequestor(MAN_TYPE.ARCHIVEING, 0);
            host.Request(connectReq);

            // nTaskUID 4 names the task added with the schedule. Each argument should sit two
            // folders deep, as camera OID, then yyyyMMdd, then the file, because the archive path
            // is built from the record's two parent folder names.
            RequestFileListObj fileList = new RequestFileListObj { nCameraUID = camera.m_nUID, nTaskUID = 4, dtTargetDate = DateTime.Today };
            fileList.lstRecFilePath.AddRange(args);
            RequestObj sendReq = new RequestObj { m_nCommand = REQ_TYPE.REC_FILELIST_SEND };
            sendReq.m_lstData.Add(fileList);
            host.Request(sendReq);

            // The task threads never end by themselves.
            Environment.Exit(host.ArchiveComplete.WaitOne(TimeSpan.FromSeconds(30)) ? 0 : 1);
        }
    }
}
