/*
 * Fixes the .vid layout as a 16-byte header, 16 bytes per sample and a 16-byte footer, each made
 * of two 64-bit values, and lists the accepted .vid and .vidx extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SmartFrame.Modules.File.Video
{
    public class VidFile
    {
        static public string[] Extensions= new string[] { ".vid", ".vidx" };

        public const long HeaderSize = sizeof(long) + sizeof(long);   //start clock + clock frequency
        public const long SampleSize = sizeof(long) + sizeof(long);   //clock +  id
        public const long FooterSize = sizeof(long) + sizeof(long);   //endClock + id(sample count)

        /// <summary>
        /// Matches the extension case-insensitively and checks that the file exists; a null path
        /// throws into the catch and gives false.
        /// </summary>
        public static bool IsValid(string filename) {
            try {
                List<string> exts = new List<string>(Extensions);
                var ext = Path.GetExtension(filename).ToLower();
                return exts.Contains(ext) && System.IO.File.Exists(filename);
            } catch { }
            return false;
        }
    }
}
