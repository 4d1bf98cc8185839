/*
 * Runs archiving as a singleton manager: it keeps cameras, archiving schedules and storage info in
 * an ObjectCenter, runs one worker thread per archiving task, and moves recorded files onto each
 * task's target disk. A 3-second timer, once per calendar day, asks for file lists for every task
 * through the ARCHIVEING input sink and starts a retention cleanup thread. Replies come back
 * through Request as REC_FILELIST_SEND and are queued on the matching task thread, whose
 * ArchivingProc loop dequeues them, copies, reduces or encrypts the files and reports
 * ARCHIVE_COMPLETE. A one-minute timer marks disks under a free-space floor as forbidden, locks
 * tasks writing to them and, for overwrite-enabled schedules, asks the next-priority task to take
 * older files. Timers, task threads and requests share the task thread list, the forbidden disk
 * list, the working overwrite list and the disk info list, and changes to each are made under a
 * lock on that list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using CommonLib;

using CommonLib.Control;
using CommonLib.Units;
using CommonLib.IManager;

using ArchiveFileLib;
using ArchiveReduceLib;
using ArchiveEncryptLib;

using CommonUtil;



namespace DllArchivingControl
{
    /// <summary>
    /// Only one instance exists; it is built in the static constructor and returned by GetInstance,
    /// and because the private constructor starts both timers, they run from the first use of the
    /// type.
    /// </summary>
    public class ArchivingControl : BaseMan
    {
        /// <summary>
        /// Period in milliseconds of the file-list timer, used as both its first delay and its
        /// interval.
        /// </summary>
        private const long FILELIST_REQUEST_TICK = 3000;
        /// <summary>
        /// One minute between free-space checks in OnOverWriteTimer.
        /// </summary>
        private const long OVERWRITE_CHECK_TICK = 60 * 1000;
        /// <summary>
        /// Free-space floor in megabytes (38400 MB, i.e. 37.5 GB); a drive with less free space
        /// counts as full.
        /// </summary>
        private const long MIN_OVERWRITE_SPACE = 38400;
        /// <summary>
        /// Share of total size to keep free; at 0 the product in IsOverWriteState is 0, so the
        /// fixed floor above is the one applied.
        /// </summary>
        private const double DISK_OVERWRITE_SPACE_PERCENT = 0;
        /// <summary>
        /// Bytes per megabyte, used to turn DriveInfo byte counts into the megabyte units of the
        /// floor.
        /// </summary>
        private const int MEGABYTE_BYTES = 1048576;
        private const long RETENTION_PERIOD_CHECK_TICK = 12 * 60 * 60 * 1000;
        
        /// <summary>
        /// Set once by the static constructor; all callers share this instance.
        /// </summary>
        private static readonly ArchivingControl m_ArchivingControl;

        //******************************************************************************

        IManInputSink m_ISystemSink;

        /// <summary>
        /// Input registered under MAN_TYPE.ARCHIVEING; events sent through
        /// GetInputSink(MAN_TYPE.ARCHIVEING) go out through it.
        /// </summary>
        IManInput m_ISystem;

        System.Threading.Timer m_RequestFileListTimer = null;
        System.Threading.Timer m_OverWriteCheckTimer = null;

        /// <summary>
        /// Date on which the file-list timer last acted; it starts at construction time, so the
        /// first file-list requests go out only after the first day change.
        /// </summary>
        DateTime beforeCheckDate;

        ObjectCenter m_ObjectCenter = null;
        List<ArchivingTaskThread> m_ArchivingTaskThreadList;
        /// <summary>
        /// Root names such as "D:\\" of disks found below the free-space floor; ArchivingProc does
        /// no archiving onto a disk listed here.
        /// </summary>
        List<string> m_ForbiddenWriteDiskList = null;
        /// <summary>
        /// UIDs of tasks that the overwrite timer has asked to take files early; a task's own
        /// thread removes its UID once its queue runs empty and then re-enables the task one
        /// priority lower.
        /// </summary>
        List<uint> m_WorkingOverWriteTaskList;
        
        /// <summary>
        /// Holds the disk list; m_lstDiskInfo serves both as data and as the lock object for it.
        /// </summary>
        StorageServer m_StorageServer;

        // 현재 사용하지 않음!
        Queue<RequestFileListObj> m_ArchivingWorkQueue;


        /// <summary>
        /// Runs before the first use of the class and builds the single instance, which also starts
        /// both timers.
        /// </summary>
        static ArchivingControl()
        {
            NVRUtil.OutputDebugString("0-[Constructor] ArchivingControl");
            m_ArchivingControl = new ArchivingControl();
        }

        /// <summary>
        /// Day offset used by the overwrite timer to pick the target date; it is reset to 1 on each
        /// day change and goes up by one for each batch of overwrite requests, moving the next
        /// target date one day closer to now.
        /// </summary>
        private int overWritePeriod = 1;
        
        private ArchivingControl()
        {
            this.m_nManType = MAN_TYPE.SYSTEM;

            // Registers the archiving input so that base.GetInputSink can find a sink for
            // MAN_TYPE.ARCHIVEING once one is accepted.
            m_ISystem = new ISystemInput(this, MAN_TYPE.ARCHIVEING);
            m_lstInput.Add(m_ISystem);

            // Seeding with now means the timer does not fire its daily work until the date
            // changes.
            this.beforeCheckDate = DateTime.Now;

            this.m_ObjectCenter = new ObjectCenter();
            this.m_ArchivingTaskThreadList = new List<ArchivingTaskThread>();
            this.m_StorageServer = new StorageServer();

            this.m_ForbiddenWriteDiskList = new List<string>();
            this.m_WorkingOverWriteTaskList = new List<uint>();

            // 현재 사용하지 않음!
            this.m_ArchivingWorkQueue = new Queue<RequestFileListObj>();

            // TIMER => FILELIST_REQUEST_TICK per 1 time Fire
            // The file-list timer fires every 3 seconds but does work only when the date has
            // changed.
            this.m_RequestFileListTimer = new System.Threading.Timer(OnRequestFileListTimer, null, FILELIST_REQUEST_TICK, FILELIST_REQUEST_TICK);

            // First free-space check runs one minute after construction, then every minute.
            this.m_OverWriteCheckTimer = new System.Threading.Timer(OnOverWriteTimer, null, OVERWRITE_CHECK_TICK, OVERWRITE_CHECK_TICK);
        }


        /// <summary>
        /// Does the daily work: it requests file lists for every task of every schedule, then
        /// starts the retention check.
        /// </summary>
        private void OnRequestFileListTimer(object obj)
        {
            DateTime now = DateTime.Now;

            // The year test catches New Year: on 31 Dec DayOfYear is 365 and on 1 Jan it is 1,
            // which is smaller, but the years differ, so the branch still runs.
            if (now.DayOfYear > this.beforeCheckDate.DayOfYear || now.Year != this.beforeCheckDate.Year)
            {
                this.beforeCheckDate = now;

                // A new day restarts the overwrite day offset at 1.
                this.overWritePeriod = 1;

                IManInputSink sink = base.GetInputSink(MAN_TYPE.ARCHIVEING);

                List<Unit> lstUnit = this.m_ObjectCenter.GetUnits(typeof(ArchivingSchedule));
                foreach (Unit unit in lstUnit)
                {
                    ArchivingSchedule currentArcSchedule = unit as ArchivingSchedule;
                    if (currentArcSchedule != null)
                    {
                        // LOOP => ArchivingTaskList
                        // 스케줄에 포함되어 있는 각 ArchivingTask를 우선순위대로 탐색
                        for (uint i = 1; i <= currentArcSchedule.m_ArchivingTaskList.Count; i++)
                        {
                            // 스케줄 내 해당 우선순위의 태스크를 찾고, 카메라 리스트를 얻어냄
                            ArchivingTask currentArcTask = this.FindArchivingTaskFromPriority(currentArcSchedule, i);
                            // Priorities are searched from 1 up to the task count; a task whose
                            // priority falls outside that range is not found and gets no request.
                            if (currentArcTask != null)
                            {
                                Evt_WaitingFileList(currentArcSchedule, currentArcTask);
                            }
                        }
                    }
                }

                // 보존기간이 지난 파일 체크 및 삭제 처리 쓰레드로 분리
                Thread retentionThread = new Thread(new ThreadStart(this.RetentionPeriodCheckProc));
                // Retention deletion runs on its own thread so this timer callback returns without
                // waiting for file deletion.
                retentionThread.Start();
            }
        }

        /// <summary>
        /// Body of each task thread; taskUID is the boxed uint passed to Thread.Start. It loops for
        /// good, sleeping a second whenever there is nothing to do, and each pass looks up the
        /// schedule and task again so that schedule updates take effect on the next pass.
        /// </summary>
        public void ArchivingProc(object taskUID)
        {
            RequestFileListObj reqObj = null;
            RequestFileListObj archiveCompObj = null;
            ArchivingSchedule arcSchedule = null;
            ArchivingTask arcTask = null;

            // Found once before the loop; Req_AddObject and Req_UpdateArchivingSchedule add the
            // entry to the list before starting the thread, so it is present here.
            ArchivingTaskThread arcTaskThread = this.FindArchivingTaskThreadFromUID((uint)taskUID);
            while (true)
            {
              try
              {
                // Looked up each pass because Req_UpdateArchivingSchedule replaces the schedule
                // object in the ObjectCenter.
                arcSchedule = this.FindArchivingScheduleFromTaskUID((uint)taskUID);
                if (arcSchedule != null)
                {
                    arcTask = this.FindArchivingTaskFromUID(arcSchedule, (uint)taskUID);
                }

                // 필요시, 덮어쓰기 처리
                if (arcTask.m_IsCanWrite == false)
                {
                    // Only the last-priority task of a schedule with overwrite enabled frees room
                    // itself, by deleting the oldest-date recordings of the schedule's cameras on
                    // its target disk; earlier tasks wait for OnOverWriteTimer to push files to
                    // the next task.
                    if ((this.IsLastTaskInSchedule(arcSchedule, arcTask) == true) && arcSchedule.m_ArchivingOverWriteFlag == true)
                    {
                        List<Camera> lstCamera = new List<Camera>();
                        for (int i = 0; i < arcSchedule.m_ArchivingCameraUIDList.Count; i++)
                        {
                            Camera camera = this.FindCameraFromUID(arcSchedule.m_ArchivingCameraUIDList[i]);
                            lstCamera.Add(camera);
                        }

                        // 가장 오래된 녹화파일 날짜를 획득해서 그 날짜에 해당하는 녹화파일리스트를 획득한 후,
                        // 예약되어있는 작업을 취소시키고, 해당하는 녹화파일리스트를 입력해서 보낸다.
                        RequestFileListObj deleteReq = new RequestFileListObj();
                        // The deleted paths are passed on so that the REC_FILELIST_DELETE event
                        // can report what was removed.
                        deleteReq.lstRecFilePath = ArchiveFileLib.ArchiveFileLib.DeleteOldestDateFile(lstCamera, arcTask.m_ArchivingTargetDisk);

                        NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][ArchivingProc][OverWrite LastTask] Task Name : " + arcTask.m_strName);
                        IManInputSink sink = base.GetInputSink(MAN_TYPE.ARCHIVEING);
                        EventObj evtObj = new EventObj();
                        evtObj.m_lstData.Add(deleteReq);
                        evtObj.m_nCommand = EVENT_TYPE.REC_FILELIST_DELETE;
                        sink.OnEvent(evtObj);

                        // m_IsCanArchived => True로 변경
                        arcTask.m_IsCanWrite = true;

                        // 만약, 파일을 더 생성해야 하는경우 Over Write 상태로 판단
                        DriveInfo drive = new DriveInfo(CommonUtil.Utility.ConvertDriveIndexToDiskName(arcTask.m_ArchivingTargetDisk) + ":\\");
                        // Called again only to refresh the forbidden list: if the deletion brought
                        // the disk back above the floor, its name is removed; otherwise it stays
                        // and the check below skips archiving onto it. The return value is not
                        // used.
                        this.IsOverWriteState(drive);
                    }
                }

                // Built as "X:\\", the same form as DriveInfo.Name stored by IsOverWriteState, so
                // the lookup matches.
                int forbiddenDiskIndex = this.m_ForbiddenWriteDiskList.IndexOf(CommonUtil.Utility.ConvertDriveIndexToDiskName(arcTask.m_ArchivingTargetDisk) + ":\\");
                if ((arcTask.m_IsCanWrite == true) && (forbiddenDiskIndex < 0))
                {
                    // The queue is locked because Req_ReceiveFileListFromREC enqueues into it from
                    // the request path.
                    lock (arcTaskThread.m_TaskQueue)
                    {
                        if (arcTaskThread.m_TaskQueue.Count > 0)
                        {
                            reqObj = arcTaskThread.m_TaskQueue.Dequeue();
                        }
                        else
                        {
                            // Reaching here means this task's queue is empty; if it was working on
                            // an overwrite request, that work counts as done.
                            bool isWorkingOverWrite;
                            lock (this.m_WorkingOverWriteTaskList)
                            {
                                isWorkingOverWrite = this.m_WorkingOverWriteTaskList.IndexOf((uint)taskUID) >= 0;
                            }

                            if (isWorkingOverWrite)
                            {
                                lock (this.m_WorkingOverWriteTaskList)
                                {
                                    this.m_WorkingOverWriteTaskList.Remove((uint)taskUID);
                                }

                                // Priority minus one is the task before this one, which
                                // OnOverWriteTimer locked; e.g. when task 2 drains the files
                                // pushed to it, task 1 may write again. For priority 1 the lookup
                                // uses 0.
                                ArchivingTask nextArcTask = this.FindArchivingTaskFromPriority(arcSchedule, (arcTask.m_Priority - 1));
                                if (nextArcTask != null)
                                {
                                    nextArcTask.m_IsCanWrite = true;
                                }
                            }

                            Thread.Sleep(1000);
                        }
                    }
                    
                    // Only one request object is handled per pass; the rest stay queued for the
                    // next passes.
                    if (reqObj != null)  // 녹화파일이 아카이빙 큐에 존재할때
                    {
                        NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][ArchivingProc][Archive RecFile Start] Task Name : " + arcTask.m_strName + " // " + reqObj.lstRecFilePath.Count + " File // Camera UID : " + reqObj.nCameraUID);

                        // 녹화파일들이 위치한 곳의 드라이브가 Archiving의 대상이 되는 드라이브인지를 확인
                        if (arcTask.m_ArchivingType == ARCHIVING_TASK_TYPE.FILE_COPY)
                        {
                            archiveCompObj = ArchiveFileLib.ArchiveFileLib.ArchivngRecord(reqObj, arcTask.m_ArchivingTargetDisk);
                        }
                        else if (arcTask.m_ArchivingType == ARCHIVING_TASK_TYPE.REDUCE)
                        {
                            archiveCompObj = ArchiveReduceLib.ArchiveReduceLib.ArchivngReduce(reqObj, arcTask.m_ArchivingTargetDisk);
                        }
                        
                        // 녹화파일 Encrypt 설정이 Enable 인 경우
                        if (arcTask.m_EncryptEnable == true)
                        {
                            // Encryption works from the same request and target disk, and its
                            // result replaces the earlier one as the object reported below.
                            archiveCompObj = ArchiveEncryptLib.ArchiveEncryptLib.ArchivngEncrypt(reqObj, arcTask.m_ArchivingTargetDisk);
                        }

                        // Archiving 완료 후, 녹화FILE List를 획득하여, 소스드라이브를 확인한 뒤, 드라이브 타입이 CD일 경우 파일 삭제
                        if (IsArchivingSourceDisk(archiveCompObj) == true)
                        {
                            ArchiveFileLib.ArchiveFileLib.DeleteRecordAfterArchiving(archiveCompObj);
                            NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][ArchivingProc][DeleteRecordAfterArchiving] Task Name : " + arcTask.m_strName);
                        }

                        IManInputSink sink = base.GetInputSink(MAN_TYPE.ARCHIVEING);
                        EventObj evtObj = new EventObj();
                        evtObj.m_lstData.Add(archiveCompObj);
                        evtObj.m_nCommand = EVENT_TYPE.ARCHIVE_COMPLETE;
                        // The completion event carries the archived file list back through the
                        // ARCHIVEING sink.
                        sink.OnEvent(evtObj);

                        NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][ArchivingProc][Archive RecFile Complete] Task Name : " + arcTask.m_strName + " // " + archiveCompObj.lstArchivedFilePath.Count + " File Archived! // Camera UID : " + reqObj.nCameraUID);

                        // Cleared so the next pass dequeues a fresh request instead of archiving
                        // this one again.
                        reqObj = null;
                    }
                    else  // 녹화파일이 아카이빙 큐에 존재하지 않을 때
                    {
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    Thread.Sleep(1000);   // 해당하는 카메라리스트에대한 리스트요청이 진행중인경우
                }

              }
              catch (Exception ex)
              {
                // The loop keeps going after a failed batch; a ThreadAbortException raised by
                // Abort is rethrown by the runtime at the end of this catch, so aborting still
                // ends the thread.
                NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][ArchivingProc][PROC EXCEPTION!!!!] Task Name : " + arcTask.m_strName + " // EX Msg : " + ex.ToString());
              }
            }   // while (true)
        }

        /// <summary>
        /// Runs every minute in two passes: the first locks the tasks whose target disk is below
        /// the free-space floor, and the second, for overwrite-enabled schedules, asks the
        /// next-priority task to take files from each locked task's range.
        /// </summary>
        public void OnOverWriteTimer(object obj)
        {
            IManInputSink sink = base.GetInputSink(MAN_TYPE.ARCHIVEING);

            int totalPeriod = 0;

            List<Unit> unitList = this.m_ObjectCenter.GetUnits(typeof(ArchivingSchedule));

            // A copy is taken under the lock, so a disk info update cannot change the list while it
            // is walked.
            List<DiskInfo> diskInfoList;
            lock (this.m_StorageServer.m_lstDiskInfo)
            {
                // Works on the copy from here on, so the lock is held only while the copy is made.
                diskInfoList = new List<DiskInfo>(this.m_StorageServer.m_lstDiskInfo);
            }

            foreach (DiskInfo diskInfo in diskInfoList)
            {
                // CD-ROM and rootless drives are never checked for free space.
                if ( (diskInfo.m_nDriveType == DRIVE_TYPE.CDROM) || (diskInfo.m_nDriveType == DRIVE_TYPE.NO_ROOT_DIRECTORY) )
                {
                    continue;
                }

                DriveInfo drive = new DriveInfo(diskInfo.m_strName);
                // Besides returning the state, this call adds the drive to or removes it from the
                // forbidden list.
                if (this.IsOverWriteState(drive) == true)
                {
                    foreach (Unit unit in unitList)
                    {
                        ArchivingSchedule arcSchedule = unit as ArchivingSchedule;
                        if (arcSchedule != null)
                        {
                            foreach (ArchivingTask arcTask in arcSchedule.m_ArchivingTaskList)
                            {
                                // A return here ends the whole timer run, so the remaining disks
                                // and the second pass are skipped for this minute.
                                if (arcTask.m_ArchivingTargetDisk == DRIVE_INDEX.DD)  // 유효하지 않은 드라이브 인덱스 값
                                {
                                    return;
                                }

                                // Drives are matched by their first letter only.
                                if( CommonUtil.Utility.ConvertDriveIndexToDiskName(arcTask.m_ArchivingTargetDisk)[0] == drive.Name[0])
                                {
                                    arcTask.m_IsCanWrite = false;
                                    NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][OnOverWriteTimer][Lock Task] Task Name : " + arcTask.m_strName);
                                }
                            }
                        }
                    }
                }
            }

            foreach (Unit unit in unitList)
            {
                ArchivingSchedule arcSchedule = unit as ArchivingSchedule;
                if (arcSchedule != null)
                {
                    // Running sum of task periods in list order, restarted per schedule, so at
                    // each task it holds the periods up to and including that task.
                    totalPeriod = 0;
                    foreach (ArchivingTask arcTask in arcSchedule.m_ArchivingTaskList)
                    {
                        // Task 가져옴
                        totalPeriod += arcTask.m_ArchivingPeriod;

                        // Only a locked task that is not the last one hands work on; the last task
                        // frees room itself in ArchivingProc.
                        if ((arcTask.m_IsCanWrite == false) && (arcSchedule.m_ArchivingOverWriteFlag == true) && (this.IsLastTaskInSchedule(arcSchedule, arcTask) == false))
                        {
                            ArchivingTask nextTask = this.FindArchivingTaskFromPriority(arcSchedule, arcTask.m_Priority + 1);
                            // A new request goes out only while the day offset is below the next
                            // task's period and that task is not already working on an earlier
                            // request. The list is read here without its lock.
                            if (nextTask != null && (this.overWritePeriod < nextTask.m_ArchivingPeriod) && (this.m_WorkingOverWriteTaskList.IndexOf(nextTask.m_nUID) < 0))
                            {
                                List<uint> uidList = arcSchedule.m_ArchivingCameraUIDList;
                                foreach (uint uid in uidList)
                                {
                                    RequestFileListObj req = new RequestFileListObj();
                                    req.nCameraUID = uid;
                                    req.nTaskUID = nextTask.m_nUID;
                                    // Example: task 1 with period 7 is locked, task 2 has period
                                    // 30, offset 1; the target date is now + (1 - (7 + 30)) = 36
                                    // days ago. The offset then becomes 2, so the next request,
                                    // once task 2 is free again, targets 35 days ago.
                                    req.dtTargetDate = DateTime.Now.AddDays(overWritePeriod - (totalPeriod + nextTask.m_ArchivingPeriod));

                                    EventObj evtObj = new EventObj();
                                    evtObj.m_lstData.Add(req);
                                    evtObj.m_nCommand = EVENT_TYPE.WAITING_FILE_LIST;
                                    sink.OnEvent(evtObj);
                                    
                                    NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][OnOverWriteTimer][WAITING_FILE_LIST] Task Name : " + arcTask.m_strName);
                                }

                                this.overWritePeriod++;

                                lock (this.m_WorkingOverWriteTaskList)
                                {
                                    // Marks the next task as busy, so the condition above blocks
                                    // repeats until that task's thread removes the UID.
                                    this.m_WorkingOverWriteTaskList.Add(nextTask.m_nUID);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per day change on its own thread: for each task of each schedule it deletes
        /// files past their retention on the task's target disk and reports the deleted paths as
        /// REC_FILELIST_DELETE. Camera UIDs not found in the ObjectCenter add null entries to the
        /// camera list.
        /// </summary>
        public void RetentionPeriodCheckProc()
        {
            List<Unit> unitList = this.m_ObjectCenter.GetUnits(typeof(ArchivingSchedule));
            foreach (Unit unit in unitList)
            {
                ArchivingSchedule arcSchedule = unit as ArchivingSchedule;
                if (arcSchedule != null)
                {
                    List<Camera> lstCamera = new List<Camera>();
                    foreach (uint uid in arcSchedule.m_ArchivingCameraUIDList)
                    {
                        Camera camera = this.FindCameraFromUID(uid);
                        lstCamera.Add(camera);
                    }

                    foreach (ArchivingTask arcTask in arcSchedule.m_ArchivingTaskList)
                    {
                        RequestFileListObj checkDeleteReq = new RequestFileListObj();
                        checkDeleteReq.lstRecFilePath = ArchiveFileLib.ArchiveFileLib.DeleteRetentionPeriodCheckedFile(lstCamera, arcTask.m_ArchivingTargetDisk);

                        NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][RetentionPeriodCheckProc][FileDelete] Schedule Name : " + arcSchedule.m_strName + " && Target Drive : " + arcTask.m_ArchivingTargetDisk);

                        IManInputSink sink = base.GetInputSink(MAN_TYPE.ARCHIVEING);
                        EventObj evtObj = new EventObj();
                        evtObj.m_lstData.Add(checkDeleteReq);
                        evtObj.m_nCommand = EVENT_TYPE.REC_FILELIST_DELETE;
                        sink.OnEvent(evtObj);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first task with the UID, or null.
        /// </summary>
        private ArchivingTask FindArchivingTaskFromUID(ArchivingSchedule arcSchedule, uint targetUID)
        {
            ArchivingTask result = null;
            foreach (ArchivingTask arcTask in arcSchedule.m_ArchivingTaskList)
            {
                if (arcTask.m_nUID == targetUID)
                {
                    result = arcTask;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Searches every schedule's task list and returns the first schedule holding the task UID,
        /// or null.
        /// </summary>
        private ArchivingSchedule FindArchivingScheduleFromTaskUID(uint targetUID)
        {
            List<Unit> unitList = this.m_ObjectCenter.GetUnits(typeof(ArchivingSchedule));
            foreach (Unit unit in unitList)
            {
                ArchivingSchedule arcSchedule = unit as ArchivingSchedule;
                if (arcSchedule != null)
                {
                    foreach (ArchivingTask arcTask in arcSchedule.m_ArchivingTaskList)
                    {
                        if (arcTask.m_nUID == targetUID)
                        {
                            return arcSchedule;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first schedule that lists the camera, so a camera in several schedules maps
        /// to whichever is found first.
        /// </summary>
        private ArchivingSchedule FindArchivingScheduleFromCameraUID(uint targetUID)
        {
            List<Unit> unitList = this.m_ObjectCenter.GetUnits(typeof(ArchivingSchedule));
            foreach (Unit unit in unitList)
            {
                ArchivingSchedule arcSchedule = unit as ArchivingSchedule;
                if (arcSchedule != null)
                {
                    foreach (uint uid in arcSchedule.m_ArchivingCameraUIDList)
                    {
                        if (uid == targetUID)
                        {
                            return arcSchedule;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the UID is unknown or belongs to a unit that is not a schedule.
        /// </summary>
        private ArchivingSchedule FindArchivingScheduleFromUID(uint targetUID)
        {
            Unit reqUnit = this.m_ObjectCenter.GetUnit(targetUID);
            if (reqUnit != null)
            {
                ArchivingSchedule arcSchedule = reqUnit as ArchivingSchedule;
                if (arcSchedule != null)
                {
                    return arcSchedule;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the UID is unknown or belongs to a unit that is not a camera.
        /// </summary>
        private Camera FindCameraFromUID(uint targetUID)
        {
            Unit reqUnit = this.m_ObjectCenter.GetUnit(targetUID);
            if (reqUnit != null)
            {
                Camera camera = reqUnit as Camera;
                if (camera != null)
                {
                    return camera;
                }
            }

            return null;
        }

        private ArchivingTaskThread FindArchivingTaskThreadFromUID(uint targetUID)
        {
            ArchivingTaskThread result = null;
            // Locked because request handlers add and remove entries while task threads search.
            lock (this.m_ArchivingTaskThreadList)
            {
                foreach (ArchivingTaskThread arcTaskThread in this.m_ArchivingTaskThreadList)
                {
                    if (arcTaskThread.m_TaskUID == targetUID)
                    {
                        result = arcTaskThread;
                        break;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Looks only at the drive letter of the first path; an empty list gives false.
        /// </summary>
        private bool IsArchivingSourceDisk(RequestFileListObj reqObj)
        {
            if (reqObj.lstRecFilePath.Count > 0)
            {
                string srcDriveLetter = reqObj.lstRecFilePath[0].Substring(0, 1);
                lock (this.m_StorageServer.m_lstDiskInfo)
                {
                    foreach (DiskInfo diskInfo in this.m_StorageServer.m_lstDiskInfo)
                    {
                        if (diskInfo.m_strName.Equals(srcDriveLetter + ":\\") && diskInfo.m_nDiskStatus == DISK_STATUS.CD)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when a ready drive has less free space than the floor, and keeps the
        /// forbidden list in step. Example: 500 GB total gives 476837 MB × 0 = 0, raised to 38400;
        /// with 30000 MB free the name is added and true is returned; with 50000 MB free it is
        /// removed. A drive that is not ready gives false and leaves the list as it is.
        /// </summary>
        private bool IsOverWriteState(System.IO.DriveInfo driveInfo)
        {
            if (driveInfo.IsReady == false)
            {
                return false;
            }

            // Integer division rounds down to whole megabytes before the percentage is applied.
            long overWriteFreeSpace = (long)((driveInfo.TotalSize / MEGABYTE_BYTES) * DISK_OVERWRITE_SPACE_PERCENT);

            // DISK_OVERWRITE_SPACE_PERCENT 값이 0인 경우 MIN_OVERWRITE_SPACE 값으로 대체
            if (overWriteFreeSpace < MIN_OVERWRITE_SPACE)
            {
                overWriteFreeSpace = MIN_OVERWRITE_SPACE;
            }

            if ((driveInfo.AvailableFreeSpace / MEGABYTE_BYTES) < overWriteFreeSpace)
            {
                lock (this.m_ForbiddenWriteDiskList)
                {
                    if (this.m_ForbiddenWriteDiskList.IndexOf(driveInfo.Name) < 0)
                    {
                        this.m_ForbiddenWriteDiskList.Add(driveInfo.Name);
                    }
                }

                return true;
            }
            else  // 정상상태에 복귀했을 경우
            {
                lock (this.m_ForbiddenWriteDiskList)
                {
                    this.m_ForbiddenWriteDiskList.Remove(driveInfo.Name);
                }

                return false;
            }
        }

        /// <summary>
        /// A task counts as last when no task has a higher priority; with priorities 1, 2, 3 only 3
        /// is last, and two tasks tied at the top would both count as last.
        /// </summary>
        private bool IsLastTaskInSchedule(ArchivingSchedule arcSchedule, ArchivingTask arcTask)
        {
            // arcTask가 Task 리스트의 마지막인지 확인
            foreach (ArchivingTask checkArcTask in arcSchedule.m_ArchivingTaskList)
            {
                if (arcTask.m_Priority < checkArcTask.m_Priority)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first task whose priority equals the target, or null when there is none.
        /// </summary>
        private ArchivingTask FindArchivingTaskFromPriority(ArchivingSchedule arcSchedule, uint targetPriority)
        {
            ArchivingTask result = null;
            foreach (ArchivingTask arcTask in arcSchedule.m_ArchivingTaskList)
            {
                if (arcTask.m_Priority == targetPriority)
                {
                    result = arcTask;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the periods of priorities 1 through the given one, skipping missing priorities;
        /// with periods 7, 30 and 90, priority 2 gives 37.
        /// </summary>
        private int GetTotalPeriodInScheduleFromPriority(ArchivingSchedule arcSchedule, uint priority)
        {
            int totalPeriod = 0;
            for (uint i = 1; i <= priority; i++)
            {
                ArchivingTask arcTask = this.FindArchivingTaskFromPriority(arcSchedule, i);
                if (arcTask != null)
                {
                    totalPeriod += arcTask.m_ArchivingPeriod;
                }
            }

            return totalPeriod;
        }

        //******************************************************************************

        public static ArchivingControl GetInstance()
        {
            return m_ArchivingControl;
        }

        /// <summary>
        /// Sends ARC_SERVICE_ST carrying an ArchiveServer object to the ARCHIVEING sink and always
        /// returns 0.
        /// </summary>
        public override int StartService()
        {
            EventObj evtObj = new EventObj();

            evtObj.m_nCommand = EVENT_TYPE.ARC_SERVICE_ST;
            ArchiveServer dummyServer = new ArchiveServer();
            evtObj.m_lstData.Add(dummyServer);

            List<MAN_TYPE> manTypeList = new List<MAN_TYPE>();
            manTypeList.Add(MAN_TYPE.ARCHIVEING);
            this.OnEventEx(evtObj, manTypeList);

            return 0;
        }

        public override int PauseService()
        {
            return 0;
        }

        public override int ContinueService()
        {
            return 0;
        }

        public override int StopService()
        {
            return 0;
        }

        #region 인터페이스 구현

        /// <summary>
        /// Creates a sink bound to this manager, keeps it so GetInputSink can find it, and connects
        /// it to the given input.
        /// </summary>
        public override int AcceptInput(IManInput Input)
        {
            IManInputSink sink = new ISystemInputSink(this);


            this.m_lstInputSink.Add(sink);
            // GUI - CORE 이벤트 연동 사용 방법 : Input 품에 Sink를 연결해준다.
            sink.AcceptInput(Input);

            return 0;
        }

        /// <summary>
        /// Sends the event to the sink of each listed manager type; types with no sink are skipped,
        /// and 0 is always returned.
        /// </summary>
        public int OnEventEx(EventObj EvtObj, List<MAN_TYPE> lstManType)
        {
            IManInputSink pManInputSink;
            foreach (MAN_TYPE i in lstManType)
            {
                pManInputSink = base.GetInputSink(i);
                if (pManInputSink != null)
                {
                    pManInputSink.OnEvent(EvtObj);   // 해당 요청을 시스템에 알림.
                }
            }
            return 0;
        }

        /// <summary>
        /// Sends one WAITING_FILE_LIST request per camera in the schedule, dated back by the sum of
        /// periods up to this task; e.g. priority 2 with periods 7 and 30 asks for the files of 37
        /// days ago.
        /// </summary>
        private void Evt_WaitingFileList(ArchivingSchedule arcSchedule, ArchivingTask arcTask)
        {
            IManInputSink sink = base.GetInputSink(MAN_TYPE.ARCHIVEING);

            int totalPeriod = this.GetTotalPeriodInScheduleFromPriority(arcSchedule, arcTask.m_Priority);

            // 우선순위에 등록되어있는 카메라 리스트 순환 후, 아카이빙 Server에게 파일리스트 조회 request 전송
            List<uint> uidList = arcSchedule.m_ArchivingCameraUIDList;
            foreach (uint uid in uidList)
            {
                RequestFileListObj req = new RequestFileListObj();
                req.nCameraUID = uid;
                req.nTaskUID = arcTask.m_nUID;
                req.dtTargetDate = DateTime.Now.AddDays(-totalPeriod);

                EventObj evtObj = new EventObj();
                evtObj.m_lstData.Add(req);
                evtObj.m_nCommand = EVENT_TYPE.WAITING_FILE_LIST;
                sink.OnEvent(evtObj);

                NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][Evt_WaitingFileList] Task Name : " + arcTask.m_strName + "  //  CameraUID : " + uid + "   //  TargetDate : " + req.dtTargetDate.ToString());
            }
        }

        /// <summary>
        /// Dispatches by command; ADD_OBJECT and ARCHIVING_ADD_OBJECT share one handler, and
        /// unknown commands return 0.
        /// </summary>
        public override int Request(RequestObj ReqObj)
        {
            switch (ReqObj.m_nCommand)
            {
                case REQ_TYPE.ADD_OBJECT:
                    return this.Req_AddObject(ReqObj);
                case REQ_TYPE.ARCHIVING_ADD_OBJECT:
                    return this.Req_AddObject(ReqObj);
                case REQ_TYPE.UPDATE_OBJECT:
                    return this.Req_UpdateObject(ReqObj);
                case REQ_TYPE.DELETE_OBJECT:
                    return this.Req_DeleteObject(ReqObj);
                case REQ_TYPE.STORAGE_CONNECT:
                    return this.Req_StorageConnect(ReqObj);
                case REQ_TYPE.REC_FILELIST_SEND:
                    return this.Req_ReceiveFileListFromREC(ReqObj);
                case REQ_TYPE.RECORD_DELETE:
                    return this.Req_RecordDelete(ReqObj);
                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Only returns the request to its requestor.
        /// </summary>
        public int Req_StorageConnect(RequestObj ReqObj)
        {
            OnResponseEx(ReqObj);
            return 0;
        }

        /// <summary>
        /// Adds cameras and schedules to the ObjectCenter and replaces the storage server with a
        /// copy. For each task of a new schedule a thread is made only if none exists for that UID,
        /// and it is added to the list before Start so that ArchivingProc finds its own entry. Each
        /// element is cast to Unit and throws if it is not one.
        /// </summary>
        public int Req_AddObject(RequestObj ReqObj)
        {
            foreach (BaseObj bObj in ReqObj.m_lstData)
            {
                Unit unitRecord = (Unit)bObj;
                switch (unitRecord.m_nType)
                {
                    case UNIT_TYPE.CAMERA:
                        Unit cameraUnit = unitRecord;
                        this.m_ObjectCenter.AddUnit(ref cameraUnit);
                        NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][ADD_OBJECT][CAMERA]");
                        break;
                    case UNIT_TYPE.ARCHIVING_SCHEDULE:
                        Unit scheduleUnit = unitRecord;
                        this.m_ObjectCenter.AddUnit(ref scheduleUnit);
                        NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][ADD_OBJECT][SCHEDULE]");

                        // ArchivingTaskThread 생성
                        ArchivingSchedule arcSchedule = scheduleUnit as ArchivingSchedule;
                        if (arcSchedule != null)
                        {
                            foreach (ArchivingTask arcTask in arcSchedule.m_ArchivingTaskList)
                            {
                                ArchivingTaskThread tmpArcTaskThread = this.FindArchivingTaskThreadFromUID(arcTask.m_nUID);

                                if (tmpArcTaskThread == null)
                                {
                                    tmpArcTaskThread = new ArchivingTaskThread();
                                    tmpArcTaskThread.m_TaskUID = arcTask.m_nUID;

                                    tmpArcTaskThread.m_TaskThread = new Thread(new ParameterizedThreadStart(ArchivingProc));
                                    lock (this.m_ArchivingTaskThreadList)
                                    {
                                        this.m_ArchivingTaskThreadList.Add(tmpArcTaskThread);
                                    }

                                    tmpArcTaskThread.m_TaskThread.Start(arcTask.m_nUID);

                                    NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][ADD_OBJECT][Create Task Thread] Task Name : " + arcTask.m_strName);
                                }
                            }
                        }

                        break;
                    case UNIT_TYPE.STORAGE_SERVER:
                        this.m_StorageServer = ((StorageServer)unitRecord).Copy();
                        break;
                }
            }

            return 0;
        }

        /// <summary>
        /// DISK_INFO replaces existing entries matched by name; an entry whose name is not already
        /// in the list is dropped.
        /// </summary>
        public int Req_UpdateObject(RequestObj ReqObj)
        {
            switch (ReqObj.m_nSubCommand)
            {
                case SUB_REQ_TYPE.DISK_INFO:
                    for (int i = 0; i < ReqObj.m_lstData.Count; ++i)
                    {
                        DiskInfo newDiskInfo = ReqObj.m_lstData[i] as DiskInfo;
                        if (newDiskInfo == null)
                        {
                            continue;
                        }

                        // 현재 핫스왑 처리를 하지 않고 있음.
                        // The list is locked because the overwrite timer and the task threads read it.
                        lock (this.m_StorageServer.m_lstDiskInfo)
                        {
                            for (int j = 0; j < this.m_StorageServer.m_lstDiskInfo.Count; ++j)
                            {
                                DiskInfo oldDiskInfo = this.m_StorageServer.m_lstDiskInfo[j];
                                if (oldDiskInfo.m_strName == newDiskInfo.m_strName)
                                {
                                    // Removing and inserting at the same index keeps the disk's
                                    // place in the list.
                                    this.m_StorageServer.m_lstDiskInfo.RemoveAt(j);
                                    this.m_StorageServer.m_lstDiskInfo.Insert(j, newDiskInfo);
                                    break;
                                }
                            }
                        }
                    }
                    break;

                case SUB_REQ_TYPE.UPDATE_ARCHIVING_INFO:
                    this.Req_UpdateArchivingSchedule(ReqObj);
                    break;
                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Applies an edited schedule: it reads the old one, stores the new one under the same UID,
        /// aborts the threads of tasks that were dropped and starts threads for tasks that are new.
        /// Tasks kept in both lists keep their running thread, which reads the new schedule on its
        /// next pass.
        /// </summary>
        public int Req_UpdateArchivingSchedule(RequestObj ReqObj)
        {
            ArchivingSchedule updateArcSchedule = null;
            ArchivingSchedule originArcSchedule = null;
            ArchivingTask delArcTask = null;
            List<ArchivingTask> originTaskList = new List<ArchivingTask>();
            List<ArchivingTask> delTaskList = new List<ArchivingTask>();

            foreach (BaseObj bObj in ReqObj.m_lstData)
            {
                Unit unitRecord = (Unit)bObj;
                if (unitRecord.m_nType == UNIT_TYPE.ARCHIVING_SCHEDULE)
                {
                    updateArcSchedule = unitRecord as ArchivingSchedule;
                }

                if(updateArcSchedule != null)
                {     
                    // 1. ObjectCenter로 부터 이전 Schedule UID에 해당하는 스케줄 정보를 얻어냄
                    // The previous schedule is read before the new one overwrites it under the
                    // same UID.
                    originArcSchedule = this.FindArchivingScheduleFromUID(updateArcSchedule.m_nUID);

                    // 2. 수정된 스케줄을 GUI로부터 받아 ObjectCenter에 덮어쓰기
                    Unit newUpdateArcSchedule = updateArcSchedule;
                    this.m_ObjectCenter.AddUnit(ref newUpdateArcSchedule);

                    NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][Req_UpdateArchivingSchedule][Update Archiving Schedule] Schedule Name : " + updateArcSchedule.m_strName);
                    
                    // 3. 이전값 스케줄의 Task 리스트에 포함된 Task UID를 뒤져 현재 스케줄과 비교 후 Task가 없는 경우 해당 Task의 쓰레드 Abort처리
                    foreach (ArchivingTask originTask in originArcSchedule.m_ArchivingTaskList)
                    {
                        // Each old task starts out marked for removal and is unmarked below if the
                        // new schedule still has its UID.
                        delArcTask = originTask;
                        
                        foreach (ArchivingTask checkTask in updateArcSchedule.m_ArchivingTaskList)
                        {
                            if (originTask.m_nUID == checkTask.m_nUID)
                            {
                                delArcTask = null;  // 현재 스케줄에 기존 Task가 존재할 경우, 삭제예약취소
                            }
                        }

                        if (delArcTask != null)  // 삭제 예약
                        {
                            delTaskList.Add(delArcTask);
                        }
                    }

                    foreach (ArchivingTask tmpTask in delTaskList)
                    {
                        ArchivingTaskThread arcTaskThread = this.FindArchivingTaskThreadFromUID(tmpTask.m_nUID);
                        if (arcTaskThread != null)
                        {
                            // The thread is aborted first and then removed from the list, so
                            // lookups by UID no longer return it.
                            arcTaskThread.m_TaskThread.Abort();
                            lock (this.m_ArchivingTaskThreadList)
                            {
                                this.m_ArchivingTaskThreadList.Remove(arcTaskThread);

                                NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][Req_UpdateArchivingSchedule][Remove Task Thread] Task Name : " + tmpTask.m_strName);
                            }
                        }
                    }

                    // 4. Task 리스트에 포함된 Task UID를 뒤져 이전 스케줄에 포함되어 있던 Task가 아닌경우 Task, ArchiveThread 생성
                    foreach (ArchivingTask checkTask in updateArcSchedule.m_ArchivingTaskList)
                    {
                        ArchivingTaskThread arcTaskThread = this.FindArchivingTaskThreadFromUID(checkTask.m_nUID);
                        if (arcTaskThread == null)
                        {
                            ArchivingTaskThread tmpArcTaskThread = new ArchivingTaskThread();
                            tmpArcTaskThread.m_TaskUID = checkTask.m_nUID;

                            tmpArcTaskThread.m_TaskThread = new Thread(new ParameterizedThreadStart(ArchivingProc));
                            lock (this.m_ArchivingTaskThreadList)
                            {
                                this.m_ArchivingTaskThreadList.Add(tmpArcTaskThread);
                            }

                            tmpArcTaskThread.m_TaskThread.Start(checkTask.m_nUID);

                            NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][Req_UpdateArchivingSchedule][Create Task Thread] Task Name : " + checkTask.m_strName);
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// A camera is only removed from the ObjectCenter; a schedule first has its task threads
        /// aborted and removed, then is deleted itself.
        /// </summary>
        public int Req_DeleteObject(RequestObj ReqObj)
        {
            foreach (BaseObj bObj in ReqObj.m_lstData)
            {
                Unit unitRecord = (Unit)bObj;
                switch (unitRecord.m_nType)
                {
                    case UNIT_TYPE.CAMERA:
                        this.m_ObjectCenter.DeleteUnit(unitRecord.m_nUID);

                        NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][Req_DeleteObject][Delete Camera] Camera UID : " + unitRecord.m_nUID);
                        break;

                    case UNIT_TYPE.ARCHIVING_SCHEDULE:
                        ArchivingSchedule arcSchedule = this.FindArchivingScheduleFromUID(unitRecord.m_nUID);
                        
                        // 스케줄이 가지고 있던 Task Thread 종료
                        foreach (ArchivingTask checkTask in arcSchedule.m_ArchivingTaskList)
                        {
                            ArchivingTaskThread arcTaskThread = this.FindArchivingTaskThreadFromUID(checkTask.m_nUID);
                            if (arcTaskThread != null)
                            {
                                arcTaskThread.m_TaskThread.Abort();
                                lock (this.m_ArchivingTaskThreadList)
                                {
                                    this.m_ArchivingTaskThreadList.Remove(arcTaskThread);
                                    NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][Req_DeleteObject][Remove Task Thread] Task Name : " + checkTask.m_strName);
                                }
                            }
                        }


                        this.m_ObjectCenter.DeleteUnit(arcSchedule.m_nUID);

                        NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][Req_DeleteObject][Remove Schedule] Schedule Name : " + arcSchedule.m_strName);
                        break;
                }
            }

            return 0;
        }

        /// <summary>
        /// Routes each file list to the queue of the task thread named by nTaskUID, where
        /// ArchivingProc picks it up.
        /// </summary>
        public int Req_ReceiveFileListFromREC(RequestObj ReqObj)
        {
            foreach (RequestFileListObj reqObj in ReqObj.m_lstData)
            {
                ArchivingTaskThread arcTaskThread = this.FindArchivingTaskThreadFromUID(reqObj.nTaskUID);
                if (arcTaskThread == null)
                {
                    // The task was removed, so no thread is left to archive its list.
                    continue;
                }

                lock (arcTaskThread.m_TaskQueue)
                {
                    arcTaskThread.m_TaskQueue.Enqueue(reqObj);
                }
            }                

            return 0;
        }

        /// <summary>
        /// Returns 1 for an empty request; otherwise, for each camera, deletes all its archived
        /// recordings on every target disk of the first schedule that lists it, and returns 0.
        /// </summary>
        public int Req_RecordDelete(RequestObj ReqObj)
        {
            if (ReqObj.m_lstData.Count == 0)
            {
                NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][RECORD_DELETE][Req_RecordDelete] ReqObj.lstData is Empty!!");
                return 1;
            }

            foreach (BaseObj bObj in ReqObj.m_lstData)
            {
                RecordDeleteInfo delRecInfoObj = bObj as RecordDeleteInfo;
                if (delRecInfoObj != null)
                {
                    ArchivingSchedule scheduleObj = this.FindArchivingScheduleFromCameraUID(delRecInfoObj.m_nCameraUID);
                    if (scheduleObj == null)
                    {
                        // A camera in no schedule has no target disk to search.
                        continue;
                    }

                    foreach (ArchivingTask taskObj in scheduleObj.m_ArchivingTaskList)
                    {
                        ArchiveFileLib.ArchiveFileLib.DeleteAllRecordFromCameraOID(delRecInfoObj.m_byteCameraOID, taskObj.m_ArchivingTargetDisk);
                    }

                    string strOID = "";
                    // The OID is turned into a string only for the log line.
                    NVRUtil.ConvertbyteOIDTostrOID(ref strOID, delRecInfoObj.m_byteCameraOID);

                    NVRUtil.OutputDebugString(NVRConst.DEBUG_LEVEL_MIN, this, "[ARC][RECORD_DELETE][Req_RecordDelete] DELETE_COMPLETE FROM CAMERA OID : " + strOID);
                }
            }

            return 0;
        }

        /// <summary>
        /// Sends the response to the manager that made the request: 1 when no requestor can be
        /// popped, -1 when that manager has no sink or an exception is thrown, otherwise the sink's
        /// own result.
        /// </summary>
        public int OnResponseEx(RequestObj ResObj)
        {
            MAN_TYPE RetMan = MAN_TYPE.INVALID;// 반신 주소
            uint RetID = 0;

            IManInputSink manInputSink = null;
            try
            {
                if (ResObj.PopRequestor(ref RetMan, ref RetID) < 0)
                    return 1;

                if ((manInputSink = base.GetInputSink(RetMan)) == null)
                {
                    return -1;
                }
                else
                {
                    return manInputSink.OnResponse(ResObj);   // 최종적으로 UI에 그림.
                }
            }
            catch (System.Exception)
            {
                return -1;
            }
        }
        #endregion

    }
}
