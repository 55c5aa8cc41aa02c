/*
 * Hosts the add-in on the Outlook object model so that one-line commands can drive both. The
 * constructor creates the file that is Outlook's main window, opens the profile and an explorer,
 * and hooks Quit to Shutdown; only then does it connect the add-in and report startup complete.
 * Run acts on the active explorer, the IxleTro buttons or the application, then prints every
 * folder's item count. Any Quit reaches Shutdown, which disconnects the add-in unless unload
 * already did, logs off, deletes the window file and clears Running.
 */
using System;
using System.IO;
using System.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MineBex
{
    /// <summary>
    /// The host's part of Outlook and no more: opens the profile, shows one explorer on the first
    /// store's first folder and Outlook's main window, loads the add-in and carries out the
    /// user's commands.
    /// </summary>
    public class OutlookHost
    {
        public readonly Outlook.Application Application;
        public readonly Connect AddIn = new Connect();
        public readonly CommandBars CommandBars;
        public bool Running = true;
        /// <summary>
        /// Lets Shutdown skip OnBeginShutdown and OnDisconnection once unload has already
        /// disconnected the add-in.
        /// </summary>
        private bool loaded = true;

        /// <summary>
        /// The window is this file, named after Outlook's caption. It sits in the folder that
        /// USER32_WINDOWS names, or in /tmp/user32-windows when that variable is unset or empty.
        /// </summary>
        private readonly string outlookWindow;

        public OutlookHost(string profilePath)
        {
            string windows = Environment.GetEnvironmentVariable("USER32_WINDOWS");
            outlookWindow = Path.Combine(string.IsNullOrEmpty(windows) ? "/tmp/user32-windows" : windows, "Microsoft Outlook");
            Directory.CreateDirectory(Path.GetDirectoryName(outlookWindow));
            File.AppendAllText(outlookWindow, "");

            Application = new Outlook.Application(profilePath);
            // Both indexes are 1-based, so this is the first store's first subfolder; Buttons
            // reads this explorer's CommandBars.
            CommandBars = Application.Explorers.Add(Application.Session.Folders[1].Folders[1]).CommandBars;
            Application.ApplicationEvents_11_Event_Quit += new Outlook.ApplicationEvents_11_QuitEventHandler(Shutdown);

            Array custom = new object[0];
            // Connection comes first, then startup complete, the IDTExtensibility2 order; the
            // empty custom array carries no data but must be passed by ref.
            AddIn.OnConnection(Application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            AddIn.OnStartupComplete(ref custom);
        }

        private void Shutdown()
        {
            Array custom = new object[0];
            if (loaded)
            {
                AddIn.OnBeginShutdown(ref custom);
                AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            }
            Application.Session.Logoff();
            File.Delete(outlookWindow);
            Running = false;
        }

        /// <summary>
        /// The folder at a path such as "Personal/Inbox".
        /// </summary>
        public Outlook.MAPIFolder Folder(string path)
        {
            // Looks each name up among the folders found so far, starting at the stores' roots:
            // Personal/Inbox gives the store Personal, then its Inbox. First throws when a name
            // matches nothing.
            Outlook.MAPIFolder folder = null;
            Outlook.Folders folders = Application.Session.Folders;
            foreach (string name in path.Split('/'))
            {
                folder = folders.Cast<Outlook.MAPIFolder>().First(f => f.Name == name);
                folders = folder.Folders;
            }
            return folder;
        }

        /// <summary>
        /// The IxleTro buttons, the popup's included.
        /// </summary>
        public CommandBarButton[] Buttons()
        {
            // Flattens one level: each control on each bar named IxleTro, with a popup replaced by
            // its controls and any other control wrapped in a list of one. A popup inside a popup,
            // or a control that is not a button, makes the cast throw.
            return CommandBars.Where(bar => bar.Name == "IxleTro").SelectMany(bar => bar.Controls)
                .SelectMany(control => control is CommandBarPopup ? ((CommandBarPopup)control).Controls : new CommandBarControls { control })
                .Cast<CommandBarButton>().ToArray();
        }

        public CommandBarButton Button(string caption)
        {
            return Buttons().First(button => button.Caption == caption);
        }

        /// <summary>
        /// Carries out one command: select, click, options, new, close, unload or quit.
        /// </summary>
        public void Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            Array custom = new object[0];
            switch (words[0])
            {
                case "select":
                    string[] parts = rest.Split(' ');
                    // Trailing all-digit words are 1-based item numbers, and the words before them
                    // form the folder path, spaces allowed: select Personal/Inbox 1 2 gives
                    // Personal/Inbox and the numbers 1 and 2. A path ending in an all-digit word
                    // is read as numbers too.
                    int[] numbers = parts.Reverse().TakeWhile(part => part.All(char.IsDigit)).Reverse().Select(int.Parse).ToArray();
                    Outlook.MAPIFolder folder = Folder(string.Join(" ", parts.Take(parts.Length - numbers.Length)));
                    Outlook.Explorer explorer = Application.ActiveExplorer();
                    // A BeforeFolderSwitch handler may cancel the switch, and a switch clears the
                    // selection, so the items are added after it.
                    explorer.CurrentFolder = folder;
                    foreach (int number in numbers)
                    {
                        explorer.AddToSelection(folder.Items[number]);
                    }
                    break;
                case "click":
                    Button(rest).Execute();
                    PrintButtons();
                    break;
                case "options":
                    foreach (string title in Application.ShowOptions().Values)
                    {
                        Console.WriteLine("options page: " + title);
                    }
                    break;
                case "new":
                    Application.Explorers.Add(Application.ActiveExplorer().CurrentFolder);
                    break;
                case "close":
                    // Throws when no explorer is open, since ActiveExplorer then gives null.
                    Application.ActiveExplorer().Close();
                    break;
                case "unload":
                    if (loaded)
                    {
                        // Unlike Shutdown, no OnBeginShutdown comes first; a second unload does
                        // nothing.
                        AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
                        loaded = false;
                    }
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
            PrintFolders();
        }

        public void PrintButtons()
        {
            foreach (CommandBarButton button in Buttons())
            {
                Console.WriteLine("button {0}: {1}{2}", button.Caption, button.Enabled ? "enabled" : "disabled", button.State == MsoButtonState.msoButtonDown ? ", down" : "");
            }
        }

        public void PrintFolders()
        {
            foreach (Outlook.MAPIFolder store in Application.Session.Folders)
            {
                PrintFolder(store, store.Name);
            }
        }

        private void PrintFolder(Outlook.MAPIFolder folder, string path)
        {
            // Counts only the folder's own items, then recurses depth-first with slash-joined
            // paths.
            Console.WriteLine("folder {0}: {1} items", path, folder.Items.Count);
            foreach (Outlook.MAPIFolder child in folder.Folders)
            {
                PrintFolder(child, path + "/" + child.Name);
            }
        }
    }
}
