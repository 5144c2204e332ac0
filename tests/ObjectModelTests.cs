/*
 * Exercises the object model and rule-set reader on a throwaway layout: a verifier folder with two
 * WDM rule sets, one nesting the other, and a project folder with an sdv\results subfolder. The
 * tests cover listing and expanding rule sets, writing a custom selection, reading and saving
 * resource settings, reading run results and the library cache, and logging failures to the
 * project's errorlog.txt.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.StaticDriverVerifier.StaticDV;
using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;
using Xunit;

namespace SDVController.Tests
{
    /// <summary>
    /// Lays out a verifier folder (sdv/data/WDM) and a project folder as the controller finds them.
    /// </summary>
    public class ObjectModelTests : IDisposable
    {
        private string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private string sdvPath;
        private string dataFolder;
        private string projectFolder;

        public ObjectModelTests()
        {
            // The trailing separator is harmless because Path.Combine joins it without doubling;
            // later tests pass folders both with and without one.
            sdvPath = Path.Combine(root, "sdv") + Path.DirectorySeparatorChar;
            dataFolder = Path.Combine(sdvPath, "data", "WDM");
            projectFolder = Path.Combine(root, "driver");
            Directory.CreateDirectory(dataFolder);
            Directory.CreateDirectory(Path.Combine(projectFolder, "sdv", "results"));
            // The blank line is dropped, the leading spaces are trimmed to leave Rule2, and
            // extra.sdv is expanded where it stands.
            File.WriteAllText(Path.Combine(dataFolder, "default.sdv"), "IrqlCheck.slic\n\n  Rule2\nextra.sdv\n");
            File.WriteAllText(Path.Combine(dataFolder, "extra.sdv"), "rule3\nIRQLCHECK\n");
            // WorkingFolder is static, so every test sets it again; RulesManager logs its failures
            // to the project folder's errorlog.txt.
            RulesManager.WorkingFolder = projectFolder;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void RuleSetsAreListedAndReadWithNestedSetsInPlace()
        {
            Assert.Equal(new[] { "default.sdv", "extra.sdv" }, RulesManager.GetAvailableRuleSets(sdvPath, "WDM").ToArray());
            // The nested set's rule3 and IRQLCHECK replace the extra.sdv line, after the two
            // direct rules.
            Assert.Equal(new[] { "IrqlCheck.slic", "Rule2", "rule3", "IRQLCHECK" }, RulesManager.ReadFile(Path.Combine(dataFolder, "default.sdv"), sdvPath, "WDM").ToArray());
            // Both sets are read, so extra.sdv's rules arrive twice; the extension is cut at the
            // first dot and names compare in lower case, so IRQLCHECK and the second rule3 are
            // dropped, and the ignore-case sort gives IrqlCheck, Rule2, rule3.
            Assert.Equal(new[] { "IrqlCheck", "Rule2", "rule3" }, RulesManager.GetAvailableRules(sdvPath, "WDM").ToArray());

            // A missing driver model folder and a missing rule file both give an empty list rather
            // than an exception.
            Assert.Empty(RulesManager.GetAvailableRuleSets(sdvPath, "NDIS"));
            Assert.Empty(RulesManager.ReadFile(Path.Combine(projectFolder, "default.sdv"), sdvPath, "WDM"));
        }

        [Fact]
        public void CustomSelectionIsWrittenAndReadBack()
        {
            String file = Path.Combine(projectFolder, "default.sdv");

            Assert.True(RulesManager.WriteFile(file, new ArrayList { "a_b", "c" }, new ArrayList { "extra.sdv" }));

            // The written rules come first, then the named set, which ReadFile looks up in
            // sdv\data\WDM rather than beside the written file.
            Assert.Equal(new[] { "a_b", "c", "rule3", "IRQLCHECK" }, RulesManager.ReadFile(file, sdvPath, "WDM").ToArray());
            // The parent folder does not exist, so the write throws and WriteFile logs it and
            // returns false.
            Assert.False(RulesManager.WriteFile(Path.Combine(root, "missing", "default.sdv"), new ArrayList { "c" }, new ArrayList()));
        }

        [Fact]
        public void SlamConfigIsReadFromTheDataFolderAndSavedToTheProject()
        {
            File.WriteAllText(Path.Combine(dataFolder, "sdv-default.xml"), "<SlamConfig><Timeout>3000</Timeout><Spaceout>1200</Spaceout><NumberOfThreads>0</NumberOfThreads></SlamConfig>");

            SlamConfig config = SlamConfig.DESerialize(dataFolder + Path.DirectorySeparatorChar, projectFolder);
            Assert.Equal(3000, config.Timeout);
            Assert.Equal(1200, config.Spaceout);
            Assert.Equal(0, config.NumberOfThreads);

            config.NumberOfThreads = 2;
            // Saving to the project folder and reading it back shows that the changed thread count
            // is kept along with the other values.
            Assert.True(config.Serialize(projectFolder, projectFolder));
            SlamConfig saved = SlamConfig.DESerialize(projectFolder, projectFolder);
            Assert.Equal(3000, saved.Timeout);
            Assert.Equal(2, saved.NumberOfThreads);

            // No NDIS folder exists, so the read fails and returns null, and the log line begins
            // with the file's path, which is why the file name is found in the log.
            Assert.Null(SlamConfig.DESerialize(Path.Combine(sdvPath, "data", "NDIS"), projectFolder));
            Assert.Contains("sdv-default.xml", File.ReadAllText(Path.Combine(projectFolder, "errorlog.txt")));
        }

        [Fact]
        public void RunResultsAreReadFromCheckSdvAndTheResultsFolder()
        {
            String sdvFolder = Path.Combine(projectFolder, "sdv");
            File.WriteAllText(Path.Combine(sdvFolder, "check_sdv.xml"),
                "<Sdv><SDVExitCode>0</SDVExitCode><Drivers>" +
                "<Driver><Rules><Rule><Name>rule1</Name><Result>COMPLETED</Result><ResultCollection><Result><Error>2</Error><Iterations>5</Iterations></Result></ResultCollection></Rule>" +
                "<Rule><Name>property1</Name><Precondition>true</Precondition><Result>NOTAPPLICABLE</Result></Rule></Rules>" +
                "<EntryPoints><string>DriverEntry</string><string>DispatchRead</string></EntryPoints><Loc>120</Loc></Driver>" +
                "<Driver><PreprocessedRules><Rule><Name>rule2</Name></Rule></PreprocessedRules><EntryPoints><string>AddDevice</string></EntryPoints></Driver>" +
                "</Drivers></Sdv>");
            File.WriteAllText(Path.Combine(sdvFolder, "results", "rule1_SDV.xml"),
                "<Rule><Name>rule1</Name><Result>COMPLETED</Result><SingleDefect>true</SingleDefect><ResultCollection><Result><Error>1</Error><Iterations>7</Iterations></Result></ResultCollection></Rule>");

            Sdv sdv = Sdv.DeserializeSdv(sdvFolder + Path.DirectorySeparatorChar, projectFolder);
            Assert.Equal(0, sdv.SDVExitCode);
            Assert.Equal(2, sdv.Drivers.Count);
            Assert.Equal(2, sdv.Drivers[0].Rules.Count);
            // Error 2 comes from check_sdv.xml; the rule's own results file below holds Error 1,
            // and the two are read separately.
            Assert.Equal(2, sdv.Drivers[0].Rules[0].ResultCollection[0].Error);
            Assert.True(sdv.Drivers[0].Rules[1].Precondition);
            Assert.Equal(120, sdv.Drivers[0].Loc);
            Assert.Equal("rule2", sdv.Drivers[1].PreprocessedRules[0].Name);
            Assert.Equal(new[] { "DriverEntry", "DispatchRead", "AddDevice" }, sdv.EntryPoints);
            Assert.Equal(2, Sdv.DeserializeSdv(sdvFolder, projectFolder).Drivers.Count);

            Rule rule = Rule.DeserializeRule("rule1", projectFolder, projectFolder);
            Assert.True(rule.SingleDefect);
            Assert.Equal(1, rule.ResultCollection[0].Error);
            Assert.Equal(7, rule.ResultCollection[0].Iterations);
        }

        [Fact]
        public void LoadCacheDataListsCachedLibrariesAndNothingWithoutACache()
        {
            Sdv empty = new Sdv();
            empty.LoadCacheData(root, projectFolder);
            Assert.Empty(empty.StandaloneLibraries);

            Directory.CreateDirectory(Path.Combine(root, "StaticDV"));
            File.WriteAllText(Path.Combine(root, "StaticDV", "sdvcache.xml"),
                "<Sdv><StandaloneLibraries><StandaloneLibrary><Path>C:\\lib</Path><Vcxproj>lib.vcxproj</Vcxproj></StandaloneLibrary></StandaloneLibraries></Sdv>");
            Sdv cached = new Sdv();
            cached.LoadCacheData(root, projectFolder);
            Assert.Equal("C:\\lib", cached.StandaloneLibraries[0].Path);
            Assert.Equal("lib.vcxproj", cached.StandaloneLibraries[0].Vcxproj);
        }

        [Fact]
        public void FailedCopyIsLoggedInsteadOfThrown()
        {
            // The source does not exist, so File.Copy throws; CopyFile logs the message instead,
            // and the test expects that message to name the missing file.
            FileUtility.CopyFile(Path.Combine(projectFolder, "missing.xml"), Path.Combine(projectFolder, "copy.xml"), projectFolder);

            Assert.False(File.Exists(Path.Combine(projectFolder, "copy.xml")));
            Assert.Contains("missing.xml", File.ReadAllText(Path.Combine(projectFolder, "errorlog.txt")));
        }
    }
}
