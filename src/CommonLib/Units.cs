/*
 * Defines the units the manager archives by, all of them BaseObj items carried in request data
 * lists: cameras, schedules that tie cameras to prioritized tasks, and storage servers that list
 * disks. Camera, ArchivingSchedule and StorageServer set m_nType in their constructors.
 * ArchivingTask and ArchiveServer set none, so theirs stays at the default, CAMERA.
 */
using System.Collections.Generic;

namespace CommonLib.Units
{
    public enum UNIT_TYPE
    {
        CAMERA,
        ARCHIVING_SCHEDULE,
        STORAGE_SERVER
    }

    public enum ARCHIVING_TASK_TYPE
    {
        FILE_COPY,
        REDUCE
    }

    /// <summary>
    /// Drive letters A to Z; DD names no valid drive.
    /// </summary>
    public enum DRIVE_INDEX
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        /// <summary>
        /// Utility.ConvertDriveIndexToDiskName returns the enum name, so DD would give the path
        /// root "DD:\".
        /// </summary>
        DD
    }

    /// <summary>
    /// The values of System.IO.DriveType.
    /// </summary>
    public enum DRIVE_TYPE
    {
        UNKNOWN = 0,
        NO_ROOT_DIRECTORY = 1,
        REMOVABLE = 2,
        FIXED = 3,
        NETWORK = 4,
        CDROM = 5,
        RAM = 6
    }

    /// <summary>
    /// CD marks a record disk whose files are deleted once they are archived.
    /// </summary>
    public enum DISK_STATUS
    {
        NORMAL,
        CD
    }

    public class Unit : BaseObj
    {
        public uint m_nUID;
        public UNIT_TYPE m_nType;
        public string m_strName;
    }

    public class Camera : Unit
    {
        /// <summary>
        /// Its bytes, written as upper-case hex with no separators, name the camera's folder under
        /// each archive root.
        /// </summary>
        public byte[] m_byteCameraOID;
        /// <summary>
        /// Retention deletes a date folder whose date is before today less this many days. With 10,
        /// a folder 11 days old goes and one exactly 10 days old stays.
        /// </summary>
        public int m_nRetentionPeriod;  // days

        public Camera()
        {
            m_nType = UNIT_TYPE.CAMERA;
        }
    }

    public class ArchivingSchedule : Unit
    {
        public List<ArchivingTask> m_ArchivingTaskList = new List<ArchivingTask>();
        public List<uint> m_ArchivingCameraUIDList = new List<uint>();
        public bool m_ArchivingOverWriteFlag;

        public ArchivingSchedule()
        {
            m_nType = UNIT_TYPE.ARCHIVING_SCHEDULE;
        }
    }

    public class ArchivingTask : Unit
    {
        public uint m_Priority;  // 1 first
        /// <summary>
        /// The tests clear this to mark a task as locked, and they expect the manager to set it
        /// back once room is made.
        /// </summary>
        public bool m_IsCanWrite = true;
        public DRIVE_INDEX m_ArchivingTargetDisk;
        public ARCHIVING_TASK_TYPE m_ArchivingType;
        public bool m_EncryptEnable;
        public int m_ArchivingPeriod;  // days
    }

    public class DiskInfo : BaseObj
    {
        public string m_strName;
        public DRIVE_TYPE m_nDriveType;
        public DISK_STATUS m_nDiskStatus;
    }

    public class StorageServer : Unit
    {
        public List<DiskInfo> m_lstDiskInfo = new List<DiskInfo>();

        public StorageServer()
        {
            m_nType = UNIT_TYPE.STORAGE_SERVER;
        }

        /// <summary>
        /// A new server holding the same disks in a new list.
        /// </summary>
        public StorageServer Copy()
        {
            StorageServer server = new StorageServer();
            server.m_nUID = m_nUID;
            server.m_strName = m_strName;
            // Only the list is new; the DiskInfo objects in it are shared, so a change to a disk
            // through the copy also shows in the original.
            server.m_lstDiskInfo = new List<DiskInfo>(m_lstDiskInfo);
            return server;
        }
    }

    public class ArchiveServer : Unit
    {
    }

    public class RecordDeleteInfo : BaseObj
    {
        public uint m_nCameraUID;
        public byte[] m_byteCameraOID;
    }
}
