/*
 * Drives the add-in through the host with the commands the example reads, one test per button or
 * Outlook event. Each test starts the host, licensed or not, acts, then checks mail files on disk,
 * registry values, add-in fields, button states and the messages recorded last. Answering gives
 * the reply to the dialogs an action raises and returns their texts, so a single result means
 * exactly one dialog.
 */
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MineBex
{
    /// <summary>
    /// One test a job, each driven as the example drives the add-in.
    /// </summary>
    public class JobTests : HostTest
    {
        /// <summary>
        /// The buttons that need the licence: Start leaves exactly these disabled and the others
        /// enabled.
        /// </summary>
        private static readonly string[] Licensed = { "Delete", "Shred on shutdown", "Run Shredder", "Settings", "Update" };

        [Fact]
        public void StartBuildsTheButtonsAndTheShredderFolderAndAsksForTheLicence()
        {
            Start();

            // Listed in the bar's order, with popup buttons flattened in place by Host.Buttons.
            Assert.Equal(new[] { "Delete", "Shred on shutdown", "Run Shredder", "Settings", "Update", "Register", "Tutorial", "About", "Homepage", "Support" }, Host.Buttons().Select(button => button.Caption));
            Assert.All(Host.Buttons(), button => Assert.Equal(!Licensed.Contains(button.Caption), button.Enabled));
            Assert.True(Directory.Exists(Path.Combine(Profile, "Personal", "IxleTro Shredder", "Deleted items")));
            Assert.Contains("36502 1 0", Messages);
        }

        [Fact]
        public void DeleteMovesTheSelectedMailToTheShredder()
        {
            StartLicensed();
            Host.Run("select Personal/Inbox 1");
            Host.Run("click Delete");

            // Item 1 is the first file by name, so mail1.eml moves to the shredder and mail2.eml
            // stays.
            Assert.Equal(new[] { "mail2.eml" }, Mails("Personal/Inbox"));
            Assert.Equal(new[] { "mail1.eml" }, Mails("Personal/IxleTro Shredder"));
            Assert.Equal(8u, Field("iShredOnShutdown"));
            Assert.Equal(1, Registry.CurrentUser.OpenSubKey(StatusKey).GetValue("EmailsToShred"));
            Assert.Equal("36509 0 0", Messages.Last());
        }

        [Fact]
        public void ShredOnShutdownTogglesDownAndUp()
        {
            StartLicensed();
            CommandBarButton button = Host.Button("Shred on shutdown");

            Host.Run("click Shred on shutdown");
            Assert.Equal(MsoButtonState.msoButtonDown, button.State);
            Assert.Equal(1664, button.FaceId);
            Assert.Equal(2u, Field("iShredOnShutdown"));

            Host.Run("click Shred on shutdown");
            Assert.Equal(MsoButtonState.msoButtonUp, button.State);
            Assert.Equal(0, button.FaceId);
            Assert.Equal(0u, Field("iShredOnShutdown"));
        }

        [Fact]
        public void RunShredderEmptiesEveryStoresShredderAddsToTheTotalsAndQuitsToRestart()
        {
            // A second store's shredder already holds three 5-byte mails, so the shred must reach
            // every store, not only the one shown.
            string publicShredder = Path.Combine(Profile, "Public", "IxleTro Shredder", "Deleted items");
            Directory.CreateDirectory(publicShredder);
            foreach (string name in new[] { "a.eml", "b.eml", "c.eml" })
            {
                File.WriteAllText(Path.Combine(publicShredder, name), "12345");
            }
            // The 10 stored here, plus the 2 Inbox mails deleted below and the 3 above, give the
            // 15 checked afterwards.
            Registry.CurrentUser.CreateSubKey(StatusKey).SetValue("EmailsTotalShred", 10);
            StartLicensed();
            Host.Run("select Personal/Inbox 1 2");
            Host.Run("click Delete");
            // Read before the shred, which ends in quit, because this handle is expected in the
            // last message.
            int outlook = Connect.FindWindow(null, "Microsoft Outlook");

            Assert.Single(Answering("Yes", () => Host.Run("click Run Shredder")));

            Assert.Empty(Mails("Personal/IxleTro Shredder"));
            Assert.Empty(Mails("Public"));
            RegistryKey status = Registry.CurrentUser.OpenSubKey(StatusKey);
            Assert.Equal(15, status.GetValue("EmailsTotalShred"));
            // The total is a string: the three 5-byte files make 15 of the 47, and the two Inbox
            // mails the other 32.
            Assert.Equal("47", status.GetValue("TotalBytes"));
            Assert.False(Host.Running);
            Assert.Equal("36500 " + outlook + " 1", Messages.Last());
        }

        [Fact]
        public void SettingsAndUpdateSendTheirCommands()
        {
            StartLicensed();
            Host.Run("click Settings");
            Host.Run("click Update");

            // Start sends messages of its own, so only the last two are compared.
            Assert.Equal(new[] { "36504 0 0", "36505 0 0" }, Messages.Skip(Messages.Length - 2));
        }

        [Fact]
        public void RegisterChecksTheLicenceAgain()
        {
            StartLicensed();
            Host.Run("click Register");

            Assert.Equal(new[] { "273 36510 0", "36509 0 0", "36502 0 0" }, Messages.Skip(Messages.Length - 3));
            // Register repeats the licence check, which fails here, so the licensed buttons are
            // disabled again.
            Assert.All(Licensed, caption => Assert.False(Host.Button(caption).Enabled));
            Assert.True((bool)Field("bNoLicense"));
        }

        [Fact]
        public void AboutShowsTheShredderFolder()
        {
            Start();
            Host.Run("select Personal/Inbox");
            Host.Run("click About");

            Assert.Equal("IxleTro Shredder", Host.Application.ActiveExplorer().CurrentFolder.Name);
            Assert.Equal("36509 0 0", Messages.Last());
        }

        [Fact]
        public void LastExplorerClosedAsksToShredTheMailWaiting()
        {
            StartLicensed();
            Host.Run("select Personal/Inbox 1");
            Host.Run("click Delete");
            // A second explorer is opened and closed, so that the next close is of the last one.
            Host.Run("new");
            Host.Run("close");
            Assert.Single(Mails("Personal/IxleTro Shredder"));

            // The prompt counts the one mail deleted above, and answering Yes shreds it.
            Assert.Contains("There are 1 e-mails", Assert.Single(Answering("Yes", () => Host.Run("close"))));

            Assert.Empty(Mails("Personal/IxleTro Shredder"));
            Assert.Equal(8u, Field("iShredOnShutdown"));
            Assert.Equal("273 36507 0", Messages.Last());
        }

        [Fact]
        public void ShutdownRecordsEveryPstStoreAndSignalsTheShred()
        {
            Directory.CreateDirectory(Path.Combine(Profile, "Public"));
            // A leftover value that must vanish: shutdown rewrites the key as PST0, PST1 and so
            // on, one value per store in name order.
            Registry.CurrentUser.CreateSubKey(PstKey).SetValue("PST7", "from an earlier run");
            StartLicensed();
            Host.Run("click Shred on shutdown");
            int outlook = Connect.FindWindow(null, "Microsoft Outlook");

            Assert.Single(Answering("Yes", () => Host.Run("quit")));

            RegistryKey pst = Registry.CurrentUser.OpenSubKey(PstKey);
            Assert.Equal(new[] { "PST0", "PST1" }, pst.GetValueNames().OrderBy(name => name));
            Assert.Equal(new[] { Path.Combine(Profile, "Personal"), Path.Combine(Profile, "Public") }, new[] { pst.GetValue("PST0"), pst.GetValue("PST1") });
            Assert.Equal(new[] { "36506 0 0", "36500 " + outlook + " 0" }, Messages.Skip(Messages.Length - 2));
        }

        [Fact]
        public void StatusIsRefreshedOnSwitchingToTheShredderAndOnMailArriving()
        {
            Start();
            File.WriteAllText(Companion, "");
            Host.Run("select Personal/IxleTro Shredder");
            Assert.Equal(new[] { "36509 0 0" }, Messages);

            ((Outlook.MailItem)Host.Folder("Personal/Inbox").Items[1]).Move(Host.Folder("Personal/IxleTro Shredder"));
            Assert.Equal(1, Registry.CurrentUser.OpenSubKey(StatusKey).GetValue("EmailsToShred"));
            ((Outlook.MailItem)Host.Folder("Personal/Inbox").Items[1]).Move(Host.Folder("Personal/IxleTro Shredder/Deleted items"));
            // Mail arriving in the Deleted items subfolder counts too, raising EmailsToShred to 2.
            Assert.Equal(2, Registry.CurrentUser.OpenSubKey(StatusKey).GetValue("EmailsToShred"));
            // The switch's message, plus one for each of the two arriving mails.
            Assert.Equal(3, Messages.Length);
        }

        [Fact]
        public void OptionsAddTheIxleTroPage()
        {
            Start();

            // Exactly one page is titled IxleTro, and its page object is a DaldeVia.
            Assert.IsType<DaldeVia>(Assert.Single(Host.Application.ShowOptions(), page => page.Value == "IxleTro").Key);
        }
    }
}
