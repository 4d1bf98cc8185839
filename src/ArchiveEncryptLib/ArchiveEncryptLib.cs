using System.Security.Cryptography;
using CommonLib;
using CommonLib.Units;

namespace ArchiveEncryptLib
{
    public static class ArchiveEncryptLib
    {
        // The one key of the archives; each file starts with its own random IV.
        private static readonly byte[] KEY =
        {
            0x3A, 0x91, 0x5C, 0x07, 0xE2, 0x4F, 0xB8, 0x16, 0x6D, 0xC3, 0x29, 0x80, 0xF5, 0x1E, 0xA7, 0x52,
            0x0B, 0x64, 0xD9, 0x38, 0x8E, 0x23, 0x7F, 0xC6, 0x45, 0xBA, 0x11, 0x9C, 0x70, 0xE8, 0x2D, 0x53
        };

        /// <summary>
        /// Archives each record encrypted with AES, at the same path as a copy would be, so that it
        /// replaces a copy or reduction made before.
        /// </summary>
        public static RequestFileListObj ArchivngEncrypt(RequestFileListObj reqObj, DRIVE_INDEX targetDisk)
        {
            return ArchiveFileLib.ArchiveFileLib.ArchiveRecords(reqObj, targetDisk, (source, archive) =>
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = KEY;
                    aes.GenerateIV();
                    archive.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(archive, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        source.CopyTo(crypto);
                    }
                }
            });
        }
    }
}
