/*
 * xUnit tests that drive the manager singleton through Host. Each test adds its own cameras and a
 * schedule and writes record or archive files under drive folders. It then sends a request or
 * calls a timer method directly, and checks the files on disk and the events the host recorded.
 * Results arrive asynchronously, so the tests poll with WaitUntil and WaitForEvent instead of
 * reading them at once.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Xunit;
using static DllArchivingControl.Tests.Host;

namespace DllArchivingControl.Tests
{
    public class ArchiveTests
    {
        static readonly byte[] Video = Encoding.ASCII.GetBytes("frames of recorded video, frames of recorded video");

        [Fact]
        public void CopyWritesTheSameBytesToTheArchivePathAndKeepsRecords()
        {
            Camera camera = AddCamera();
            ArchivingTask task = NewTask(1, DRIVE_INDEX.E);
            AddSchedule(new[] { camera.m_nUID }, task);
            // C is a record drive whose disk status Host leaves at the default, NORMAL, so the
            // records must still exist at the end.
            string first = MakeFile("C", "rec", camera, "20261201", "a.rec", Video);
            string second = MakeFile("C", "rec", camera, "20261202", "b.rec", new byte[] { 7 });

            RequestFileListObj done = Archive(task, camera, first, second);

            string[] archives = { ArchivePath("E", camera, "20261201", "a.rec"), ArchivePath("E", camera, "20261202", "b.rec") };
            // Each archive keeps the camera-OID and date folders of its record but sits under
            // E:\Archive, the task's target disk.
            Assert.Equal(archives, done.lstArchivedFilePath);
            Assert.Equal(camera.m_nUID, done.nCameraUID);
            Assert.Equal(Video, File.ReadAllBytes(archives[0]));
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(archives[1]));
            Assert.True(File.Exists(first) && File.Exists(second));
        }

        [Fact]
        public void ReduceWritesTheRecordGZipped()
        {
            Camera camera = AddCamera();
            ArchivingTask task = NewTask(1, DRIVE_INDEX.E);
            task.m_ArchivingType = ARCHIVING_TASK_TYPE.REDUCE;
            AddSchedule(new[] { camera.m_nUID }, task);
            string record = MakeFile("C", "rec", camera, "20261201", "r.rec", Video);

            string archive = Assert.Single(Archive(task, camera, record).lstArchivedFilePath);

            using (GZipStream zip = new GZipStream(File.OpenRead(archive), CompressionMode.Decompress))
            using (MemoryStream plain = new MemoryStream())
            {
                zip.CopyTo(plain);
                Assert.Equal(Video, plain.ToArray());
            }
        }

        [Fact]
        public void EncryptReplacesTheCopyWithAnAesArchive()
        {
            Camera camera = AddCamera();
            ArchivingTask task = NewTask(1, DRIVE_INDEX.E);
            task.m_EncryptEnable = true;
            AddSchedule(new[] { camera.m_nUID }, task);
            string record = MakeFile("C", "rec", camera, "20261201", "s.rec", Video);

            string archive = Assert.Single(Archive(task, camera, record).lstArchivedFilePath);

            byte[] stored = File.ReadAllBytes(archive);
            Assert.NotEqual(Video, stored);
            // Only the encrypted archive is in the folder: encryption writes at the copy's path,
            // so no plain copy is left beside it.
            Assert.Equal(new[] { archive }, Directory.GetFiles(Path.GetDirectoryName(archive)));
            using (Aes aes = Aes.Create())
            {
                aes.Key = (byte[])typeof(ArchiveEncryptLib.ArchiveEncryptLib).GetField("KEY", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // ArchivngEncrypt writes the 16-byte AES IV ahead of the cipher text, so the first
                // 16 bytes are the IV and decryption starts at offset 16.
                aes.IV = stored.Take(16).ToArray();
                Assert.Equal(Video, aes.CreateDecryptor().TransformFinalBlock(stored, 16, stored.Length - 16));
            }
        }

        [Fact]
        public void RecordDeleteRemovesTheCameraFromEveryTargetDisk()
        {
            Camera camera = AddCamera(), other = AddCamera();
            // The two tasks put this camera's archives on E and on F, and RECORD_DELETE is
            // expected to clear both target disks.
            AddSchedule(new[] { camera.m_nUID }, NewTask(1, DRIVE_INDEX.E), NewTask(2, DRIVE_INDEX.F));
            MakeFile("E", "Archive", camera, "20261201", "a.rec", Video);
            MakeFile("F", "Archive", camera, "20261201", "a.rec", Video);
            string otherArchive = MakeFile("E", "Archive", other, "20261201", "a.rec", Video);

            // The other camera is in no schedule, so there is no disk to search for it.
            RecordDeleteInfo unscheduled = new RecordDeleteInfo { m_nCameraUID = other.m_nUID, m_byteCameraOID = other.m_byteCameraOID };
            RecordDeleteInfo info = new RecordDeleteInfo { m_nCameraUID = camera.m_nUID, m_byteCameraOID = camera.m_byteCameraOID };
            // The unscheduled item comes first, yet the send is expected to return 0 and still
            // handle the next item.
            Assert.Equal(0, Send(REQ_TYPE.RECORD_DELETE, unscheduled, info));

            Assert.False(Directory.Exists(Path.Combine("E:\\", "Archive", Hex(camera))));
            Assert.False(Directory.Exists(Path.Combine("F:\\", "Archive", Hex(camera))));
            Assert.True(File.Exists(otherArchive));
            // A RECORD_DELETE with no items is expected to return 1.
            Assert.Equal(1, Send(REQ_TYPE.RECORD_DELETE));
        }

        [Fact]
        public void RetentionDeletesDateFoldersOlderThanThePeriod()
        {
            Camera camera = AddCamera(10);
            uint deletedCameraUID = NewUID();
            // The first UID was never added as a camera, and retention is expected to pass over it
            // and still process the real camera.
            AddSchedule(new[] { deletedCameraUID, camera.m_nUID }, NewTask(1, DRIVE_INDEX.E));
            string old = MakeFile("E", "Archive", camera, DateTime.Today.AddDays(-11).ToString("yyyyMMdd"), "old.rec", Video);
            // With a retention of 10 days, the folder 11 days old is before today less 10 and is
            // deleted. The one exactly 10 days old is not before that date, so it stays.
            string kept = MakeFile("E", "Archive", camera, DateTime.Today.AddDays(-10).ToString("yyyyMMdd"), "kept.rec", Video);

            Manager.RetentionPeriodCheckProc();

            Assert.False(Directory.Exists(Path.GetDirectoryName(old)));
            Assert.True(File.Exists(kept));
            EventObj deleted = WaitForEvent(EVENT_TYPE.REC_FILELIST_DELETE, req => req.lstRecFilePath.Contains(old));
            Assert.Equal(new[] { old }, ((RequestFileListObj)deleted.m_lstData[0]).lstRecFilePath);
        }

        [Fact]
        public void OverwriteOfALockedTaskRequestsFilesForTheNextTask()
        {
            Camera one = AddCamera(), two = AddCamera();
            ArchivingTask first = NewTask(1, DRIVE_INDEX.E, 7), next = NewTask(2, DRIVE_INDEX.F, 30);
            ArchivingSchedule schedule = AddSchedule(new[] { one.m_nUID, two.m_nUID }, first, next);
            schedule.m_ArchivingOverWriteFlag = true;
            first.m_IsCanWrite = false;
            // Read by reflection because the expected target date below depends on it.
            int overWritePeriod = (int)Field("overWritePeriod");

            Manager.OnOverWriteTimer(null);

            foreach (Camera camera in new[] { one, two })
            {
                EventObj request = WaitForEvent(EVENT_TYPE.WAITING_FILE_LIST, req => req.nCameraUID == camera.m_nUID && req.nTaskUID == next.m_nUID);
                // 37 is the sum of the two tasks' periods, 7 and 30. The request for the next task
                // is expected to target today moved by overWritePeriod less 37 days.
                Assert.Equal(DateTime.Today.AddDays(overWritePeriod - 37), ((RequestFileListObj)request.m_lstData[0]).dtTargetDate.Date);
            }
            // The next task's thread, finding its queue empty, unlocks the task before it.
            Assert.True(WaitUntil(() => first.m_IsCanWrite));
        }

        [Fact]
        public void OverwriteOfALockedLastTaskDeletesTheOldestDate()
        {
            Camera camera = AddCamera();
            ArchivingTask last = NewTask(2, DRIVE_INDEX.G);
            // The second camera UID is never added as a camera.
            ArchivingSchedule schedule = AddSchedule(new[] { camera.m_nUID, NewUID() }, NewTask(1, DRIVE_INDEX.E), last);
            schedule.m_ArchivingOverWriteFlag = true;
            string oldest = MakeFile("G", "Archive", camera, "20200101", "oldest.rec", Video);
            string newer = MakeFile("G", "Archive", camera, "20200102", "newer.rec", Video);

            // No call follows. The test waits for the manager to notice the locked last task by
            // itself, delete the camera's oldest date folder on G and unlock the task.
            last.m_IsCanWrite = false;

            EventObj deleted = WaitForEvent(EVENT_TYPE.REC_FILELIST_DELETE, req => req.lstRecFilePath.Contains(oldest));
            Assert.Equal(new[] { oldest }, ((RequestFileListObj)deleted.m_lstData[0]).lstRecFilePath);
            Assert.False(Directory.Exists(Path.GetDirectoryName(oldest)));
            Assert.True(File.Exists(newer));
            Assert.True(WaitUntil(() => last.m_IsCanWrite));
        }
    }
}
