/*
 * Picks the data template for a result row from its action text. A "Satisfied" action gets the
 * property template, a "Defect" action gets the defect template, and anything else, including a
 * null item, gets the plain template.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace SDVController
{
    class MyTemplateSelector : DataTemplateSelector
    {
        public DataTemplate viewDefectTemplate { get; set; }
        public DataTemplate viewPropertyTemplate { get; set; }
        public DataTemplate plainTemplate { get; set; }

        public override
          DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            if (item != null)
            {

                RuleResult ri = item as RuleResult;

                // Equals is exact and case-sensitive, so an action such as the default "none"
                // falls through to the plain template.
                if (ri.action.Equals("Satisfied"))
                {
                    return this.viewPropertyTemplate;
                }
                else if (ri.action.Equals("Defect"))
                {
                    return this.viewDefectTemplate;
                }
            }
            else
            {
                return this.plainTemplate;
            }

            return this.plainTemplate;

        }
    }
}
