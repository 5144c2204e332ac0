/*
 * Holds one rule's verification outcome for display in the results list. The constructor maps a
 * known raw status to a localized result and shows any other as it is. A defect flag turns the row
 * into a visible link row with an action text. compareResult orders rows for sorting.
 */
using System;
using System.Windows;

using System.Windows.Controls;


namespace SDVController
{
    class RuleResult
    {
        /// <summary>
        /// n and r must not be null, because both are trimmed.
        /// </summary>
        public RuleResult(string n, string r, bool defect, string bp, bool isPrecondition)
        {
            this.name = n.Trim();
            this.isPrecondition = isPrecondition;
            // Matching uses the trimmed status and is case-sensitive. COMPLETED and NOTAPPLICABLE
            // set completed to true. Any other status shows the trimmed status itself and leaves
            // completed false.
            switch( r.Trim() )
            {
                case "COMPLETED":
                    this.result = Resources.completed;
                    this.completed = true;
                    break;
                case "NOTAPPLICABLE":
                    this.result = Resources.notApplicable;
                    this.completed = true;
                    break;
                default:
                    this.result = r.Trim();
                    break;
            }
            // A defect overrides the status text: result is cleared and visible is set. The action
            // is the property link for a precondition and the defect link otherwise.
            if (defect)
            {
                if (isPrecondition)
                {
                    this.action = Resources.viewProperty;
                }
                else
                {
                    this.action = Resources.viewDefect;
                }
                this.result = string.Empty;
                this.visible = true;
            }
            this.bugPath = bp;
        }

        private bool _isPrecondition;
        public bool isPrecondition
        {
            get { return _isPrecondition; }
            set { _isPrecondition = value; }
        }

        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _result;
        public string result
        {
            get { return _result; }
            set { _result = value; }
        }

        /// <summary>
        /// Rows without a defect keep "none".
        /// </summary>
        private string _action = "none";
        public string action
        {
            get { return _action; }
            set { _action = value; }
        }

        private bool _completed;
        public bool completed
        {
            get { return _completed; }
            set { _completed = value; }
        }
        
        private string _bugPath = string.Empty;
        public string bugPath
        {
            get { return _bugPath; }
            set { _bugPath = value; }
        }
        
        private bool _visible = false;
        public bool visible
        {
            get { return _visible; }
            set { _visible = value; }
        }
        /// <summary>
        /// Visible rows sort after hidden ones, and names sort descending within each group.
        /// Example: a visible "a" against a hidden "b" returns 1. Two hidden rows "a" and "b" give
        /// -1 times a negative CompareTo result, which is positive, so "b" comes first.
        /// </summary>
        public static int compareResult(RuleResult a, RuleResult b)
        {
            if( a.visible == b.visible && a.visible )
            {
                return (-1) * a.name.CompareTo(b.name);
            }
            else if ( a.visible != b.visible && a.visible )
            {
                return 1;
            }
            else if (a.visible != b.visible && b.visible)
            {
                return -1;
            }
            return (-1) * a.name.CompareTo(b.name);
        }

    }
}
