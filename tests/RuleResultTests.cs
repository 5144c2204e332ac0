/*
 * Unit tests that fix how a RuleResult turns its constructor arguments into display fields, and
 * how compareResult orders a list of rows. The first test builds single rows and checks trimming,
 * result-text mapping and action text. The second sorts a mixed list and checks the order of
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SDVController;
using Xunit;

namespace SDVController.Tests
{
    public class RuleResultTests
    {
        [Fact]
        public void RowsTakeTheirTextsFromTheEmbeddedResources()
        {
            // The name loses its surrounding spaces, COMPLETED is shown as "Completed", and a row
            // without a defect gets the action "none".
            RuleResult completed = new RuleResult(" rule1 ", "COMPLETED", false, String.Empty, false);
            Assert.Equal("rule1", completed.name);
            Assert.Equal("Completed", completed.result);
            Assert.True(completed.completed);
            Assert.Equal("none", completed.action);

            RuleResult notApplicable = new RuleResult("rule2", "NOTAPPLICABLE", false, String.Empty, false);
            Assert.Equal("N/A", notApplicable.result);

            // Spaces are trimmed, but TIMEOUT has no mapped text and stays as given; only a
            // completed outcome sets completed.
            RuleResult timedOut = new RuleResult("rule4", " TIMEOUT ", false, String.Empty, false);
            Assert.Equal("TIMEOUT", timedOut.result);
            Assert.False(timedOut.completed);

            // A true third argument makes a defect row: result is blanked, action reads "View
            // Defect", and the path is kept unchanged.
            RuleResult defect = new RuleResult("rule3", "COMPLETED", true, "rule3\\bug1\\", false);
            Assert.Equal("View Defect", defect.action);
            Assert.Equal(String.Empty, defect.result);
            Assert.True(defect.visible);
            Assert.Equal("rule3\\bug1\\", defect.bugPath);

            // A true fifth argument switches the action text to "View Property".
            RuleResult property = new RuleResult("property1", "COMPLETED", true, "property1\\bug1\\", true);
            Assert.Equal("View Property", property.action);
            Assert.Equal(String.Empty, property.result);
        }

        [Fact]
        public void CompareResultPutsDefectRowsLastAndNamesDescending()
        {
            List<RuleResult> rows = new List<RuleResult>
            {
                new RuleResult("c", "COMPLETED", true, "c\\bug1\\", false),
                new RuleResult("a", "COMPLETED", false, String.Empty, false),
                new RuleResult("d", "COMPLETED", true, "d\\bug1\\", false),
                new RuleResult("b", "NOTAPPLICABLE", false, String.Empty, false)
            };

            rows.Sort(new Comparison<RuleResult>(RuleResult.compareResult));

            // Non-defect rows a and b come first, then defect rows d and c, with names descending
            // within each group.
            Assert.Equal(new[] { "b", "a", "d", "c" }, rows.Select(r => r.name));
        }
    }
}
