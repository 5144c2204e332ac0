/*
 * The resource settings of a verification run, kept in sdv-default.xml: the time and memory that
 * one check may use and the number of threads.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    public class SlamConfig
    {
        /// <summary>
        /// The settings file, in a driver model's data folder or in the project folder.
        /// </summary>
        public const string FileName = "sdv-default.xml";

        /// <summary>
        /// Seconds that one check may take.
        /// </summary>
        private int _timeout;
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Megabytes that one check may use.
        /// </summary>
        private int _spaceout;
        public int Spaceout
        {
            get { return _spaceout; }
            set { _spaceout = value; }
        }

        /// <summary>
        /// Threads to run; 0 means no limit.
        /// </summary>
        private int _numberOfThreads;
        public int NumberOfThreads
        {
            get { return _numberOfThreads; }
            set { _numberOfThreads = value; }
        }

        /// <summary>
        /// Reads sdv-default.xml in the folder; null, with a line in the error log of the working
        /// folder, when it is missing or unreadable.
        /// </summary>
        public static SlamConfig DESerialize(string folder, string workingFolder)
        {
            return FileUtility.Deserialize<SlamConfig>(Path.Combine(folder, FileName), workingFolder);
        }

        /// <summary>
        /// Writes sdv-default.xml in the folder; false, with a line in the error log, on failure.
        /// </summary>
        public Boolean Serialize(string folder, string workingFolder)
        {
            try
            {
                using (FileStream stream = File.Create(Path.Combine(folder, FileName)))
                {
                    new XmlSerializer(typeof(SlamConfig)).Serialize(stream, this);
                }
                return true;
            }
            catch (Exception e)
            {
                FileUtility.AppendToErrorLog(workingFolder, e.Message);
                return false;
            }
        }
    }
}
