using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;

namespace BuildEnvironmentPluginBaseClass
{
    /// <summary>
    /// A class that contains information about the build environment
    /// This class is extended by classes that are specific to build environment
    /// </summary>
    public class BuildEnvironment
    {
        #region Private variables
        private string rootPath;
        private string beType;
        private string buildtype;  // Driver Build type chk, fre
        private string buildarch;  // 32-bit (x86), 64-bit (amd64 or ia64)
        private string wdmpath;   // Wdm.h (DDK) path
        private string driverOutputPath; // Output path for the driver
        private string mincludepath;
        private string ifspath; // Include paths for IFS people - AdoInt.h   
        private string ntddkpath; // ntddk.h & ntifs.h 
        private string sdvpath; // Path to SDV installation
        private string projectfile; // Project file
        private string drivertype; // Driver type kmdf, wdm, ndis, ufx etc
        private bool isSupported = false; // Driver type supported yes or no
        private bool isProjectConfigurationSupported = true; // Project configuration supported yes or no
        private string kmdfincludepath; // Path to KDMF includes
        private string publicroot; // Path to public root of build tree
        private string buildcommand; // Build command
        private string prebuildcommandfile; // Pre Build command file
        private string postbuildcommandfile; // Post Build command file
        private string buildlog; // Build log file
        private string builderror; // Build error file
        private string projectConfiguration;
        #endregion

        #region Public Interface
        /// Root path for build environment
        [XmlElement(ElementName = "BuildEnvironmentRootPathBaseClass")]
        public string BuildEnvironmentRootPath
        {
            get
            {
                return rootPath;
            }
            set
            {
                // Null or empty input is ignored and the previous value stays. XML deserialization
                // calls the setter for each element present, so an empty element never clears a
                // value set earlier or by a derived class.
                if (!String.IsNullOrEmpty(value))
                {
                    // A value naming a directory that does not exist is stored as an empty string,
                    // not kept as given, so after loading a missing path reads back as "" rather
                    // than null or the old value.
                    rootPath = SetPath(value);
                }
            }
        }

        /// <summary>
        /// Returns the trimmed path only when the directory exists at the moment of the call; a
        /// null or nonexistent path gives an empty string. The existence check runs on the
        /// untrimmed text, so a path with surrounding spaces may fail it.
        /// </summary>
        private static string SetPath(string path)
        {
            if (path == null)
            {
                return String.Empty;
            }
            else
            {
                // Checked at set time only: a directory created later, or removed after loading,
                // is not reflected in the stored value.
                if (System.IO.Directory.Exists(path) == true)
                {
                    return path.Trim();
                }
                return String.Empty;
            }
        }

        /// Name of the build environment type class
        [XmlElement(ElementName = "BuildEnvironmentTypeBaseClass")]
        public string BuildEnvironmentType
        {
            get
            {
                return beType;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    beType = value;
                }
            }
        }

