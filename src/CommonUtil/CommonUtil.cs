using System;
using CommonLib.Units;

namespace CommonUtil
{
    public static class NVRConst
    {
        public const int DEBUG_LEVEL_MIN = 0;
    }

    public static class NVRUtil
    {
        public static void OutputDebugString(string message)
        {
            Console.WriteLine(message);
        }

        public static void OutputDebugString(int level, object sender, string message)
        {
            OutputDebugString(message);
        }

        /// <summary>
        /// The OID's bytes as upper-case hex, the name of the camera's folders.
        /// </summary>
        public static void ConvertbyteOIDTostrOID(ref string strOID, byte[] byteOID)
        {
            strOID = BitConverter.ToString(byteOID).Replace("-", "");
        }
    }

    public static class Utility
    {
        /// <summary>
        /// The drive letter of an index: "E" for E.
        /// </summary>
        public static string ConvertDriveIndexToDiskName(DRIVE_INDEX index)
        {
            return index.ToString();
        }
    }
}
