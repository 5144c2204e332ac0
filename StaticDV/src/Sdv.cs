/*
 * The result of a verification run, as sdv\check_sdv.xml holds it: the exit code, the drivers with
 * their rules and entry points, and the standalone libraries. The same form serves as the cache of
 * processed libraries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    public class Sdv
    {
        /// <summary>
        /// The folder that a run keeps in the project folder while it works.
        /// </summary>
        public const string TempDirectoryName = "sdv.temp";

        /// <summary>
        /// One description for each exit code, indexed by the code; 0 is success.
        /// </summary>
        public static string[] sdvExitCodeDescriptions = new string[]
        {
            "Static Driver Verifier completed successfully.",
            "Static Driver Verifier failed: the command line or the project settings are not valid.",
            "Static Driver Verifier failed to build the driver. See the Errors tab for the build output.",
            "Static Driver Verifier failed to scan the driver for its entry points.",
            "Static Driver Verifier failed to compile the driver with the rules.",
            "Static Driver Verifier failed while checking the rules.",
            "Static Driver Verifier did not finish and reported no exit code. See the Errors tab and errorlog.txt in the project folder."
        };

        private int _sdvExitCode;
        public int SDVExitCode
        {
            get { return _sdvExitCode; }
            set { _sdvExitCode = value; }
        }

        private List<Driver> _drivers = new List<Driver>();
        public List<Driver> Drivers
        {
            get { return _drivers; }
            set { _drivers = value; }
        }

        private List<StandaloneLibrary> _standaloneLibraries = new List<StandaloneLibrary>();
        public List<StandaloneLibrary> StandaloneLibraries
        {
            get { return _standaloneLibraries; }
            set { _standaloneLibraries = value; }
        }

        /// <summary>
        /// The entry points of all the drivers together.
        /// </summary>
        [XmlIgnore]
        public List<string> EntryPoints
        {
            get
            {
                List<string> entryPoints = new List<string>();
                foreach (Driver driver in _drivers)
                {
                    entryPoints.AddRange(driver.EntryPoints);
                }
                return entryPoints;
            }
        }

        /// <summary>
        /// Reads check_sdv.xml in the folder; null, with a line in the error log of the working
        /// folder, when it cannot be read.
        /// </summary>
        public static Sdv DeserializeSdv(string folder, string workingFolder)
        {
            return FileUtility.Deserialize<Sdv>(Path.Combine(folder, "check_sdv.xml"), workingFolder);
        }

        /// <summary>
        /// Fills StandaloneLibraries from the cache of processed libraries,
        /// StaticDV\sdvcache.xml in the local application data folder. Without a cache the list
        /// stays empty.
        /// </summary>
        public void LoadCacheData(string localAppDataFolder, string currentFolder)
        {
            String cacheFile = Path.Combine(localAppDataFolder, "StaticDV", "sdvcache.xml");
            if (File.Exists(cacheFile))
            {
                Sdv cache = FileUtility.Deserialize<Sdv>(cacheFile, currentFolder);
                if (cache != null)
                {
                    _standaloneLibraries = cache.StandaloneLibraries;
                }
            }
        }
    }

    public class Driver
    {
        private List<Rule> _rules = new List<Rule>();
        public List<Rule> Rules
        {
            get { return _rules; }
            set { _rules = value; }
        }

        private List<Rule> _preprocessedRules = new List<Rule>();
        public List<Rule> PreprocessedRules
        {
            get { return _preprocessedRules; }
            set { _preprocessedRules = value; }
        }

        private List<Rule> _preconditionRules = new List<Rule>();
        public List<Rule> PreconditionRules
        {
            get { return _preconditionRules; }
            set { _preconditionRules = value; }
        }

        private List<string> _entryPoints = new List<string>();
        public List<string> EntryPoints
        {
            get { return _entryPoints; }
            set { _entryPoints = value; }
        }

        /// <summary>
        /// Lines of code.
        /// </summary>
        private int _loc;
        public int Loc
        {
            get { return _loc; }
            set { _loc = value; }
        }
    }

    /// <summary>
    /// A library processed on its own: its folder and its project file's name.
    /// </summary>
    public class StandaloneLibrary
    {
        private string _path;
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        private string _vcxproj;
        public string Vcxproj
        {
            get { return _vcxproj; }
            set { _vcxproj = value; }
        }
    }
}
