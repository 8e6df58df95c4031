/*
 * Validates XML download files against an XSD schema stored next to the running assembly, and
 * offers an MD5 check for byte data. Check resets its error state and streams through the whole
 * document so every validation event reaches the handler. It then reports whether any of those
 * events was an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Reflection;

namespace SmartFrame.Basic.Download
{
    public class XMLFile
    {
        public XMLFile()
        {
            xsdFileName = "xml_download_file_shema.xsd";
        }
        public String xsdFileName { get; set; }

        private bool CheckErrorOccured = false;
        private String CheckErrorMessage = "";
        public Boolean Check(String Filename)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            string exeDirName = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The schema path is the assembly's folder joined with xsdFileName, which defaults to
            // the name set in the constructor.
            settings.Schemas.Add(null, exeDirName + @"\" + xsdFileName);
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(settings_ValidationEventHandler);
            CheckErrorOccured = false;
            CheckErrorMessage = "";

            // Reading to the end is what triggers validation, and the results arrive only through
            // the handler.
            using (XmlReader reader = XmlReader.Create(Filename, settings))
                while (reader.Read()) ;
            return !CheckErrorOccured;
        }

        public static Boolean verifyMd5Hash(List<byte> input, String hash)
        {
            // Hash the input and compare the hashes
            var sourceHash = getMd5Hash(input.ToArray());

            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            // The comparison ignores case, so upper-case hex hashes match the lower-case output of
            // getMd5Hash.
            return 0 == comparer.Compare(sourceHash, hash);
        }

        private static String getMd5Hash(byte[] input)
        {
            byte[] hash = MD5.Create().ComputeHash(input);
            StringBuilder textHash = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                textHash.Append(hash[i].ToString("x2"));
            }
            return textHash.ToString();
        }

        private void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            CheckErrorMessage = CheckErrorMessage + e.Message + "\n";
            // Warnings are added to the message but don't fail the check. Once an error is seen,
            // the |= keeps the flag set.
            CheckErrorOccured |= e.Severity == XmlSeverityType.Error;
        }
    }
}
