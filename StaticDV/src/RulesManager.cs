/*
 * Reads and writes rule sets. A rule set is a text file with one entry a line: an entry ending in
 * .sdv names another rule set of the same driver model folder (sdv\data\<type>), whose rules stand
 * in its place; any other non-blank line is a rule name.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;

namespace Microsoft.StaticDriverVerifier.StaticDV
{
    public static class RulesManager
    {
        /// <summary>
        /// The folder whose error log takes this class's failures.
        /// </summary>
        private static string workingFolder;
        public static string WorkingFolder
        {
            get { return workingFolder; }
            set { workingFolder = value; }
        }

        /// <summary>
        /// The file names of the rule sets in sdv\data\[type], sorted; empty when the folder is
        /// missing.
        /// </summary>
        public static ArrayList GetAvailableRuleSets(string sdvPath, string type)
        {
            ArrayList ruleSets = new ArrayList();
            String folder = Path.Combine(sdvPath, "data", type);
            if (Directory.Exists(folder))
            {
                foreach (String file in Directory.GetFiles(folder, "*.sdv"))
                {
                    ruleSets.Add(Path.GetFileName(file));
                }
                ruleSets.Sort(StringComparer.OrdinalIgnoreCase);
            }
            return ruleSets;
        }

        /// <summary>
        /// The rule names of a rule file, with nested rule sets read in their place; empty when
        /// the file is missing.
        /// </summary>
        public static ArrayList ReadFile(string path, string sdvPath, string type)
        {
            ArrayList rules = new ArrayList();
            if (!File.Exists(path))
            {
                return rules;
            }

            try
            {
                foreach (String line in File.ReadAllLines(path))
                {
                    String entry = line.Trim();
                    if (entry.EndsWith(".sdv", StringComparison.InvariantCultureIgnoreCase))
                    {
                        rules.AddRange(ReadFile(Path.Combine(sdvPath, "data", type, entry), sdvPath, type));
                    }
                    else if (entry.Length > 0)
                    {
                        rules.Add(entry);
                    }
                }
            }
            catch (Exception e)
            {
                FileUtility.AppendToErrorLog(workingFolder, e.Message);
            }
            return rules;
        }

        /// <summary>
        /// Each rule that the driver model's rule sets name, once whatever its case or extension,
        /// without the extension, sorted.
        /// </summary>
        public static ArrayList GetAvailableRules(string sdvPath, string type)
        {
            Hashtable seen = new Hashtable();
            ArrayList rules = new ArrayList();
            foreach (String ruleSet in GetAvailableRuleSets(sdvPath, type))
            {
                foreach (String rule in ReadFile(Path.Combine(sdvPath, "data", type, ruleSet), sdvPath, type))
                {
                    String name = rule.Split('.')[0];
                    String key = name.ToLowerInvariant();
                    if (seen[key] == null)
                    {
                        seen.Add(key, name);
                        rules.Add(name);
                    }
                }
            }
            rules.Sort(StringComparer.OrdinalIgnoreCase);
            return rules;
        }

        /// <summary>
        /// Writes the rules, then the rule sets' names, one a line; false on failure.
        /// </summary>
        public static Boolean WriteFile(string path, ArrayList rules, ArrayList ruleSets)
        {
            try
            {
                ArrayList lines = new ArrayList(rules);
                lines.AddRange(ruleSets);
                File.WriteAllLines(path, (string[])lines.ToArray(typeof(string)));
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
