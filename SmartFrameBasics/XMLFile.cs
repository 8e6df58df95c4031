using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace SmartFrame.Basic
{
    /// <summary>
    /// The schema check and the per-block MD5 check used when loading XML download files.
    /// </summary>
    public class XMLFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XMLFile"/> class.
        /// </summary>
        public XMLFile()
        {
            // This is resolved next to the executing assembly, not in the working directory.
            xsdFileName = "xml_download_file_shema.xsd";
        }
        /// <summary>
        /// Gets or sets the name of the XSD file.
        /// </summary>
        /// <value>
        /// The name of the XSD file.
        /// </value>
        public string xsdFileName
        {
            get;
            set;
        }

        private bool CheckErrorOccured = false;
        private string CheckErrorMessage =  "";
        
        /// <summary>
        /// Checks the specified filename.
        /// </summary>
        /// <param name="Filename">The filename.</param>
        /// <returns></returns>
        public bool Check(string Filename)
        {
            var settings = new XmlReaderSettings();
            string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            settings.Schemas.Add(null, executingPath + "\\" + xsdFileName);
            settings.ValidationType = ValidationType.Schema;

            // Warnings are only added to the message. Only Error severity makes Check return
            // false.
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(settings_ValidationEventHandler);
            CheckErrorOccured = false;
            CheckErrorMessage = "";
            // Reading to the end is what drives validation. Malformed XML throws XmlException
            // instead of returning false.
            using (var reader = XmlReader.Create(Filename, settings))
                while (reader.Read()){};

            return !CheckErrorOccured;
        }

        void settings_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            CheckErrorMessage += e.Message + "\n";
            CheckErrorOccured |= e.Severity == System.Xml.Schema.XmlSeverityType.Error;
        }

        private static string getMd5Hash(byte[] input)
        {
            MD5 md5Hash = MD5.Create();
            // Compute the hash of the input bytes.
            byte[] data = md5Hash.ComputeHash(input);

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // This gives 32 lower-case hex digits. The comparison below ignores case, so an
                // upper-case md5 attribute still matches.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Verifies the MD5 hash.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="hash">The hash.</param>
        /// <returns></returns>
        public static bool verifyMd5Hash(List<byte> input, string hash)
        {
            // Hash the input.
            string hashOfInput = getMd5Hash(input.ToArray());

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            return (0 == comparer.Compare(hashOfInput, hash));
        }
    }
}
