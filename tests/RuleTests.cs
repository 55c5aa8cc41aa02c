/*
 * Drives the add-in through the test host's scripted commands and checks its shutdown,
 * last-window, delete, dialog and options-page rules. Tests set the private iShredOnShutdown field
 * directly, run a command, then inspect prompt texts gathered by Answering, shredder folder
 * contents, registry keys and the last posted message.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MineBex
{
    /// <summary>
    /// The rules that the jobs rest on: the shutdown and last-explorer flag branches, the
    /// dialog's text, Delete without a selection, the options page's state.
    /// </summary>
    public class RuleTests : HostTest
    {
        /// <summary>
        /// Flags 2 and 4 expect no prompt, an empty shredder folder and the flag kept; flag 1
        /// expects one prompt, which answered No leaves the deleted mail and resets the flag to 0.
        /// </summary>
        [Theory]
        [InlineData(2u, true)]
        [InlineData(4u, true)]
        [InlineData(1u, false)]
        public void LastExplorerClosedShredsAtOnceForFlag2Or4AndDecliningClearsTheFlags(uint flags, bool shredsAtOnce)
        {
            StartLicensed();
            Host.Run("select Personal/Inbox 1");
            Host.Run("click Delete");
            SetField("iShredOnShutdown", flags);

            var texts = Answering("No", () => Host.Run("close"));

            Assert.Equal(shredsAtOnce ? 0 : 1, texts.Count);
            Assert.Equal(shredsAtOnce ? 0 : 1, Mails("Personal/IxleTro Shredder").Length);
            Assert.Equal(shredsAtOnce ? flags : 0u, Field("iShredOnShutdown"));
            Assert.Equal("273 36507 0", Messages.Last());
        }

        [Fact]
        public void LastExplorerClosedWithoutLicenceOnlyLetsTheCompanionWait()
        {
            Start();
            // Even with an empty companion file present, an unlicensed close must post exactly one
            // message.
            File.WriteAllText(Companion, "");
            Host.Run("close");

            Assert.Equal(new[] { "273 36507 0" }, Messages);
        }

        /// <summary>
        /// Every case expects one prompt; answering Yes to flag 10 or 1 shreds, answering No to
        /// flag 2 does not. Only flag 1 gets the "You have scheduled" wording.
        /// </summary>
        [Theory]
        [InlineData(10u, "Yes", 0, true)]
        [InlineData(2u, "No", 1, false)]
        [InlineData(1u, "Yes", 1, true)]
        public void ShutdownPromptsUnlessConfirmedAndShredsOnlyWhenWanted(uint flags, string answer, int prompts, bool shreds)
        {
            StartLicensed();
            SetField("iShredOnShutdown", flags);
            // Read before quitting because a shredding quit must report this window handle in its
            // final message, otherwise 0.
            int outlook = Connect.FindWindow(null, "Microsoft Outlook");

            var texts = Answering(answer, () => Host.Run("quit"));

            Assert.Equal(prompts, texts.Count);
            Assert.All(texts, text => Assert.StartsWith(flags == 1 ? "You have scheduled" : "You have choosed", text));
            // Shredding is detected by whether the PstKey registry key exists.
            Assert.Equal(shreds, Registry.CurrentUser.OpenSubKey(PstKey) != null);
            Assert.Equal(shreds ? "36500 " + outlook + " 0" : "36500 0 0", Messages.Last());
        }

        [Fact]
        public void ShutdownWithoutLicenceNeitherAsksForTheScheduleNorShreds()
        {
            Start();
            SetField("iShredOnShutdown", 2u);
            Host.Run("quit");

            // Unlicensed, the 36506 message must never be posted.
            Assert.DoesNotContain("36506 0 0", Messages);
            Assert.Equal("36500 0 0", Messages.Last());
            Assert.Null(Registry.CurrentUser.OpenSubKey(PstKey));
        }

        [Fact]
        public void DeleteWithNoMailSelectedMovesTheCurrentFolder()
        {
            StartLicensed();
            Host.Run("select Personal/Inbox");
            Host.Run("click Delete");

            // With no mail selected, Delete moves the whole Inbox under Deleted items, and the
            // status key must then hold 2 e-mails and 1 folder.
            Assert.True(Directory.Exists(Path.Combine(Profile, "Personal", "IxleTro Shredder", "Deleted items", "Inbox")));
            RegistryKey status = Registry.CurrentUser.OpenSubKey(StatusKey);
            Assert.Equal(2, status.GetValue("EmailsToShred"));
            Assert.Equal(1, status.GetValue("FoldersToShred"));
        }

        [Theory]
        [InlineData(3, "", "There are 3 e-mails in the IxleTro Shredder folder. You can")]
        [InlineData(-1, "", "There are e-mails in the IxleTro Shredder folder. You can")]
        [InlineData(0, "Shred now?", "Shred now?")]
        public void TheDialogTellsTheCountOrTheMessage(int emails, string message, string text)
        {
            // An empty message picks the count constructor: 3 gives "There are 3 e-mails", -1
            // drops the number.
            Assert.Contains(text, Assert.Single(Answering("No", () => (message == "" ? new SITDoShredDialog(emails) : new SITDoShredDialog(message)).ShowDialog())));
        }

        [Fact]
        public void TheOptionsPageButtonFlipsDirtyAndApplyClearsIt()
        {
            DaldeVia page = new DaldeVia();
            PageSite site = new PageSite();
            // Set by reflection so the page reports changes to the counting stub.
            typeof(DaldeVia).GetField("ppSite", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, site);
            Button button = page.Controls[0].Controls.OfType<Button>().Single();

            // OnClick is protected, so reflection raises the click without showing the page.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { System.EventArgs.Empty });
            Assert.True(page.Dirty);
            Assert.Equal(1, site.Changes);

            Answering("OK", page.Apply);
            Assert.False(page.Dirty);
        }

        /// <summary>
        /// Stub site that only counts the page's status-change calls.
        /// </summary>
        private class PageSite : Outlook.PropertyPageSite
        {
            public int Changes;

            public void OnStatusChange()
            {
                Changes++;
            }
        }
    }
}
