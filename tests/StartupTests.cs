/*
 * Checks that the assembly holding RuleResult embeds the compiled main window by listing every key
 * in its generated resource set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using Xunit;

namespace SDVController.Tests
{
    public class StartupTests
    {
        [Fact]
        public void TheWindowIsCompiledWhereAppStartupUriPoints()
        {
            // App.xaml's StartupUri "MainWindow.xaml" resolves to the resource mainwindow.baml.
            List<string> names = new List<string>();
            using (Stream stream = typeof(RuleResult).Assembly.GetManifestResourceStream("SDVController.g.resources"))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    // Only the keys matter, because the assertion checks the name's presence.
                    names.Add((string)entry.Key);
                }
            }

            Assert.Contains("mainwindow.baml", names);
        }
    }
}
