/*
 * Test harness shared by every test. A static Host links one recording HostInput to the manager
 * singleton, moves the process into a fresh temporary working directory and registers a storage
 * server, all once in its static constructor. Helpers build units with UIDs from one counter, send
 * requests through the input, lay out record and archive files and poll for events, and reflection
 * reads the manager's private fields. The assembly-wide attribute turns off parallel tests because
 * they all share this one manager, input and directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using CommonLib.Units;
using DllArchivingControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DllArchivingControl.Tests
{
    /// <summary>
    /// The recorder system's part, as the example plays it: one input accepted by the one manager,
    /// recording every event and response it is handed. Drives are folders of a fresh working
    /// directory. Each test makes its own cameras, schedules and tasks with new UIDs.
    /// </summary>
    class HostInput : IManInput
    {
        /// <summary>
        /// Every add and read locks these lists, since the handlers can run on threads other than
        /// the test thread that polls them.
        /// </summary>
        public readonly List<EventObj> Events = new List<EventObj>();
        public readonly List<RequestObj> Responses = new List<RequestObj>();

        public override int OnResponse(RequestObj ResObj)
        {
            lock (Responses) Responses.Add(ResObj);
            return 0;
        }

        public override int OnEvent(EventObj EvtObj)
        {
            lock (Events) Events.Add(EvtObj);
            return 0;
        }

        public override int OnMedia(MediaObj MedObj)
        {
            return 0;
        }
    }

    static class Host
    {
        public static readonly HostInput Input = new HostInput();
        public static readonly ArchivingControl Manager = ArchivingControl.GetInstance();
        public static readonly StorageServer Server = new StorageServer();
        /// <summary>
        /// Starts at 1000, so the first NewUID returns 1001; Interlocked keeps UIDs distinct even
        /// when called from several threads.
        /// </summary>
        static int lastUID = 1000;

        static Host()
        {
            string workDir = Path.Combine(Path.GetTempPath(), "arc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workDir);
            // This is set before any request, so the relative paths used by the tests and the
            // manager resolve inside this fresh directory.
            Environment.CurrentDirectory = workDir;

            // Input.Request forwards to the sink that accepting the input sets, so this must come
            // before the first Send.
            Manager.AcceptInput(Input);

            // "/" is this machine's mount; C and D are record drives, folders here with no root
            // directory of their own, which the overwrite timer passes over.
            Server.m_lstDiskInfo.Add(new DiskInfo { m_strName = "/", m_nDriveType = DRIVE_TYPE.FIXED });
            Server.m_lstDiskInfo.Add(new DiskInfo { m_strName = "C:\\", m_nDriveType = DRIVE_TYPE.NO_ROOT_DIRECTORY });
            Server.m_lstDiskInfo.Add(new DiskInfo { m_strName = "D:\\", m_nDriveType = DRIVE_TYPE.NO_ROOT_DIRECTORY });
            // Disk status is left at its default, NORMAL, so records on these disks are kept after
            // archiving.
            Send(REQ_TYPE.ADD_OBJECT, Server);
        }

        public static uint NewUID()
        {
            return (uint)Interlocked.Increment(ref lastUID);
        }

        public static int Send(REQ_TYPE command, params BaseObj[] items)
        {
            return Send(command, SUB_REQ_TYPE.NONE, items);
        }

        public static int Send(REQ_TYPE command, SUB_REQ_TYPE subCommand, params BaseObj[] items)
        {
            RequestObj req = new RequestObj { m_nCommand = command, m_nSubCommand = subCommand };
            req.m_lstData.AddRange(items);
            return Input.Request(req);
        }

        public static Camera AddCamera(int retentionDays = 36500)
        {
            uint uid = NewUID();
            // The OID is the UID's bytes from BitConverter. For UID 1001 on a little-endian
            // machine, those bytes are E9 03 00 00, and Hex gives the folder name E9030000.
            Camera camera = new Camera { m_nUID = uid, m_strName = "camera " + uid, m_byteCameraOID = BitConverter.GetBytes(uid), m_nRetentionPeriod = retentionDays };
            Send(REQ_TYPE.ADD_OBJECT, camera);
            return camera;
        }

        public static ArchivingTask NewTask(uint priority, DRIVE_INDEX targetDisk, int periodDays = 7)
        {
            uint uid = NewUID();
            return new ArchivingTask { m_nUID = uid, m_strName = "task " + uid, m_Priority = priority, m_ArchivingTargetDisk = targetDisk, m_ArchivingPeriod = periodDays };
        }

        public static ArchivingSchedule NewSchedule(IEnumerable<uint> cameraUIDs, params ArchivingTask[] tasks)
        {
            ArchivingSchedule schedule = new ArchivingSchedule { m_nUID = NewUID(), m_strName = "schedule" };
            schedule.m_ArchivingCameraUIDList.AddRange(cameraUIDs);
            schedule.m_ArchivingTaskList.AddRange(tasks);
            return schedule;
        }

        /// <summary>
        /// Adds a schedule and waits until its task threads have started their loops.
        /// </summary>
        public static ArchivingSchedule AddSchedule(IEnumerable<uint> cameraUIDs, params ArchivingTask[] tasks)
        {
            ArchivingSchedule schedule = NewSchedule(cameraUIDs, tasks);
            Send(REQ_TYPE.ADD_OBJECT, schedule);
            // This is a fixed 300 ms sleep, not a signal, so nothing confirms the threads have
            // really started.
            Thread.Sleep(300);
            return schedule;
        }

        public static string Hex(Camera camera)
        {
            // Produces the same upper-case hex as NVRUtil.ConvertbyteOIDTostrOID, so test paths
            // match the manager's folder names.
            return BitConverter.ToString(camera.m_byteCameraOID).Replace("-", "");
        }

        /// <summary>
        /// A file under drive\folder\camera OID\date, with the given bytes.
        /// </summary>
        public static string MakeFile(string drive, string folder, Camera camera, string date, string name, byte[] content)
        {
            string path = Path.Combine(drive + ":\\", folder, Hex(camera), date, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        public static string ArchivePath(string drive, Camera camera, string date, string name)
        {
            return Path.Combine(drive + ":\\", "Archive", Hex(camera), date, name);
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            // Checks first and then every 50 ms. It returns false once 10000 ms of sleeps have
            // passed with the condition still false, so a wait lasts about 10 seconds at most.
            for (int waited = 0; !condition(); waited += 50)
            {
                if (waited >= 10000)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public static EventObj WaitForEvent(EVENT_TYPE command, Func<RequestFileListObj, bool> match)
        {
            EventObj found = null;
            Assert.True(WaitUntil(() =>
            {
                // Takes the first matching event in arrival order. Matched events stay in the
                // list, so a later wait can find the same one again.
                lock (Input.Events) found = Input.Events.FirstOrDefault(evt => evt.m_nCommand == command && evt.m_lstData.OfType<RequestFileListObj>().Any(match));
                return found != null;
            }), "no " + command + " event came");
            return found;
        }

        /// <summary>
        /// Sends the records as the task's file list and returns what ARCHIVE_COMPLETE carries.
        /// </summary>
        public static RequestFileListObj Archive(ArchivingTask task, Camera camera, params string[] recFilePaths)
        {
            RequestFileListObj fileList = new RequestFileListObj { nCameraUID = camera.m_nUID, nTaskUID = task.m_nUID, dtTargetDate = DateTime.Today };
            fileList.lstRecFilePath.AddRange(recFilePaths);
            Assert.Equal(0, Send(REQ_TYPE.REC_FILELIST_SEND, fileList));
            // Matches on task UID only, so a second archive for the same task would return the
            // first ARCHIVE_COMPLETE again.
            return (RequestFileListObj)WaitForEvent(EVENT_TYPE.ARCHIVE_COMPLETE, done => done.nTaskUID == task.m_nUID).m_lstData[0];
        }

        public static object Field(string name)
        {
            // Reads a private instance field of the manager by name. With a wrong name, GetField
            // returns null and GetValue throws.
            return typeof(ArchivingControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager);
        }

        public static void SetField(string name, object value)
        {
            typeof(ArchivingControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Manager, value);
        }

        public static Unit StoredUnit(uint uid)
        {
            object center = Field("m_ObjectCenter");
            // Calls GetUnit on the manager's object store by reflection and casts the result to
            // Unit.
            return (Unit)center.GetType().GetMethod("GetUnit").Invoke(center, new object[] { uid });
        }

        /// <summary>
        /// The threads listed for a task.
        /// </summary>
        public static List<Thread> TaskThreads(uint taskUID)
        {
            List<Thread> threads = new List<Thread>();
            // The lock is held while walking the list, so code that locks the same list cannot
            // change it mid-read.
            IList taskThreads = (IList)Field("m_ArchivingTaskThreadList");
            lock (taskThreads)
            {
                foreach (object taskThread in taskThreads)
                {
                    if ((uint)taskThread.GetType().GetField("m_TaskUID").GetValue(taskThread) == taskUID)
                    {
                        threads.Add((Thread)taskThread.GetType().GetField("m_TaskThread").GetValue(taskThread));
                    }
                }
            }
            return threads;
        }
    }
}
