/*
 * File helpers shared by the verifier's object model: the error log that every part writes its
 * failures to, the numbered message table, and copy and delete operations that log instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    /// <summary>
    /// Static helpers; every failure is written to the error log of the working folder that the
    /// caller names.
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// The error log, kept in the working folder.
        /// </summary>
        public const string ErrorLogName = "errorlog.txt";

        /// <summary>
        /// The tool's numbered messages.
        /// </summary>
        private static Dictionary<int, string> messages = new Dictionary<int, string>()
        {
            { 278, "Unable to read the environment variable: no variable name was given." },
            { 279, "Reading the environment variable is not permitted." }
        };

        /// <summary>
        /// Appends the message as one line to errorlog.txt in the folder, creating the file.
        /// </summary>
        public static void AppendToErrorLog(string folder, string message)
        {
            File.AppendAllText(Path.Combine(folder, ErrorLogName), message + Environment.NewLine);
        }

        /// <summary>
        /// Returns the message with the given number, or an empty string for an unknown number.
        /// </summary>
        public static string GetString(int number)
        {
            string message;
            if (messages.TryGetValue(number, out message))
            {
                return message;
            }
            return String.Empty;
        }

        /// <summary>
        /// Copies the file, replacing the destination; a failure goes to the error log.
        /// </summary>
        public static void CopyFile(string source, string destination, string workingFolder)
        {
            try
            {
                File.Copy(source, destination, true);
            }
            catch (Exception e)
            {
                AppendToErrorLog(workingFolder, e.Message);
            }
        }

        /// <summary>
        /// Deletes the file; a failure goes to the error log.
        /// </summary>
        public static void Del(string path, string workingFolder)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                AppendToErrorLog(workingFolder, e.Message);
            }
        }

        /// <summary>
        /// Reads an object from its XML file; null, with a line in the error log, on failure.
        /// </summary>
        internal static T Deserialize<T>(string path, string workingFolder) where T : class
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                AppendToErrorLog(workingFolder, path + ": " + e.Message);
                return null;
            }
        }
    }
}
