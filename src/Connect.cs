/*
 * An Outlook COM add-in that adds a toolbar whose buttons move mail into a shredder folder at the
 * store root, count and empty that folder, and pass settings, updates, registration and the
 * shredding itself to a companion program reached through SITSendMessage. OnConnection stores
 * references, and OnStartupComplete builds the toolbar, checks the license, tracks explorers and
 * hooks ItemAdd on the shredder folder and its "Deleted items" child. Each ItemAdd refreshes the
 * status counts in the registry. During the session the bits of iShredOnShutdown record the user's
 * choices. When the last explorer closes the folders may be emptied, and at shutdown SOSExit uses
 * those bits to decide whether to shred, writes the PST paths to the registry and makes the
 * companion's exit call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using Outlook = Microsoft.Office.Interop.Outlook;

using Microsoft.Office.Core;
using System.Runtime.InteropServices;
using ProfMan;


namespace MineBex
{
	/// <summary>
    /// The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("EB65F1DC-7EAD-467E-9EBB-BE863FB8B518"), ProgId("MineBex.Connect")]
	public partial class Connect : Extensibility.IDTExtensibility2
	{
		/// <summary>
		/// Set in OnConnection and cleared in OnDisconnection; most members reach Outlook through
		/// it, so they can only work between those two calls.
		/// </summary>
		private Outlook.Application applicationObject;
		private object addInInstance;

        /// <summary>
        /// Kept in a field so the NewExplorer subscription made in OnStartupComplete stays
        /// attached; a COM event source held only by a local can be released and stop raising
        /// events.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.ExplorersClass myExplorers;

        /// <summary>
        /// Popup on the toolbar that holds every button except Delete.
        /// </summary>
        private Microsoft.Office.Core.CommandBarPopup cbpSD = null;

        /// <summary>
        /// The buttons are kept so SOSCheckLicense and cbbFreeSpace_Click can change their Enabled,
        /// State and FaceId after creation, and so their Click subscriptions stay attached.
        /// </summary>
        private Microsoft.Office.Core.CommandBarButton cbbDeleteButton = null;
        private Microsoft.Office.Core.CommandBarButton cbbFreeSpace = null;
        private Microsoft.Office.Core.CommandBarButton cbbRunShredder = null;
        private Microsoft.Office.Core.CommandBarButton cbbSettings = null;
        private Microsoft.Office.Core.CommandBarButton cbbUpdate = null;
        private Microsoft.Office.Core.CommandBarButton cbbRegister = null;
        private Microsoft.Office.Core.CommandBarButton cbbTutorial = null;
        private Microsoft.Office.Core.CommandBarButton cbbAbout = null;
        private Microsoft.Office.Core.CommandBarButton cbbHomepage = null;
        private Microsoft.Office.Core.CommandBarButton cbbSupport = null;

        // Kept so that Outlook goes on raising ItemAdd on the shredder folders.
        private Outlook.Items shredderItems = null;
        /// <summary>
        /// Items of the "Deleted items" child, held for the same reason; its handler reports on the
        /// parent shredder folder.
        /// </summary>
        private Outlook.Items deletedItems = null;

        /// <summary>
        /// Win32 window lookup by class and title; a null class matches on title alone, and 0 comes
        /// back when no window matches.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Passed for the optional COM parameters that are left at their defaults.
        /// </summary>
        object oMissing = System.Reflection.Missing.Value;

        /// <summary>
        /// Created in OnStartupComplete; its Last_Explorer_Closed event triggers the count and the
        /// prompt when the final Outlook window closes.
        /// </summary>
        private ActiveExplorers myActiveExplorers = null;

        /// <summary>
        /// Obtained in OnConnection and used for every exchange with the companion: license,
        /// settings, update, register, status page, wait and exit.
        /// </summary>
        private SITSendMessage SendMessage = null;

        /// <summary>
        /// Bit flags: 1 a scheduled shred is due (set in SOSExit), 2 the shred-on-shutdown toggle,
        /// 4 Run Shredder was used, 8 shredding was already confirmed or Delete was used. Bits 4
        /// and 8 make SOSExit shred without asking.
        /// </summary>
        uint iShredOnShutdown = 0;

        /// <summary>
        /// Set only by Run Shredder; SOSExit sends it to the companion as 1 or 0.
        /// </summary>
        bool shouldRestartOutlook = false;
        /// <summary>
        /// Starts true, so nothing counts as licensed until SOSCheckLicense has an answer; it
        /// decides whether SOSExit and the last-explorer handler do any shredding work.
        /// </summary>
        bool bNoLicense = true;

        private CommandBar ixleTroBar = null;
        private CommandBars commandBars = null;

        /// <summary>
        /// COM creates the add-in through this parameterless constructor; all setup waits for
        /// OnConnection and OnStartupComplete.
        /// </summary>
        public Connect()
		{
		}

		/// <summary>
		///		Implements the OnConnection method of the IDTExtensibility2 interface.
		///		Receives notification that the Add-in is being loaded.
		/// </summary>
		/// <param term='application'>
		///		Root object of the host application.
		/// </param>
		/// <param term='connectMode'>
		///		Describes how the Add-in is being loaded.
		/// </param>
		/// <param term='addInInst'>
		///		Object representing this Add-in.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			// Only references are stored here; toolbar and folder work waits for
			// OnStartupComplete, when an explorer exists.
			try
			{
				applicationObject = (Outlook.Application)application;
				addInInstance = addInInst;

                // Obtained once here and reused by every later call to the companion.
                SendMessage = SITSendMessage.GetInstance();

            }
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "IxleTro E-mail Shredder");
			}
		}

		/// <summary>
		///     Implements the OnDisconnection method of the IDTExtensibility2 interface.
		///     Receives notification that the Add-in is being unloaded.
		/// </summary>
		/// <param term='disconnectMode'>
		///     Describes how the Add-in is being unloaded.
		/// </param>
		/// <param term='custom'>
		///     Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
		{
            try 
            {
                // On host shutdown Outlook has already called OnBeginShutdown, so it is called
                // here only for other kinds of unload, and SOSExit runs once per unload.
                if (disconnectMode != Extensibility.ext_DisconnectMode.ext_dm_HostShutdown)
                {
                    OnBeginShutdown(ref custom);
                }
                // Dropping the references lets the runtime release the Outlook and companion
                // objects.
                applicationObject = null;
                myActiveExplorers = null;
                SendMessage = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "IxleTro E-mail Shredder");
            }
		}

		/// <summary>
		///		Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
		///     Receives notification that the collection of Add-ins has changed.
		/// </summary>
		/// <param term='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>
		///		Implements the OnStartupComplete method of the IDTExtensibility2 interface.
		///		Receives notification that the host application has completed loading.
		/// </summary>
		/// <param term='custom'>
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
            try
            {
                // Uses the explorer that is active at startup; if no explorer is open the call
                // fails, and the catch reports it, leaving the add-in without toolbar or folder
                // hooks.
                commandBars = applicationObject.ActiveExplorer().CommandBars;
                // The last argument makes the bar temporary, so Outlook does not keep it between
                // sessions; each control added below also passes true for Temporary.
                ixleTroBar = commandBars.Add("IxleTro", MsoBarPosition.msoBarTop, false, true);
                ixleTroBar.Visible = true;

                // Delete sits on the bar itself, and the remaining buttons go into the popup added
                // next.
                cbbDeleteButton = AddButton(ixleTroBar.Controls, "Delete", cbbDelete_Click);
                cbpSD = (CommandBarPopup)ixleTroBar.Controls.Add(MsoControlType.msoControlPopup, oMissing, oMissing, oMissing, true);
                cbpSD.Caption = "IxleTro";
                cbbFreeSpace = AddButton(cbpSD.Controls, "Shred on shutdown", cbbFreeSpace_Click);
                cbbRunShredder = AddButton(cbpSD.Controls, "Run Shredder", cbbRunShredder_Click);
                cbbSettings = AddButton(cbpSD.Controls, "Settings", cbbSettings_Click);
                cbbUpdate = AddButton(cbpSD.Controls, "Update", cbbUpdate_Click);
                cbbRegister = AddButton(cbpSD.Controls, "Register", cbbRegister_Click);
                cbbTutorial = AddButton(cbpSD.Controls, "Tutorial", cbbTutorial_Click);
                cbbAbout = AddButton(cbpSD.Controls, "About", cbbAbout_Click);
                cbbHomepage = AddButton(cbpSD.Controls, "Homepage", cbbHomepage_Click);
                cbbSupport = AddButton(cbpSD.Controls, "Support", cbbSupport_Click);

                // Must come after the buttons are created, because SOSCheckLicense sets Enabled on
                // five of them. Startup passes true for DoSubscriptionCheck, while Register passes
                // false.
                SOSCheckLicense(true);

                myActiveExplorers = new ActiveExplorers();
                myActiveExplorers.Last_Explorer_Closed += new EventHandler(myActiveExplorers_Last_Explorer_Closed);
                myExplorers = (Outlook.ExplorersClass)applicationObject.Explorers;
                // Windows that are already open are registered first and later ones through
                // NewExplorer, so ActiveExplorers sees every window and raises
                // Last_Explorer_Closed only when the last one closes.
                foreach (Outlook.Explorer explorer in myExplorers)
                {
                    myActiveExplorers.Add(explorer);
                }
                // Each new window goes straight to ActiveExplorers.Add, which tracks it until its
                // own close event.
                myExplorers.NewExplorer += new Outlook.ExplorersEvents_NewExplorerEventHandler(myActiveExplorers.Add);

                // Outlook raises OptionsPagesAdd while it builds its Options dialog; the handler
                // adds this add-in's page.
                applicationObject.OptionsPagesAdd += new Outlook.ApplicationEvents_11_OptionsPagesAddEventHandler(applicationObject_OptionsPagesAdd);
                // Hooked only on the explorer active at startup, so switching into the shredder
                // folder in another window does not refresh its status page.
                applicationObject.ActiveExplorer().BeforeFolderSwitch += new Outlook.ExplorerEvents_10_BeforeFolderSwitchEventHandler(Connect_BeforeFolderSwitch);

                // Finds or creates the shredder folder in the root of the store shown at startup.
                // Both ItemAdd handlers end in CreateStatusPage for this folder, so moving mail
                // into it or its child refreshes the counts.
                Outlook.MAPIFolder shredderFolder = SOSAddShredderFolder();
                shredderItems = shredderFolder.Items;
                shredderItems.ItemAdd += new Outlook.ItemsEvents_ItemAddEventHandler(Items_ItemAdd);
                // SOSGetDeletedFolder finds the child that SOSAddShredderFolder has already
                // created or found.
                deletedItems = SOSGetDeletedFolder(shredderFolder).Items;
                deletedItems.ItemAdd += new Outlook.ItemsEvents_ItemAddEventHandler(Items_ItemAdd_Deleted);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "IxleTro E-mail Shredder");
            }
		}

        /// <summary>
        /// Adds a temporary button to the given collection, sets its caption and wires its Click
        /// handler; callers keep the returned reference in a field.
        /// </summary>
        private CommandBarButton AddButton(CommandBarControls controls, string caption, _CommandBarButtonEvents_ClickEventHandler click)
        {
            CommandBarButton button = (CommandBarButton)controls.Add(MsoControlType.msoControlButton, oMissing, oMissing, oMissing, true);
            button.Caption = caption;
            button.Click += click;
            return button;
        }

		/// <summary>
		///		Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
		///		Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param term='custom'>
		///		Array of parameters that are host application specific.
		///</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
            // All shutdown work is in SOSExit; OnDisconnection explains when this runs.
            SOSExit();
		}

        /// <summary>
        /// Returns the shredder folder at the root of the store behind the active explorer's
        /// current folder, or null when no explorer is open. On first use it creates the folder
        /// with a status web view and a "Deleted items" child, writes the status page and switches
        /// the explorer to the new folder.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MAPIFolder SOSAddShredderFolder()
        {
            Microsoft.Office.Interop.Outlook.Explorer activeExplorer = applicationObject.ActiveExplorer();
            
            if (activeExplorer == null)
            {
                return null;
            }

            Microsoft.Office.Interop.Outlook.MAPIFolder rootFolder = activeExplorer.CurrentFolder;
            // Traverse up root folder
            try
            {
                // A top-level folder's Parent is the NameSpace, not a MAPIFolder, so the cast
                // throws there; the catch swallows it and rootFolder stays at the top folder
                // reached.
                while (rootFolder.Parent != null)
                {
                    rootFolder = (Microsoft.Office.Interop.Outlook.MAPIFolder) rootFolder.Parent;
                }
            }
            catch (Exception ex)
            {
                // ignore. We are probably standing in CalendarFolder, TaskFolders or ContactFolders;
            }

            Microsoft.Office.Interop.Outlook.MAPIFolder SOSfolder = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder deletedItemsFolder = null;
            try
            {
                // check if folder is allready created in root folder
                foreach (Microsoft.Office.Interop.Outlook.MAPIFolder item in rootFolder.Folders)
                {
                    // The match is an exact, case-sensitive name; if several children match, the
                    // last one wins.
                    if (item.Name.Equals("IxleTro Shredder"))
                    {
                        SOSfolder = item;
                    }
                }
                if (SOSfolder == null)
                {
                    // The olFolderInbox type makes a mail folder, so it holds the MailItems that
                    // the ItemAdd handlers cast.
                    SOSfolder = rootFolder.Folders.Add("IxleTro Shredder", Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);

                    SOSfolder.ShowItemCount = Microsoft.Office.Interop.Outlook.OlShowItemCount.olShowTotalItems;
                    // The web view points to an HTML page under the user's application-data
                    // folder; CreateStatusPage, called next, ends with the companion's status-page
                    // call.
                    SOSfolder.WebViewURL = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\IxleTro Security\\IxleTro E-mail Shredder\\StatusPage\\StatusPage.html";
                    SOSfolder.WebViewOn = true;
                    SOSfolder.WebViewAllowNavigation = true;

                    CreateStatusPage(SOSfolder);

                    deletedItemsFolder = SOSfolder.Folders.Add("Deleted items", Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
                    if (deletedItemsFolder != null)
                    {
                        deletedItemsFolder.ShowItemCount = Microsoft.Office.Interop.Outlook.OlShowItemCount.olShowTotalItems;
                    }
                    // Only a newly created folder is selected; an existing one is returned without
                    // changing the view.
                    activeExplorer.SelectFolder(SOSfolder);
                }
                else
                {
                    // For an existing folder the item-count display and a missing "Deleted items"
                    // child are restored, but the web view settings are left unchanged.
                    SOSfolder.ShowItemCount = Microsoft.Office.Interop.Outlook.OlShowItemCount.olShowTotalItems;
                    foreach (Microsoft.Office.Interop.Outlook.MAPIFolder item in SOSfolder.Folders)
                    {
                        if (item.Name.Equals("Deleted items"))
                        {
                            deletedItemsFolder = item;
                        }
                    }
                    if (deletedItemsFolder == null)
                    {
                        deletedItemsFolder = SOSfolder.Folders.Add("Deleted items", Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
                        if (deletedItemsFolder != null)
                        {
                            deletedItemsFolder.ShowItemCount = Microsoft.Office.Interop.Outlook.OlShowItemCount.olShowTotalItems;
                        }
                    }
                    else
                    {
                        deletedItemsFolder.ShowItemCount = Microsoft.Office.Interop.Outlook.OlShowItemCount.olShowTotalItems;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // A swallowed failure leaves SOSfolder as far as the lookup got, which is null if
            // enumerating the root's folders failed.
            return SOSfolder;
        }

        /// <summary>
        /// Finds or creates the "Deleted items" child of the given shredder folder. Null in gives
        /// null out, and a failure is swallowed, so the result can be null.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MAPIFolder SOSGetDeletedFolder(Microsoft.Office.Interop.Outlook.MAPIFolder shredderFolder)
        {
            if (shredderFolder == null)
            {

                return null;
            }

            Microsoft.Office.Interop.Outlook.MAPIFolder deletedItemsFolder = null;
            try
            {
                // check if folder is allready created in root folder
                foreach (Microsoft.Office.Interop.Outlook.MAPIFolder item in shredderFolder.Folders)
                {
                    if (item.Name.Equals("Deleted items"))
                    {
                        deletedItemsFolder = item;
                    }
                }
                if (deletedItemsFolder == null)
                {
                    deletedItemsFolder = shredderFolder.Folders.Add("Deleted items", Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
                }
            }
            catch (Exception ex)
            {
            }
            return deletedItemsFolder;
        }
        /// <summary>
        /// Without a license it only makes the exit call with zeros. Otherwise it settles whether
        /// to shred from the bits and the dialogs, records the PST paths when shredding, and passes
        /// the window handle and restart flag in the exit call.
        /// </summary>
        private void SOSExit()
        {
            if (bNoLicense)
            {
                SendMessage.ID_APP_OUTLOOK_EXIT(0, 0);
            }
            else
            {
                // The companion answers 1 when a scheduled shred is due.
                if (SendMessage.ID_APP_ISTIMEFORSCHEDULESHRED() == 1)
                {
                    // Bit 1 makes the dialog below use the scheduled wording, unless bit 4 or 8
                    // skips the dialogs.
                    iShredOnShutdown |= 1;
                }

                bool bDoShred = false;
                // Any set bit means a shred unless a dialog below is answered No.
                if (iShredOnShutdown != 0)
                {
                    bDoShred = true;
                }

                // show dialog if iShredOnShutdown was set to autoshred (settings) or active due to wait state
                if ((iShredOnShutdown & 8) != 8 && (iShredOnShutdown & 4) != 4)
                {
                    // check if autmatic (timer controlled shred) is set
                    if ((iShredOnShutdown & 1) == 1)
                    {
                        // Bit 1 is checked before bit 2, so at most one question is asked.
                        if (MessageBox.Show("You have scheduled to run your IxleTro E-mail Shredder at this time. Would you like to perform the shredding now?", "IxleTro E-mail Shredder", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            bDoShred = true;
                        }
                        else
                        {
                            bDoShred = false;
                        }
                    }
                    else if ((iShredOnShutdown & 2) == 2)
                    {
                        if (MessageBox.Show("You have choosed to run your IxleTro E-mail Shredder. Would you like to perform the shredding now?", "IxleTro E-mail Shredder", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            bDoShred = true;
                        }
                        else
                        {
                            bDoShred = false;
                        }
                    }
                }

                // Worked: 2 (toggle only) asks the chosen-shred question and follows the answer; 3
                // asks the scheduled question; 6 or 10 skip both dialogs and shred; 0 asks nothing
                // and does not shred.
                if (bDoShred)
                {
                    try
                    {
                        // MAPI property tag PR_PST_PATH, read from each store's profile section.
                        int iPstPathTag = 0x6700001E;
                        // get profiles

                        ProfMan.Profiles profiles = new Profiles();
                        // Counts on across profiles, so every store of this run has its own value.
                        int newIndex = 0;
                        // Both ProfMan collections are walked from 1 to Count inclusive, as they
                        // are indexed from 1.
                        for (int iProfIndex = 1; iProfIndex <= profiles.Count; iProfIndex++)
                        {
                            Profile profile = profiles[iProfIndex];
                            Services services = profile.Services;
                            for (int iServIndex = 1; iServIndex <= services.Count; iServIndex++)
                            {
                                Service service = services[iServIndex];

                                // Only services with these two names, the ANSI and Unicode PST
                                // store services, are recorded; other stores are skipped.
                                if (service.ServiceName.CompareTo("MSPST MS") == 0 || service.ServiceName.CompareTo("MSUPST MS") == 0)
                                {
                                    String valueName = "";

                                    // The key is opened writable once for each PST service in turn
                                    // and closed in the finally below.
                                    RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\IxleTro Security\\IxleTro E-mail Shredder\\PST", true);

                                    try
                                    {
                                        // A newly created key has no old values, so the earlier
                                        // values are cleared only when the key already existed.
                                        if (key == null)
                                        {
                                            key = Registry.CurrentUser.CreateSubKey("Software\\IxleTro Security\\IxleTro E-mail Shredder\\PST");
                                        }
                                        else if (newIndex == 0)
                                        {
                                            // remove old pst;s
                                            string[] spNames = key.GetValueNames();
                                            // Clears the values of an earlier run before the first
                                            // store is written.
                                            foreach (string str in spNames)
                                            {
                                                key.DeleteValue(str);
                                            }
                                        }
                                        // Worked: two profiles with one PST each write PST0 and
                                        // PST1. newIndex goes up only after SetValue succeeds, so
                                        // a failed store leaves no gap in the numbering.
                                        valueName = "PST" + newIndex.ToString();
                                        // The path is read from the profile section of the
                                        // service's first provider and stored as the string form
                                        // of that property value.
                                        key.SetValue(valueName, service.Providers[1].ProfSect[iPstPathTag].ToString());
                                        newIndex++;
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.ToString(), "IxleTro E-mail Shredder");
                                    }
                                    finally
                                    {
                                        if (key != null)
                                        {
                                            key.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString(), "IxleTro E-mail Shredder");
                    }
                }

                // Finds the main window by its title; the handle is 0 when no window matches.
                int window_handle = FindWindow(null, "Microsoft Outlook");
                int restartOutlook = 0;
                if (shouldRestartOutlook)
                {
                    restartOutlook = 1;
                }
                // The handle and restart flag are sent only when shredding; otherwise both
                // arguments are 0, the same call the unlicensed path makes.
                if (bDoShred)
                {
                    SendMessage.ID_APP_OUTLOOK_EXIT(window_handle, restartOutlook);
                }
                else
                {
                    SendMessage.ID_APP_OUTLOOK_EXIT(0, 0);
                }
            }
        }

        /// <summary>
        /// Visits every top-level folder of the session, one per store, and looks for a shredder
        /// folder directly below it. With delete false it only counts the items; with delete true
        /// it empties the folder and adds to the registry totals. Returns the item total across
        /// stores, and a failure in one store is shown while the next store is still processed.
        /// </summary>
        int SITEmptyShredFolders(bool delete)
        {
            int amount = 0;

            Microsoft.Office.Interop.Outlook.MAPIFolder SOSfolder = null;
            foreach (Microsoft.Office.Interop.Outlook.MAPIFolder mapiFolder in applicationObject.Session.Folders )
            {
                try
                {
                    SOSfolder = null;
                    try
                    {
                        foreach (Microsoft.Office.Interop.Outlook.MAPIFolder item in mapiFolder.Folders)
                        {
                            if (item.Name.Equals("IxleTro Shredder"))
                            {
                                SOSfolder = item;
                            }
                        }
                    }
                    catch (Exception exx)
                    { }

                    if (SOSfolder != null)
                    {
                        if (delete)
                        {
                            // Size is measured before emptying, since afterwards nothing is left
                            // to measure.
                            long bytes = CountEmailsSize(SOSfolder, 0);

                            // This store's count goes into the total returned and the stored total.
                            int shredded = SITEmptyFolder(SOSfolder, 0);
                            amount += shredded;
                            String valueName = "EmailsTotalShred";

                            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\IxleTro Security\\IxleTro E-mail Shredder\\Status", true);

                            try
                            {
                                if (key == null)
                                {
                                    key = Registry.CurrentUser.CreateSubKey("Software\\IxleTro Security\\IxleTro E-mail Shredder\\Status");
                                }
                                try
                                {
                                    // A missing value comes back as null and the unboxing cast
                                    // throws, so the first run starts from this store's count.
                                    // Worked: stored 5 and 3 shredded now writes 8, while amount
                                    // grew by 3 only.
                                    shredded += (int)key.GetValue(valueName);
                                }
                                catch (Exception e)
                                {
                                }
                                key.SetValue(valueName, shredded);

                                Int64 iBytesAlready = 0;
                                try
                                {
                                    // Stored as a string holding the Int64 total; a missing value
                                    // converts from null to 0.
                                    iBytesAlready = Convert.ToInt64((string)key.GetValue("TotalBytes"));
                                }
                                catch (Exception e)
                                {
                                }
                                iBytesAlready += bytes;
                                key.SetValue("TotalBytes", iBytesAlready.ToString());
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.ToString(), "IxleTro E-mail Shredder");
                            }
                            finally
                            {
                                if (key != null)
                                {
                                    key.Close();
                                }
                            }


                        }
                        else
                        {
                            // Counting leaves the folders and the registry untouched.
                            amount += CountEmails(SOSfolder, 0);
                        }

                    }


                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "IxleTro E-mail Shredder");
                }
            }
            return amount;
            
        }

        /// <summary>
        /// Empties a folder recursively: each subfolder is emptied and then removed, always at
        /// index 1 because the collection renumbers after each removal, and then the items are
        /// removed the same way. Returns items only, not folders. Worked: 2 items plus a child
        /// holding 3 returns 5.
        /// </summary>
        int SITEmptyFolder(Microsoft.Office.Interop.Outlook.MAPIFolder shredFolder, int amount)
        {

            while (shredFolder.Folders.Count != 0)
            {
                amount += SITEmptyFolder(shredFolder.Folders[1], 0);
                shredFolder.Folders.Remove(1);
            }

            // The count is taken before the removals so the return includes these items.
            amount += shredFolder.Items.Count;
            while (shredFolder.Items.Count > 0)
            {
                shredFolder.Items.Remove(1);
            }

            return amount;
        }
        
        /// <summary>
        /// Releasing the button sets iShredOnShutdown to 0, which also clears bits 1, 4 and 8 set
        /// earlier; pressing it adds bit 2 and keeps the others.
        /// </summary>
        private void cbbFreeSpace_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (cbbFreeSpace.State == MsoButtonState.msoButtonDown)
            {
                cbbFreeSpace.State = MsoButtonState.msoButtonUp;
                cbbFreeSpace.FaceId = 0;
                iShredOnShutdown = 0;
            }
            else
            {
                cbbFreeSpace.State = MsoButtonState.msoButtonDown;
                cbbFreeSpace.FaceId = 1664;
                iShredOnShutdown |= 2;
            }
        }
        /// <summary>
        /// Opens the address with the shell's default handler; a failure is shown with its stack
        /// trace.
        /// </summary>
        private void cbbHomepage_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                Process.Start("http://www.ixletro.example");
            }
            catch (Exception e)
            {
                MessageBox.Show("Error " + e.Message + e.StackTrace, "IxleTro E-mail Shredder");
            }
        }
        /// <summary>
        /// Same as the homepage button, with the support address.
        /// </summary>
        private void cbbSupport_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                Process.Start("http://www.ixletro.example/support");
            }
            catch (Exception e)
            {
                MessageBox.Show("Error " + e.Message + e.StackTrace, "IxleTro E-mail Shredder");
            }
        }

        /// <summary>
        /// The page is created and added inside the EnableThemingInScope block, which is disposed
        /// once Add returns.
        /// </summary>
        private void applicationObject_OptionsPagesAdd(Outlook.PropertyPages Pages)
        {
            using (new EnableThemingInScope(true))
            {
                Pages.Add(new DaldeVia(), "IxleTro");
            }
        }

        /// <summary>
        /// Settings and Update are handled entirely by the companion program.
        /// </summary>
        private void cbbSettings_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            SendMessage.ID_APP_SETTINGS();
        }

        private void cbbUpdate_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            SendMessage.ID_APP_UPDATE();
        }

        /// <summary>
        /// After registering, the status page is rebuilt and the license is checked again with
        /// DoSubscriptionCheck false, so the buttons follow the new license at once.
        /// </summary>
        private void cbbRegister_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            SendMessage.ID_APP_REGISTER();

            // Register command always creates a new information page
            CreateStatusPage(SOSAddShredderFolder());

            SOSCheckLicense(false);
        }

        /// <summary>
        /// Asks the companion program for the license and enables or disables the licensed
        /// buttons to match.
        /// </summary>
        private void SOSCheckLicense(bool DoSubscriptionCheck)
        {
            // Check license
            int license = SendMessage.ID_APP_OUTLOOK_START(DoSubscriptionCheck);
            
            // Only the answers 100 and 1 count as licensed; every other value disables the
            // licensed buttons.
            if ((license == 100) || (license == 1))
            {
                bNoLicense = false;
            }
            else
            {
                bNoLicense = true;
            }


            // Register, Tutorial, About, Homepage and Support stay enabled either way, so an
            // unlicensed user can still register.
            if (bNoLicense)
            {
                this.cbbFreeSpace.Enabled = false;
                this.cbbSettings.Enabled = false;
                this.cbbUpdate.Enabled = false;
                this.cbbDeleteButton.Enabled = false;
                this.cbbRunShredder.Enabled = false;
            }
            else
            {
                this.cbbFreeSpace.Enabled = true;
                this.cbbSettings.Enabled = true;
                this.cbbUpdate.Enabled = true;
                this.cbbDeleteButton.Enabled = true;
                this.cbbRunShredder.Enabled = true;
            }
        }

        /// <summary>
        /// Finds or creates the shredder folder, switches the active explorer to it and refreshes
        /// its status page.
        /// </summary>
        private void cbbAbout_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {

            Microsoft.Office.Interop.Outlook.MAPIFolder folder = SOSAddShredderFolder();
            
            applicationObject.ActiveExplorer().CurrentFolder = folder;
            
            CreateStatusPage(folder);
        }

        private void cbbTutorial_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {

                // The value under this machine-wide key names the install folder, and the tutorial
                // page below it is opened by the shell; a missing key or value throws and is shown
                // as a message.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\IxleTro Security\\Paths\\App Paths");
                string str = (string)key.GetValue("IxleTro E-mail Shredder");
                key.Close();

                str += "\\Template\\TutorialPage.html";

                Process.Start(str);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "IxleTro E-mail Shredder");
            }
        }

        /// <summary>
        /// After the user confirms, this sets bit 4 and the restart flag, empties every shredder
        /// folder now and quits Outlook. With the folders already empty, the last-explorer handler
        /// finds nothing to count, and SOSExit skips the questions because of bit 4.
        /// </summary>
        private void cbbRunShredder_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            SITDoShredDialog shredDialog = new SITDoShredDialog("Do you want to shutdown Outlook and start IxleTro E-mail Shredder to perform the shredding?\n- ALL e-mails in your IxleTro Shredder folder will be permanently erased.\n- ALL deleted history in your Outlook file will also be permanently erased.");
            if (shredDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            shredDialog = null;

            iShredOnShutdown |= 4;
            shouldRestartOutlook = true;
            SITEmptyShredFolders(true);
            applicationObject.Quit();
        }

        /// <summary>
        /// Moves the selected items into the "Deleted items" child of the shredder folder, or, when
        /// nothing is selected, moves the whole current folder there; bit 8 then lets SOSExit shred
        /// without asking.
        /// </summary>
        private void cbbDelete_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {

            Microsoft.Office.Interop.Outlook.MAPIFolder folder = SOSAddShredderFolder();
            Microsoft.Office.Interop.Outlook.MAPIFolder shredFolder = SOSGetDeletedFolder(folder);

            try
            {
                bool didMove = false;

                if (this.applicationObject.ActiveExplorer() != null)
                {
                    foreach (Microsoft.Office.Interop.Outlook.MailItem item in applicationObject.ActiveExplorer().Selection)
                    {
                        didMove = true;
                        item.Move(shredFolder);
                    }


                    if (didMove == false)
                    {
                        if (applicationObject.ActiveExplorer() != null)
                        {
                            applicationObject.ActiveExplorer().CurrentFolder.MoveTo(shredFolder);
                        }
                    }
                }
                // Reached only when the moves did not throw.
                iShredOnShutdown |= 8;
            }
            catch (Exception ex)
            {
                // ignore, We are probably standing in CalendarFolder, TaskFolders or ContactFolders;
            }         


            // The status page is refreshed whether or not the move succeeded.
            CreateStatusPage(folder);
        }



        

        /// <summary>
        /// When unlicensed, this only makes the companion's wait call. When licensed and items
        /// wait, bit 2 or 4 empties the folders without asking and otherwise a dialog asks. OK
        /// empties them and sets bit 8, while Cancel resets the flags to 0, so SOSExit shreds only
        /// if a scheduled shred turns out to be due.
        /// </summary>
        private void myActiveExplorers_Last_Explorer_Closed(object sender, EventArgs e)
        {

            if (bNoLicense)
            {
                SendMessage.ID_APP_OUTLOOK_WAIT_DLG();
            }
            else
            {
                // With delete false this only counts, leaving the folders and the registry
                // unchanged.
                int amount = SITEmptyShredFolders(false);

                if (amount > 0)
                {
                    // Shred on shutdown auto selected by user
                    if ((iShredOnShutdown & 2) == 2)
                    {
                        SITEmptyShredFolders(true);
                    }
                    // Wait state has been activated due to delete mail without starting GUI
                    else if ((iShredOnShutdown & 4) == 4)
                    {
                        SITEmptyShredFolders(true);
                    }
                    else
                    {
                        SITDoShredDialog shredDialog = new SITDoShredDialog(amount);
                        if (shredDialog.ShowDialog() == DialogResult.OK)
                        {
                            SITEmptyShredFolders(true);
                            iShredOnShutdown |= 8;
                        }
                        else
                        {
                            iShredOnShutdown = 0;
                        }

                        shredDialog = null;
                    }
                }
                SendMessage.ID_APP_OUTLOOK_WAIT_DLG();
            }
        }

        private void Connect_BeforeFolderSwitch(object NewFolder, ref bool Cancel)
        {
            // Any folder with the shredder folder's exact name gets its status refreshed when the
            // user switches into it.
            if (((Microsoft.Office.Interop.Outlook.MAPIFolder)NewFolder).Name.Equals("IxleTro Shredder"))
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder folder = (Microsoft.Office.Interop.Outlook.MAPIFolder)NewFolder;
                CreateStatusPage(folder);
            }
        }

        /// <summary>
        /// Writes EmailsToShred and FoldersToShred to the Status key and then makes the companion's
        /// status-page call; null in returns at once, skipping the companion call too.
        /// </summary>
        private void CreateStatusPage(Microsoft.Office.Interop.Outlook.MAPIFolder shredFolder)
        {
            if (shredFolder == null)
            {
                return;
            }

            // Save status on how many emails and folders we have in our Shred Folders.
            String valueName = "";

            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\IxleTro Security\\IxleTro E-mail Shredder\\Status", true);

            try
            {
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey("Software\\IxleTro Security\\IxleTro E-mail Shredder\\Status");
                }

                valueName = "EmailsToShred";
                int amount = CountEmails(shredFolder, 0);
                key.SetValue(valueName, amount);

                valueName = "FoldersToShred";
                amount = CountFolders(shredFolder, 0);
                // One folder is left out of the count, so a shredder folder holding only its
                // "Deleted items" child reports 0 rather than 1.
                if(amount>0){
                    amount--;
                }
                key.SetValue(valueName, amount);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "IxleTro E-mail Shredder");
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            SendMessage.ID_CREATE_STATUS_PAGE();
        }
        /// <summary>
        /// Counts the items in the folder and, recursively, in every subfolder; amount is only a
        /// starting value, and every caller passes 0.
        /// </summary>
        private int CountEmails(Microsoft.Office.Interop.Outlook.MAPIFolder shredFolder, int amount)
        {
            foreach (Microsoft.Office.Interop.Outlook.MAPIFolder item in shredFolder.Folders)
            {
                amount += CountEmails(item, 0);
            }

            amount += shredFolder.Items.Count;

            return amount;
        }

        /// <summary>
        /// Sums the Size of every MailItem in the tree; items that are not MailItems fail the cast
        /// and add nothing. The loop runs from 1 to Count to match Outlook's 1-based Items
        /// indexing.
        /// </summary>
        private long CountEmailsSize(Microsoft.Office.Interop.Outlook.MAPIFolder shredFolder, long bytes)
        {
            foreach (Microsoft.Office.Interop.Outlook.MAPIFolder item in shredFolder.Folders)
            {
                bytes += CountEmailsSize(item, 0);
            }

            for (int i = 1; i <= shredFolder.Items.Count; i++)
            {
                try
                {
                    bytes += ((Microsoft.Office.Interop.Outlook.MailItem)(shredFolder.Items[i])).Size;
                }
                catch (Exception ex)
                {

                }
            }

            return bytes;
        }
        /// <summary>
        /// Counts every folder below the given one at any depth, without the folder itself. Worked:
        /// children A and B, with C under A, gives 1 from A plus 2 direct children, which is 3.
        /// </summary>
        private int CountFolders(Microsoft.Office.Interop.Outlook.MAPIFolder shredFolder, int amount)
        {
            foreach (Microsoft.Office.Interop.Outlook.MAPIFolder item in shredFolder.Folders)
            {
                amount += CountFolders(item, 0);
            }

            amount += shredFolder.Folders.Count;

            return amount;
        }
        /// <summary>
        /// The new item's Parent is the shredder folder, so its counts are refreshed; items that
        /// are not mail fail the cast and are ignored.
        /// </summary>
        private void Items_ItemAdd(object Item)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.MailItem mailItem = (Microsoft.Office.Interop.Outlook.MailItem)Item;
                Microsoft.Office.Interop.Outlook.MAPIFolder shredFolder = (Microsoft.Office.Interop.Outlook.MAPIFolder)mailItem.Parent;
                CreateStatusPage(shredFolder);
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Climbs two parents so the status page counts the whole shredder folder, not just its
        /// "Deleted items" child.
        /// </summary>
        private void Items_ItemAdd_Deleted(object Item)
        {

            try
            {
                Microsoft.Office.Interop.Outlook.MailItem mailItem = (Microsoft.Office.Interop.Outlook.MailItem)Item;

                Microsoft.Office.Interop.Outlook.MAPIFolder deletedFolder = (Microsoft.Office.Interop.Outlook.MAPIFolder)mailItem.Parent;
                Microsoft.Office.Interop.Outlook.MAPIFolder shredFolder = (Microsoft.Office.Interop.Outlook.MAPIFolder)deletedFolder.Parent;
                CreateStatusPage(shredFolder);
            }
            catch (Exception e)
            {
            }
        }
	}
}
