/*
 * One rule of a verification run and the results of its checks, as check_sdv.xml lists them and
 * as sdv\results\<rule>_SDV.xml holds a finished one.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    public class Rule
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// True for a precondition (a property) rather than a rule.
        /// </summary>
        private bool _precondition;
        public bool Precondition
        {
            get { return _precondition; }
            set { _precondition = value; }
        }

        /// <summary>
        /// The status text: COMPLETED, NOTAPPLICABLE or another.
        /// </summary>
        private string _result = String.Empty;
        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }

        private bool _singleDefect;
        public bool SingleDefect
        {
            get { return _singleDefect; }
            set { _singleDefect = value; }
        }

        private List<Result> _resultCollection = new List<Result>();
        public List<Result> ResultCollection
        {
            get { return _resultCollection; }
            set { _resultCollection = value; }
        }

        /// <summary>
        /// Reads sdv\results\[ruleName]_SDV.xml of the project folder; null, with a line in the
        /// error log of the working folder, when it cannot be read.
        /// </summary>
        public static Rule DeserializeRule(string ruleName, string projectFolder, string workingFolder)
        {
            return FileUtility.Deserialize<Rule>(Path.Combine(projectFolder, "sdv", "results", ruleName + "_SDV.xml"), workingFolder);
        }
    }

    /// <summary>
    /// One check of a rule.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// The defect's number, 0 when none was found.
        /// </summary>
        private int _error;
        public int Error
        {
            get { return _error; }
            set { _error = value; }
        }

        private int _iterations;
        public int Iterations
        {
            get { return _iterations; }
            set { _iterations = value; }
        }
    }
}
