// Stand-in for Outlook's object model, the host that loads MineBex: only the members that MineBex
// and its host (the example, the tests) call. A profile is a folder; each of its subfolders is a
// store shown under the subfolder's name; folders are directories and mail items are files
// (1-based, in name order). Every change is made on disk. An exception thrown by an event handler
// does not escape into the host: it is written to standard error, as Outlook swallows it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderInbox = 6 }

    public enum OlShowItemCount { olNoItemCount = 0, olShowUnreadItemCount = 1, olShowTotalItems = 2 }

    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler(PropertyPages Pages);
    public delegate void ApplicationEvents_11_QuitEventHandler();
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void ExplorerEvents_10_BeforeFolderSwitchEventHandler(object NewFolder, ref bool Cancel);
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    internal static class Host
    {
        /// <summary>
        /// Calls each handler in turn; returns the arguments, so that ref values read back.
        /// </summary>
        internal static object[] Raise(Delegate handlers, params object[] args)
        {
            if (handlers != null)
            {
                foreach (Delegate handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Console.Error.WriteLine(ex.InnerException);
                    }
                }
            }
            return args;
        }

        internal static string[] Sorted(string[] paths)
        {
            Array.Sort(paths, StringComparer.Ordinal);
            return paths;
        }
    }

    public class Application
    {
        private readonly ExplorersClass explorers;
        private readonly Dictionary<string, Items> items = new Dictionary<string, Items>();

        /// <summary>
        /// Logs on to the profile held in the folder profilePath.
        /// </summary>
        public Application(string profilePath)
        {
            // Outlook's Application takes no arguments and works on a mail profile; in this stub
            // the profile is a folder given here, and the session joins NameSpace.LoggedOn at
            // once.
            Session = new NameSpace(this, Path.GetFullPath(profilePath));
            explorers = new ExplorersClass();
        }

        public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;
        public event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event_Quit;

        public NameSpace Session { get; private set; }

        public Explorers Explorers
        {
            get { return explorers; }
        }

        public Explorer ActiveExplorer()
        {
            // In this stub the active explorer is the last one opened that is still open, or null;
            // Outlook returns the topmost explorer window instead.
            return explorers.Open.LastOrDefault();
        }

        /// <summary>
        /// The user opens Tools, Options: the add-ins add their pages.
        /// </summary>
        public PropertyPages ShowOptions()
        {
            PropertyPages pages = new PropertyPages();
            Host.Raise(OptionsPagesAdd, pages);
            return pages;
        }

        public void Quit()
        {
            foreach (ExplorerClass explorer in explorers.Open.ToArray())
            {
                explorer.Close();
            }
            Host.Raise(ApplicationEvents_11_Event_Quit);
        }

        /// <summary>
        /// One Items object a folder, so that ItemAdd handlers hear of mail moved there later.
        /// </summary>
        internal Items ItemsOf(string folderPath)
        {
            Items folderItems;
            if (!items.TryGetValue(folderPath, out folderItems))
            {
                folderItems = new Items(this, folderPath);
                items[folderPath] = folderItems;
            }
            return folderItems;
        }
    }

    public class NameSpace
    {
        internal static readonly List<NameSpace> LoggedOn = new List<NameSpace>();
        internal readonly string ProfilePath;
        private readonly Application application;

        internal NameSpace(Application application, string profilePath)
        {
            this.application = application;
            ProfilePath = profilePath;
            LoggedOn.Add(this);
        }

        /// <summary>
        /// The stores' root folders.
        /// </summary>
        public Folders Folders
        {
            get { return new Folders(application, ProfilePath); }
        }

        public void Logoff()
        {
            LoggedOn.Remove(this);
        }
    }

    public class MAPIFolder
    {
        private readonly Application application;

        internal MAPIFolder(Application application, string path)
        {
            this.application = application;
            FolderPath = path;
        }

        /// <summary>
        /// The folder's directory.
        /// </summary>
        internal string FolderPath { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(FolderPath); }
        }

        /// <summary>
        /// The parent folder; a store's root has the NameSpace.
        /// </summary>
        public object Parent
        {
            get
            {
                string parent = Path.GetDirectoryName(FolderPath);
                if (parent == application.Session.ProfilePath)
                {
                    return application.Session;
                }
                return new MAPIFolder(application, parent);
            }
        }

        public Folders Folders
        {
            get { return new Folders(application, FolderPath); }
        }

        public Items Items
        {
            get { return application.ItemsOf(FolderPath); }
        }

        /// <summary>
        /// These only store their values in this stub; in Outlook they change how the folder is
        /// shown, and WebViewURL sets its home page.
        /// </summary>
        public OlShowItemCount ShowItemCount { get; set; }
        public string WebViewURL { get; set; }
        public bool WebViewOn { get; set; }
        public bool WebViewAllowNavigation { get; set; }

        public void MoveTo(MAPIFolder DestinationFolder)
        {
            Directory.Move(FolderPath, Path.Combine(DestinationFolder.FolderPath, Name));
        }
    }

    public class Folders : IEnumerable
    {
        private readonly Application application;
        private readonly string path;

        internal Folders(Application application, string path)
        {
            this.application = application;
            this.path = path;
        }

        public int Count
        {
            get { return Directory.GetDirectories(path).Length; }
        }

        public MAPIFolder this[object Index]
        {
            // Only a 1-based number works as Index in this stub; Outlook's Folders also accepts a
            // folder name, which the int cast here rejects.
            get { return new MAPIFolder(application, Host.Sorted(Directory.GetDirectories(path))[(int)Index - 1]); }
        }

        public MAPIFolder Add(string Name, object Type)
        {
            // Type is ignored in this stub; in Outlook it sets the kind of items the new folder
            // holds.
            return new MAPIFolder(application, Directory.CreateDirectory(Path.Combine(path, Name)).FullName);
        }

        public void Remove(int Index)
        {
            Directory.Delete(this[Index].FolderPath, true);
        }

        public IEnumerator GetEnumerator()
        {
            return Host.Sorted(Directory.GetDirectories(path)).Select(folder => new MAPIFolder(application, folder)).GetEnumerator();
        }
    }

    public class Items
    {
        private readonly Application application;
        private readonly string path;

        internal Items(Application application, string path)
        {
            this.application = application;
            this.path = path;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public int Count
        {
            get { return Directory.GetFiles(path).Length; }
        }

        public object this[object Index]
        {
            // As with Folders, Index must be a number in this stub, with items ordered by file
            // name.
            get { return new MailItem(application, Host.Sorted(Directory.GetFiles(path))[(int)Index - 1]); }
        }

        public void Remove(int Index)
        {
            File.Delete(((MailItem)this[Index]).FilePath);
        }

        internal void Added(MailItem item)
        {
            Host.Raise(ItemAdd, item);
        }
    }

    public class MailItem
    {
        private readonly Application application;

        internal MailItem(Application application, string path)
        {
            this.application = application;
            FilePath = path;
        }

        /// <summary>
        /// The mail's file.
        /// </summary>
        internal string FilePath { get; private set; }

        public object Parent
        {
            get { return new MAPIFolder(application, Path.GetDirectoryName(FilePath)); }
        }

        public int Size
        {
            get { return (int)new FileInfo(FilePath).Length; }
        }

        public object Move(MAPIFolder DestFldr)
        {
            string moved = Path.Combine(DestFldr.FolderPath, Path.GetFileName(FilePath));
            File.Move(FilePath, moved);
            MailItem item = new MailItem(application, moved);
            DestFldr.Items.Added(item);
            return item;
        }
    }

    public class Selection : List<object>
    {
    }

    public interface Explorer
    {
        event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;

        MAPIFolder CurrentFolder { get; set; }
        Selection Selection { get; }
        CommandBars CommandBars { get; }

        void SelectFolder(MAPIFolder Folder);
        void AddToSelection(object Item);
        void Close();
    }

    public class ExplorerClass : Explorer
    {
        private readonly ExplorersClass explorers;
        private MAPIFolder currentFolder;

        internal ExplorerClass(ExplorersClass explorers, MAPIFolder folder)
        {
            this.explorers = explorers;
            currentFolder = folder;
            Selection = new Selection();
            CommandBars = new CommandBars();
        }

        public event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
        public event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event_Close;

        /// <summary>
        /// Setting it raises BeforeFolderSwitch first; a handler's Cancel keeps the old folder.
        /// </summary>
        public MAPIFolder CurrentFolder
        {
            get
            {
                return currentFolder;
            }
            set
            {
                if (!(bool)Host.Raise(BeforeFolderSwitch, value, false)[1])
                {
                    currentFolder = value;
                    Selection.Clear();
                }
            }
        }

        public Selection Selection { get; private set; }
        public CommandBars CommandBars { get; private set; }

        public void SelectFolder(MAPIFolder Folder)
        {
            CurrentFolder = Folder;
        }

        public void AddToSelection(object Item)
        {
            Selection.Add(Item);
        }

        public void Close()
        {
            explorers.Open.Remove(this);
            Host.Raise(ExplorerEvents_10_Event_Close);
        }
    }

    public interface Explorers : IEnumerable
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        Explorer Add(object Folder);
    }

    public class ExplorersClass : Explorers
    {
        internal readonly List<ExplorerClass> Open = new List<ExplorerClass>();

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        /// <summary>
        /// Opens an explorer on Folder; it becomes the active one.
        /// </summary>
        public Explorer Add(object Folder)
        {
            // Outlook shows a new explorer only once its Display is called; this stub counts it as
            // open and active at once, so ActiveExplorer returns it.
            ExplorerClass explorer = new ExplorerClass(this, (MAPIFolder)Folder);
            Open.Add(explorer);
            Host.Raise(NewExplorer, explorer);
            return explorer;
        }

        public IEnumerator GetEnumerator()
        {
            return Open.ToArray().GetEnumerator();
        }
    }

    /// <summary>
    /// The pages added to the options dialog, each with its title.
    /// </summary>
    public class PropertyPages : Dictionary<object, string>
    {
    }

    public interface PropertyPage
    {
        bool Dirty { get; }

        void GetPageInfo(ref string HelpFile, ref int HelpContext);
        void Apply();
    }

    public interface PropertyPageSite
    {
        void OnStatusChange();
    }
}
