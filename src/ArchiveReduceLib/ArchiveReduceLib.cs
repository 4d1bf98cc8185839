using System.IO.Compression;
using CommonLib;
using CommonLib.Units;

namespace ArchiveReduceLib
{
    public static class ArchiveReduceLib
    {
        /// <summary>
        /// Archives each record compressed with GZip, at the same path as a copy would be.
        /// </summary>
        public static RequestFileListObj ArchivngReduce(RequestFileListObj reqObj, DRIVE_INDEX targetDisk)
        {
            return ArchiveFileLib.ArchiveFileLib.ArchiveRecords(reqObj, targetDisk, (source, archive) =>
            {
                using (GZipStream zip = new GZipStream(archive, CompressionMode.Compress))
                {
                    source.CopyTo(zip);
                }
            });
        }
    }
}
