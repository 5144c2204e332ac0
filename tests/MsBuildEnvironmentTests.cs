/*
 * Checks the build environment plugin against a small project file: reading the driver type for
 * each configuration, accepting or refusing a driver model, and loading build settings from XML.
 * Each test gets the file in a fresh temporary folder that Dispose deletes.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using BuildEnvironmentPluginBaseClass;
using MsBuildEnvironment;
using Xunit;

namespace SDVController.Tests
{
    public class MsBuildEnvironmentTests : IDisposable
    {
        private string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private string projectFile;

        public MsBuildEnvironmentTests()
        {
            Directory.CreateDirectory(root);
            projectFile = Path.Combine(root, "driver.vcxproj");
            // Release|x64 declares KMDF, Release|Win32 declares WDM yet links ndis.lib, no group
            // matches Debug, and the Globals group holds the kit root.
            File.WriteAllText(projectFile,
                "<Project DefaultTargets=\"Build\" ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" +
                "<PropertyGroup Label=\"Globals\"><WDKContentRoot>C:\\Kits\\8.0\\</WDKContentRoot></PropertyGroup>" +
                "<PropertyGroup Condition=\"'$(Configuration)|$(Platform)'=='Release|x64'\"><DriverType>KMDF</DriverType></PropertyGroup>" +
                "<PropertyGroup Condition=\"'$(Configuration)|$(Platform)'=='Release|Win32'\"><DriverType>WDM</DriverType></PropertyGroup>" +
                "<ItemDefinitionGroup Condition=\"'$(Configuration)|$(Platform)'=='Release|Win32'\"><Link><AdditionalDependencies>$(DDK_LIB_PATH)ndis.lib;%(AdditionalDependencies)</AdditionalDependencies></Link></ItemDefinitionGroup>" +
                "</Project>");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void DriverTypeIsReadForTheConfiguration()
        {
            Assert.Equal("KMDF", MsBuildEnvironmentClass.GetDriverType(projectFile, String.Empty, "x64", "Release"));
            // NDIS is expected although this group says WDM, and the lower-case platform and
            // configuration must still match its condition.
            Assert.Equal("NDIS", MsBuildEnvironmentClass.GetDriverType(projectFile, String.Empty, "win32", "release"));
            // No group matches Debug|x64, so an empty string is expected.
            Assert.Equal(String.Empty, MsBuildEnvironmentClass.GetDriverType(projectFile, String.Empty, "x64", "Debug"));
        }

        [Fact]
        public void OnlyTheVerifiedDriverModelsAreSupported()
        {
            int result;
            string wdkPath;

            // The call is expected to succeed with result 0 and the Globals kit root, though the
            // model is given in lower case and the configuration declares KMDF; UMDF is refused
            // with result 1.
            Assert.True(MsBuildEnvironmentClass.IsSupportedDriverType("wdm", projectFile, "x64", "Release", out result, out wdkPath));
            Assert.Equal(0, result);
            Assert.Equal("C:\\Kits\\8.0\\", wdkPath);

            Assert.False(MsBuildEnvironmentClass.IsSupportedDriverType("UMDF", projectFile, "x64", "Release", out result, out wdkPath));
            Assert.Equal(1, result);
        }

        [Fact]
        public void SettingsKeepOnlyGivenValuesAndExistingPaths()
        {
            // An empty BuildType is expected to stay null, and a root path to a missing folder to
            // come back empty.
            BuildEnvironment missing = load("<BuildType></BuildType><BuildEnvironmentRootPathBaseClass>" + Path.Combine(root, "missing") + "</BuildEnvironmentRootPathBaseClass>");
            Assert.Null(missing.BuildType);
            Assert.Equal(String.Empty, missing.BuildEnvironmentRootPath);

            BuildEnvironment existing = load("<BuildType>fre</BuildType><BuildEnvironmentRootPathBaseClass>" + root + "</BuildEnvironmentRootPathBaseClass>");
            Assert.Equal("fre", existing.BuildType);
            Assert.Equal(root, existing.BuildEnvironmentRootPath);
        }

        /// <summary>
        /// Deserializes from a string wrapped in a BuildEnvironment root, so no file is read.
        /// </summary>
        private static BuildEnvironment load(string elements)
        {
            using (StringReader reader = new StringReader("<BuildEnvironment>" + elements + "</BuildEnvironment>"))
            {
                return (BuildEnvironment)new XmlSerializer(typeof(BuildEnvironment)).Deserialize(reader);
            }
        }
    }
}
