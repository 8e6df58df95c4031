using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using SmartFrame.App.Manager;

namespace SmartFrame.Tools.File
{
    /// <summary>
    /// This class checks if the given xml file has the correct format
    /// as defined by the given xsd file
    /// </summary>
    public class XMLFile
    {
        private bool CheckErrorOccured;
        private string CheckErrorMessage = "";

        public string xsdFileName { get; set; }

        /// <summary>
        /// initializes a new instance of <see cref="XMLFile"/>
        /// </summary>
        public XMLFile()
        {
            // Resolved against the executing assembly's folder in Check, not the working
            // directory.
            xsdFileName = @"xml_download_file_shema.xsd";
        }

        public static bool verifyMd5Hash(List<byte> input, string hash)
        {
            // getMd5Hash emits lowercase hex, so the ignore-case compare also accepts an uppercase
            // hash. A null input list throws.
            string hashOfInput = getMd5Hash(input.ToArray());
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            return (comparer.Compare(hashOfInput, hash) == 0);
        }

        /// <summary>
        /// This method checks the given xml file against the xsd file given
        /// 
        /// </summary>
        /// <param name="Filename">filepath of the xml-file to be checked</param>
        /// <returns>true id xml-file has the correct format</returns>
        public bool Check(string Filename)
        {
            //Initialize XmlReaderSettings
            var settings = new XmlReaderSettings();

            // The path is joined with a backslash, so it assumes Windows separators.
            var executingPath = Path.GetDirectoryName((Assembly.GetExecutingAssembly().Location));
            settings.Schemas.Add(null, executingPath + @"\"+ xsdFileName);
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler+=new ValidationEventHandler(settings_ValidationEventHandler);

            // Reset per call because the handler writes into shared fields; calls on one instance
            // must not overlap.
            CheckErrorOccured = false;
            CheckErrorMessage = "";
            //Use XmlReader to parse through 
            using (XmlReader reader = XmlReader.Create(Filename , settings))
            {
                while (reader.Read());
            }

            if (CheckErrorOccured)
            {
                ErrorManager.Instance.HandleError(
                    "Error occured while checking xml-file (" + Filename +" against schema:\n" + CheckErrorMessage, SwitchLevel.Error);
            }

            return (!CheckErrorOccured);
        }

        static string getMd5Hash(byte[] input)
        {
            // Create a new instance of the MD5 object.
            MD5 md5 = MD5.Create();

            // Compute the hash of the input bytes.
            byte[] data = md5.ComputeHash(input);

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" keeps leading zeros, so 0x0A becomes "0a" and the 16-byte hash always gives
                // 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            CheckErrorMessage = CheckErrorMessage + e.Message+"\n";
            // Warnings are collected in the message but only errors fail the check, so a file with
            // only warnings passes.
            CheckErrorOccured |= (e.Severity == XmlSeverityType.Error);
        }

    }
}
