using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CommonLib;
using CommonLib.Units;
using CommonUtil;

namespace ArchiveFileLib
{
    /// <summary>
    /// Archives and deletes record files. A record file is &lt;drive&gt;\...\&lt;camera OID&gt;\&lt;yyyyMMdd&gt;\&lt;file&gt;;
    /// its archive on target disk T is T:\&lt;ARCHIVE_FOLDER&gt;\&lt;camera OID&gt;\&lt;yyyyMMdd&gt;\&lt;file&gt;.
    /// </summary>
    public static class ArchiveFileLib
    {
        private const string ARCHIVE_FOLDER = "Archive";
        private const string DATE_FORMAT = "yyyyMMdd";

        /// <summary>
        /// The path of parts below the archive folder of a target disk.
        /// </summary>
        private static string GetArchivePath(DRIVE_INDEX targetDisk, params string[] parts)
        {
            string path = Path.Combine(Utility.ConvertDriveIndexToDiskName(targetDisk) + ":\\", ARCHIVE_FOLDER);
            foreach (string part in parts)
            {
                path = Path.Combine(path, part);
            }
            return path;
        }

        /// <summary>
        /// Writes each record of the request to its archive path on the target disk through
        /// writeArchive, making folders and overwriting.
        /// </summary>
        public static RequestFileListObj ArchiveRecords(RequestFileListObj reqObj, DRIVE_INDEX targetDisk, Action<Stream, Stream> writeArchive)
        {
            RequestFileListObj result = new RequestFileListObj();
            result.nCameraUID = reqObj.nCameraUID;
            result.nTaskUID = reqObj.nTaskUID;
            result.dtTargetDate = reqObj.dtTargetDate;

            foreach (string recFilePath in reqObj.lstRecFilePath)
            {
                string dateFolder = Path.GetDirectoryName(recFilePath);
                string oidFolder = Path.GetDirectoryName(dateFolder);
                string archivePath = GetArchivePath(targetDisk, Path.GetFileName(oidFolder), Path.GetFileName(dateFolder), Path.GetFileName(recFilePath));

                Directory.CreateDirectory(Path.GetDirectoryName(archivePath));
                using (FileStream source = File.OpenRead(recFilePath))
                using (FileStream archive = File.Create(archivePath))
                {
                    writeArchive(source, archive);
                }

                result.lstRecFilePath.Add(recFilePath);
                result.lstArchivedFilePath.Add(archivePath);
            }

            return result;
        }

        public static RequestFileListObj ArchivngRecord(RequestFileListObj reqObj, DRIVE_INDEX targetDisk)
        {
            return ArchiveRecords(reqObj, targetDisk, (source, archive) => source.CopyTo(archive));
        }

        public static void DeleteRecordAfterArchiving(RequestFileListObj archivedObj)
        {
            foreach (string recFilePath in archivedObj.lstRecFilePath)
            {
                File.Delete(recFilePath);
            }
        }

        /// <summary>
        /// Deletes, for each camera, the files of the oldest date found among these cameras' date
        /// folders on the target disk, and returns their paths.
        /// </summary>
        public static List<string> DeleteOldestDateFile(List<Camera> lstCamera, DRIVE_INDEX targetDisk)
        {
            List<string> deletedFiles = new List<string>();
            List<Dictionary<DateTime, string>> lstDateFolders = lstCamera.Select(camera => GetDateFolders(camera, targetDisk)).ToList();
            if (lstDateFolders.All(dateFolders => dateFolders.Count == 0))
            {
                return deletedFiles;
            }

            DateTime oldestDate = lstDateFolders.SelectMany(dateFolders => dateFolders.Keys).Min();
            foreach (Dictionary<DateTime, string> dateFolders in lstDateFolders)
            {
                string dateFolder;
                if (dateFolders.TryGetValue(oldestDate, out dateFolder))
                {
                    DeleteFolder(dateFolder, deletedFiles);
                }
            }

            return deletedFiles;
        }

        /// <summary>
        /// Deletes, for each camera, its date folders older than today less its retention period,
        /// and returns the paths of their files.
        /// </summary>
        public static List<string> DeleteRetentionPeriodCheckedFile(List<Camera> lstCamera, DRIVE_INDEX targetDisk)
        {
            List<string> deletedFiles = new List<string>();

            foreach (Camera camera in lstCamera)
            {
                foreach (KeyValuePair<DateTime, string> dateFolder in GetDateFolders(camera, targetDisk))
                {
                    if (dateFolder.Key < DateTime.Today.AddDays(-camera.m_nRetentionPeriod))
                    {
                        DeleteFolder(dateFolder.Value, deletedFiles);
                    }
                }
            }

            return deletedFiles;
        }

        public static void DeleteAllRecordFromCameraOID(byte[] byteCameraOID, DRIVE_INDEX targetDisk)
        {
            string cameraFolder = GetCameraFolder(byteCameraOID, targetDisk);
            if (Directory.Exists(cameraFolder))
            {
                Directory.Delete(cameraFolder, true);
            }
        }

        private static string GetCameraFolder(byte[] byteCameraOID, DRIVE_INDEX targetDisk)
        {
            string strOID = "";
            NVRUtil.ConvertbyteOIDTostrOID(ref strOID, byteCameraOID);
            return GetArchivePath(targetDisk, strOID);
        }

        /// <summary>
        /// The camera's date folders on the target disk by their date; none for a null camera.
        /// </summary>
        private static Dictionary<DateTime, string> GetDateFolders(Camera camera, DRIVE_INDEX targetDisk)
        {
            Dictionary<DateTime, string> dateFolders = new Dictionary<DateTime, string>();
            if (camera == null)
            {
                return dateFolders;
            }

            string cameraFolder = GetCameraFolder(camera.m_byteCameraOID, targetDisk);
            if (Directory.Exists(cameraFolder))
            {
                foreach (string folder in Directory.GetDirectories(cameraFolder))
                {
                    DateTime date;
                    if (DateTime.TryParseExact(Path.GetFileName(folder), DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        dateFolders.Add(date, folder);
                    }
                }
            }

            return dateFolders;
        }

        private static void DeleteFolder(string folder, List<string> deletedFiles)
        {
            deletedFiles.AddRange(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
            Directory.Delete(folder, true);
        }
    }
}
