/*
 * Pretty-prints JSON text by inserting line breaks and indentation, and deserializes JSON strings
 * into data-contract objects, returning null whenever reading fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SmartFrame.Basic
{
    public static class JSONUtil
    {
        private const string INDENT_STRING = "    ";
        private const string INDENT_STRING_COLON = "  ";
        private const string TAB_STRING = "\t\t";

        public static string Format(string json)
        {
            int indentation = 0;
            int quoteCount = 0;
            bool escaped = false;
            // The let clauses change quoteCount, escaped and indentation as side effects, in
            // order, for each character. Braces, brackets, commas and colons are rewritten only
            // when quotes is even, meaning outside a string literal. A backslash sets escaped for
            // the next character, so an escaped quote does not count. Example: {"a":1} gives a
            // newline, {, a newline and one indent, "a", two tabs, a colon and two spaces, 1, then
            // a newline and }, so the output starts with a line break.
            var result =
                from ch in json
                let quotes = ch == '"' && !escaped ? quoteCount++ : quoteCount
                let esc = (escaped = ch == '\\' && !escaped)
                let colon = ch == ':' && quotes % 2 == 0 ? TAB_STRING + ch + INDENT_STRING_COLON : ch.ToString()
                let lineBreak = ch == ',' && quotes % 2 == 0 ? ch + Environment.NewLine + String.Concat(Enumerable.Repeat(INDENT_STRING, indentation)) : null
                let openChar = (ch == '{' || ch == '[') && quotes % 2 == 0 ? Environment.NewLine + String.Concat(Enumerable.Repeat(INDENT_STRING, indentation)) + ch + Environment.NewLine + String.Concat(Enumerable.Repeat(INDENT_STRING, ++indentation)) : ch.ToString()
                let closeChar = (ch == '}' || ch == ']') && quotes % 2 == 0 ? Environment.NewLine + String.Concat(Enumerable.Repeat(INDENT_STRING, --indentation)) + ch : ch.ToString()
                select lineBreak == null ? openChar.Length > 1 ? openChar : closeChar.Length > 1 ? closeChar : colon : lineBreak;
            return String.Concat(result);
        }

        public static T Create<T>(string json) where T : class
        {
            DataContractJsonSerializer deserializerObject = new DataContractJsonSerializer(typeof(T));
            try
            {
                // The string is turned into UTF-16 bytes before the serializer reads it.
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    // A result that is not a T becomes null, and any exception also gives null, so
                    // callers cannot tell bad JSON from a type mismatch.
                    var obj = deserializerObject.ReadObject(ms) as T;
                    return obj;
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Counterpart for types known only at run time; it returns the object uncast, or null on
        /// any failure.
        /// </summary>
        public static object Create(string json, Type targetType)
        {
            DataContractJsonSerializer deserializerObject = new DataContractJsonSerializer(targetType);
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    var obj = deserializerObject.ReadObject(ms);
                    return obj;
                }
            }
            catch { }
            return null;
        }
    }
}
