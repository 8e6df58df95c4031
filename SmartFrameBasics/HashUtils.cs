/*
 * Returns the 16-byte MD5 digest of a file, streaming its contents; the stream and the hasher are
 * disposed afterwards.
 */
using System.IO;
using System.Security.Cryptography;

namespace SmartFrame.Basic
{
    public static class HashUtils
    {
        public static byte[] CalcHashMD5(string filename)
        {
            using (var stream = File.OpenRead(filename))
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return md5.ComputeHash(stream);
            }
        }        
    }
}
