/*
 * Checks that a queue item's status label follows both its status and the current language, and
 * that PropertyChanged is raised for StatusLabel so a bound row can update.
 */
using System.Collections.Generic;
using Xunit;

namespace FlpExtractor.Tests
{
    public class FlpItemTests
    {
        [Fact]
        public void StatusLabel_FollowsTheStatusAndTheLanguageForTheQueueRow()
        {
            Loc.Set(1, false);
            var item = new FlpItem("/music/song.flp");
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            item.Status = ItemStatus.Skipped;
            Assert.Equal("SKIPPED", item.StatusLabel);
            Assert.Contains("StatusLabel", raised);

            raised.Clear();
            Loc.Set(0, false);
            // Switching the language does not by itself update the item; RefreshLabels must be
            // called, and it raises StatusLabel only.
            item.RefreshLabels();
            Assert.Equal(new[] { "StatusLabel" }, raised);
            Assert.Equal("ÜBERSPRUNGEN", item.StatusLabel);
            Loc.Set(1, false);
        }
    }
}