        /// Driver Build type chk, fre
        [XmlElement(ElementName = "BuildType")]
        public string BuildType
        {
            get
            {
                return buildtype;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    buildtype = value;
                }
            }
        }

        /// 32-bit (x86), 64-bit (amd64 or ia64)
        [XmlElement(ElementName = "BuildArchitecture")]
        public string BuildArch
        {
            get
            {
                return buildarch;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    buildarch = value;
                }
            }
        }

        /// Wdm.h (DDK) path
        [XmlElement(ElementName = "WdmIncludePath")]
        public string WdmPath
        {
            get
            {
                return wdmpath;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    wdmpath = value;
                }
            }
        }

        /// Output path for the driver
        [XmlElement(ElementName = "DriverOutputPath")]
        public string DriverOutputPath
        {
            get
            {
                return driverOutputPath;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    driverOutputPath = value;
                }
            }
        }

        /// <summary>
        /// The setter keeps the value as given; unlike the root and SDV paths, no existence check
        /// is made.
        /// </summary>
        [XmlElement(ElementName = "IncludePath")]
        public string IncludePath
        {
            get
            {
                return mincludepath;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    mincludepath = value;
                }
            }
        }

        /// Include paths for IFS people - AdoInt.h
        [XmlElement(ElementName = "IfsIncludePath")]
        public string IfsPath
        {
            get
            {
                return ifspath;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    ifspath = value;
                }
            }
        }

        /// ntddk.h & ntifs.h
        [XmlElement(ElementName = "NtddkIncludePath")]
        public string NTDdkPath
        {
            get
            {
                return ntddkpath;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    ntddkpath = value;
                }
            }
        }

        /// Path to the SDV installation.  
        [XmlElement(ElementName = "SdvInstallPath")]
        public string SdvInstallPath
        {
            get
            {
                return sdvpath;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // Same existence check as the root path: an SDV install path that does not
                    // exist on this machine ends up as an empty string.
                    sdvpath = SetPath(value);
                }
            }
        }

        /// Path to the project file to build
        [XmlElement(ElementName = "ProjectFile")]
        public string ProjectFile
        {
            get
            {
                return projectfile;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    projectfile = value;
                }
            }
        }

        /// Driver type kmdf, wdm, ndis, ufx etc
        [XmlElement(ElementName = "DriverType")]
        public string DriverType
        {
            get
            {
                return drivertype;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    drivertype = value;
                }
            }
        }

        /// <summary>
        /// Unlike the string properties, the flag is stored as given with no guard; it is false
        /// until a setting or a derived class turns it on.
        /// </summary>
        [XmlElement(ElementName = "DriverSupported")]
        public bool IsSupported
        {
            get
            {
                return isSupported;
            }
            set
            {
                isSupported = value;
            }
        }

        /// <summary>
        /// Defaults to true, so a configuration is treated as supported unless the settings or a
        /// derived class turn it off.
        /// </summary>
        [XmlElement(ElementName = "ProjectConfigurationSupported")]
        public bool IsProjectConfigurationSupported
        {
            get
            {
                return isProjectConfigurationSupported;
            }
            set
            {
                isProjectConfigurationSupported = value;
            }
        }

        /// Path to the KMDF includes
        [XmlElement(ElementName = "KmdfIncludePath")]
        public string KmdfIncludePath
        {
            get
            {
                return kmdfincludepath;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    kmdfincludepath = value;
                }
            }
        }

        /// Path to the public root of the DDK used to build a driver
        [XmlElement(ElementName = "PublicRoot")]
        public string PublicRoot
        {
            get
            {
                return publicroot;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    publicroot = value;
                }
            }
        }

        /// Build Command    
        [XmlElement(ElementName = "BuildCommand")]
        public string BuildCommand
        {
            get
            {
                return buildcommand;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    buildcommand = value;
                }
            }
        }

        /// Optional Command always run before a build - can include arguments 
        [XmlElement(ElementName = "PreBuildCommandFile")]
        public string PreBuildCommandFile
        {
            get
            {
                return prebuildcommandfile;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    prebuildcommandfile = value;
                }
            }
        }

        /// Optional Command always run after a build - can include arguments 
        [XmlElement(ElementName = "PostBuildCommandFile")]
        public string PostBuildCommandFile
        {
            get
            {
                return postbuildcommandfile;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    postbuildcommandfile = value;
                }
            }
        }

        /// Path to the build log file
        [XmlElement(ElementName = "BuildLog")]
        public string BuildLog
        {
            get
            {
                return buildlog;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    buildlog = value;
                }
            }
        }

        /// Path to the build error file
        [XmlElement(ElementName = "BuildError")]
        public string BuildError
        {
            get
            {
                return builderror;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    builderror = value;
                }
            }
        }

        /// Project configuration
        [XmlElement(ElementName = "ProjectConfiguration")]
        public string ProjectConfiguration
        {
            get
            {
                return projectConfiguration;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    projectConfiguration = value;
                }
            }
        }

        #endregion

        #region Public Utility functions
        /// <summary>
        /// Virtual function used to set the build environment 
        /// </summary>
        /// <param name="nomodel">Set this flag when the model files are missing</param>
        /// <returns>True - if the build environment is set correctly, false otherwise</returns>
        public virtual bool SetBuildEnvironment(bool nomodel)
        {
            // The base class cannot set up an environment, so it always reports failure; derived
            // build environment classes are expected to override this.
            return false;
        }
        
        /// <summary>
        /// Virtual function used to set the build environment and get the 
        /// exit code and description
        /// </summary>
        /// <param name="nomodel">Set this flag when the model files are missing</param>
        /// <param name="sdvExitCode">Exit code</param>
        /// <param name="sdvExitDescription">Exit description</param>
        /// <returns>True - if the build environment is set correctly, false otherwise</returns>
        public virtual bool SetBuildEnvironmentEx(bool nomodel, ref int sdvExitCode, ref string sdvExitDescription)
        {
            // Base version leaves the exit code and description untouched and reports failure;
            // callers should set defaults before the call.
            return false;
        }

        /// <summary>
        /// Function to read an environment variable set in the environment of the shell
        /// </summary>
        /// <param name="variable"> Environment variable to read</param>
        /// <returns> String containing value associated with the environment variable</returns>
        public static string ReadEnvironmentVriables(string variable)
        {
            // Returns null, not an empty string, when the variable is not defined; only the two
            // caught exceptions map to an empty string, so callers must handle both null and
            // empty.
            try
            {
                return Environment.GetEnvironmentVariable(variable);                
            }
            catch (ArgumentNullException e)
            {
                // The error goes to the log in the current directory before the message is shown,
                // so a changed working directory moves where the log is written.
                FileUtility.AppendToErrorLog(Environment.CurrentDirectory, e.Message);
                // Message texts are looked up by number in the tool's string table; the numbers
                // must match that table.
                Console.WriteLine(FileUtility.GetString(278));
                return String.Empty;
            }
            catch (System.Security.SecurityException e)
            {
                FileUtility.AppendToErrorLog(Environment.CurrentDirectory, e.Message);
                Console.WriteLine(FileUtility.GetString(279));
                return String.Empty;
            }
        }

        #endregion
       
    }
}
