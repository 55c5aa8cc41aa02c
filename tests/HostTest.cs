/*
 * Builds a separate world for each test: a temporary root holding a profile with store "Personal",
 * whose Inbox has two mail files, and an empty companion window file in a windows folder that
 * USER32_WINDOWS points at, with the IxleTro Security user key wiped. Start loads the add-in on
 * that profile, and StartLicensed also clears bNoLicense and enables every button. Field and
 * SetField reach private fields of the Connect instance that Host holds. Dispose logs off a
 * running session and deletes the root. Tests run one at a time because they share the environment
 * variable and the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineBex
{
    /// <summary>
    /// A profile folder with a store "Personal" whose Inbox holds two mails, the companion's and
    /// Outlook's windows in a folder of their own, and the add-in loaded as the example loads it.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected const string StatusKey = @"Software\IxleTro Security\IxleTro E-mail Shredder\Status";
        protected const string PstKey = @"Software\IxleTro Security\IxleTro E-mail Shredder\PST";

        /// <summary>
        /// The Guid in "N" format is 32 hex digits with no dashes, so each test instance gets its
        /// own root.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "minebex-" + Guid.NewGuid().ToString("N"));
        protected OutlookHost Host;

        protected HostTest()
        {
            Directory.CreateDirectory(Path.Combine(Profile, "Personal", "Inbox"));
            File.WriteAllText(Path.Combine(Profile, "Personal", "Inbox", "mail1.eml"), "Subject: one");
            File.WriteAllText(Path.Combine(Profile, "Personal", "Inbox", "mail2.eml"), "Subject: two, longer");
            Directory.CreateDirectory(Path.Combine(Root, "windows"));
            // The empty companion file makes the companion's window present before the add-in
            // starts, as the WelvoNo stub would leave it.
            File.WriteAllText(Companion, "");
            Environment.SetEnvironmentVariable("USER32_WINDOWS", Path.Combine(Root, "windows"));
            // Passing false means no exception when the key is absent; this drops Status and PST
            // values left by an earlier test.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\IxleTro Security", false);
        }

        protected string Profile
        {
            get { return Path.Combine(Root, "profile"); }
        }

        protected string Companion
        {
            get { return Path.Combine(Root, "windows", "IxleTro E-mail Shredder"); }
        }

        protected string[] Messages
        {
            get { return File.ReadAllLines(Companion); }
        }

        protected OutlookHost Start()
        {
            Host = new OutlookHost(Profile);
            return Host;
        }

        /// <summary>
        /// Starts the add-in, then begins behind the licence check as a licensed user would be.
        /// </summary>
        protected OutlookHost StartLicensed()
        {
            Start();
            SetField("bNoLicense", false);
            foreach (var button in Host.Buttons())
            {
                button.Enabled = true;
            }
            return Host;
        }

        protected object Field(string name)
        {
            return typeof(Connect).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.AddIn);
        }

        protected void SetField(string name, object value)
        {
            typeof(Connect).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Host.AddIn, value);
        }

        /// <summary>
        /// The mail files in a folder and its subfolders.
        /// </summary>
        protected string[] Mails(string folder)
        {
            // Only file names are kept, sorted so results don't depend on the file system's order.
            return Directory.GetFiles(Path.Combine(Profile, folder), "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(name => name).ToArray();
        }

        /// <summary>
        /// Runs action and answers every dialog it opens with the button named answer; returns
        /// the dialogs' texts.
        /// </summary>
        protected static List<string> Answering(string answer, Action action)
        {
            List<string> texts = new List<string>();
            // This WinForms timer ticks only while a message loop runs, such as a modal dialog
            // opened inside action, and then sweeps all open forms every 100 ms.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    // The list is copied first because clicking a button closes its form and
                    // changes OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // Forms with a private msgbox_text field report that text; other forms
                        // report their labels joined by spaces.
                        texts.Add(text != null ? (string)text.GetValue(form) : string.Join(" ", form.Controls.OfType<Label>().Select(label => label.Text)));
                        // Mnemonic markers are stripped so that "&Yes" matches "Yes"; First throws
                        // when no button carries that text.
                        form.Controls.OfType<Button>().First(button => button.Text.Replace("&", "") == answer).PerformClick();
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        public void Dispose()
        {
            // A host that has already quit is not logged off again.
            if (Host != null && Host.Running)
            {
                Host.Application.Session.Logoff();
            }
            Directory.Delete(Root, true);
        }
    }
}
