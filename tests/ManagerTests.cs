/*
 * Xunit tests that drive the archiving manager through the statically imported Host helpers. Each
 * test builds cameras, archiving tasks and schedules, then sends requests or starts the service.
 * It then checks the results: stored units, the per-task threads, queued events and responses, and
 * the files the archiving step moves or leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Xunit;
using static DllArchivingControl.Tests.Host;

namespace DllArchivingControl.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void StartServiceSendsServiceStartWithAnArchiveServer()
        {
            // StartService must return 0. Single then fails unless exactly one ARC_SERVICE_ST
            // event was queued, and its data must hold a single ArchiveServer.
            Assert.Equal(0, Manager.StartService());

            EventObj started;
            // The test reads Input.Events only while holding its lock, the same way it reads
            // Input.Responses.
            lock (Input.Events) started = Input.Events.Single(evt => evt.m_nCommand == EVENT_TYPE.ARC_SERVICE_ST);
            Assert.IsType<ArchiveServer>(Assert.Single(started.m_lstData));
        }

        [Fact]
        public void AddObjectsStoresThemAndGivesEachTaskOneThread()
        {
            Camera camera = AddCamera();
            ArchivingTask first = NewTask(1, DRIVE_INDEX.E), second = NewTask(2, DRIVE_INDEX.F);
            ArchivingSchedule schedule = AddSchedule(new[] { camera.m_nUID }, first, second);
            // The thread is captured before ADD_OBJECT so the test can later check that re-adding
            // the schedule keeps that same thread instead of starting another.
            Thread firstThread = Assert.Single(TaskThreads(first.m_nUID));

            Assert.Equal(0, Send(REQ_TYPE.ARCHIVING_ADD_OBJECT, schedule));

            Assert.Same(camera, StoredUnit(camera.m_nUID));
            Assert.Same(schedule, StoredUnit(schedule.m_nUID));
            Assert.Same(firstThread, Assert.Single(TaskThreads(first.m_nUID)));
            Assert.Single(TaskThreads(second.m_nUID));
            foreach (ArchivingTask task in new[] { first, second })
            {
                // Each task archives its own record. The returned lstRecFilePath must list exactly
                // that one record.
                string record = MakeFile("C", "rec", camera, "20261201", task.m_strName, new byte[] { 1 });
                Assert.Equal(new[] { record }, Archive(task, camera, record).lstRecFilePath);
            }

            // m_StorageServer is read by name. It must be a separate object with its own disk list
            // holding the same disk names, so the manager keeps a copy and not the sent instance.
            StorageServer kept = (StorageServer)Field("m_StorageServer");
            Assert.NotSame(Server, kept);
            Assert.NotSame(Server.m_lstDiskInfo, kept.m_lstDiskInfo);
            Assert.Equal(Server.m_lstDiskInfo.Select(disk => disk.m_strName), kept.m_lstDiskInfo.Select(disk => disk.m_strName));
        }

        [Fact]
        public void StorageConnectAnswersOnlyAPushedRequestor()
        {
            RequestObj connect = new RequestObj { m_nCommand = REQ_TYPE.STORAGE_CONNECT };
            // The request gets requestor ARCHIVEING with 7. Only a request carrying a requestor is
            // expected to appear in Input.Responses.
            connect.PushRequestor(MAN_TYPE.ARCHIVEING, 7);
            Assert.Equal(0, Input.Request(connect));
            lock (Input.Responses) Assert.Contains(connect, Input.Responses);

            RequestObj anonymous = new RequestObj { m_nCommand = REQ_TYPE.STORAGE_CONNECT };
            // With no requestor pushed, OnResponseEx returns 1. Request still returns 0, but no
            // response is recorded.
            Assert.Equal(1, Manager.OnResponseEx(anonymous));
            Assert.Equal(0, Input.Request(anonymous));
            lock (Input.Responses) Assert.DoesNotContain(anonymous, Input.Responses);
        }

        [Fact]
        public void UpdatedDiskInfoWithStatusCDDeletesArchivedRecords()
        {
            Camera camera = AddCamera();
            ArchivingTask task = NewTask(1, DRIVE_INDEX.E);
            AddSchedule(new[] { camera.m_nUID }, task);
            // A D:\ disk reported with DISK_STATUS.CD. The record below is made on drive D so that
            // it falls on this disk.
            DiskInfo cd = new DiskInfo { m_strName = "D:\\", m_nDriveType = DRIVE_TYPE.NO_ROOT_DIRECTORY, m_nDiskStatus = DISK_STATUS.CD };
            Assert.Equal(0, Send(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.DISK_INFO, cd));

            string record = MakeFile("D", "rec", camera, "20261201", "cd.rec", new byte[] { 1, 2 });
            RequestFileListObj done = Archive(task, camera, record);

            // After archiving, the source record must be gone and exactly one archived copy must
            // exist.
            Assert.False(File.Exists(record));
            Assert.True(File.Exists(Assert.Single(done.lstArchivedFilePath)));
        }

        [Fact]
        public void DeleteObjectsRemovesThemAndStopsTheScheduleThreads()
        {
            Camera camera = AddCamera();
            ArchivingTask task = NewTask(1, DRIVE_INDEX.E);
            ArchivingSchedule schedule = AddSchedule(new[] { camera.m_nUID }, task);
            Thread thread = Assert.Single(TaskThreads(task.m_nUID));

            Assert.Equal(0, Send(REQ_TYPE.DELETE_OBJECT, camera, schedule));

            Assert.Null(StoredUnit(camera.m_nUID));
            Assert.Null(StoredUnit(schedule.m_nUID));
            Assert.Empty(TaskThreads(task.m_nUID));
            // Join waits up to 5000 ms. A false result means the removed schedule's thread is
            // still running.
            Assert.True(thread.Join(5000));
        }

        [Fact]
        public void NewDayRequestsFileListsForEveryCameraAndTask()
        {
            Camera one = AddCamera(), two = AddCamera();
            ArchivingTask first = NewTask(1, DRIVE_INDEX.E, 7), second = NewTask(2, DRIVE_INDEX.F, 30);
            AddSchedule(new[] { one.m_nUID, two.m_nUID }, second, first);

            // Moving beforeCheckDate to yesterday makes the manager see a new day. That triggers a
            // WAITING_FILE_LIST event per camera and task.
            SetField("beforeCheckDate", DateTime.Now.AddDays(-1));

            foreach (Camera camera in new[] { one, two })
            {
                // The first task expects 7 days back. The second expects 37, which is its own 30
                // plus the first task's 7, not 30 alone.
                foreach (Tuple<ArchivingTask, int> taskDays in new[] { Tuple.Create(first, 7), Tuple.Create(second, 37) })
                {
                    EventObj request = WaitForEvent(EVENT_TYPE.WAITING_FILE_LIST, req => req.nCameraUID == camera.m_nUID && req.nTaskUID == taskDays.Item1.m_nUID);
                    // Only the date part is compared, so the time of day at which the request was
                    // built does not matter.
                    Assert.Equal(DateTime.Today.AddDays(-taskDays.Item2), ((RequestFileListObj)request.m_lstData[0]).dtTargetDate.Date);
                }
            }
        }

        [Fact]
        public void ScheduleUpdateStartsAddedAndStopsRemovedTaskThreads()
        {
            Camera camera = AddCamera();
            // added passes the same first NewTask argument as removed but targets drive G.
            ArchivingTask kept = NewTask(1, DRIVE_INDEX.E), removed = NewTask(2, DRIVE_INDEX.F), added = NewTask(2, DRIVE_INDEX.G);
            ArchivingSchedule schedule = AddSchedule(new[] { camera.m_nUID }, kept, removed);
            Thread keptThread = Assert.Single(TaskThreads(kept.m_nUID));
            Thread removedThread = Assert.Single(TaskThreads(removed.m_nUID));

            ArchivingSchedule update = NewSchedule(new[] { camera.m_nUID }, kept, added);
            // Reusing the existing schedule's UID makes UPDATE_ARCHIVING_INFO replace that
            // schedule's task list.
            update.m_nUID = schedule.m_nUID;
            Assert.Equal(0, Send(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.UPDATE_ARCHIVING_INFO, update));

            Assert.Empty(TaskThreads(removed.m_nUID));
            Assert.True(removedThread.Join(5000));
            Assert.Same(keptThread, Assert.Single(TaskThreads(kept.m_nUID)));
            Assert.Single(TaskThreads(added.m_nUID));
            string record = MakeFile("C", "rec", camera, "20261201", "added.rec", Encoding.ASCII.GetBytes("added"));
            // The archived path must be on G, the drive of the newly added task.
            Assert.Equal(new[] { ArchivePath("G", camera, "20261201", "added.rec") }, Archive(added, camera, record).lstArchivedFilePath);
        }
    }
}
