using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using Microsoft.Win32;

using Outlook = Microsoft.Office.Interop.Outlook;

using Microsoft.Office.Core;
using ProfMan;



namespace MineBex
{
    /// <summary>
    /// Tracks open Outlook explorers by wrapper ID so the add-in can react when the last one
    /// closes.
    /// </summary>
    public class ActiveExplorers
    {
        /// <summary>
        /// Keyed by XExplorer.ID; a SortedList throws on a duplicate key, which Add catches and
        /// reports.
        /// </summary>
        private SortedList myActiveExplorers = null;

        public ActiveExplorers()
        {
            try
            {
                myActiveExplorers = new SortedList(25);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Finalizer runs on the GC thread, so any message box shown here appears at an
        /// unpredictable time.
        /// </summary>
        ~ActiveExplorers()
        {
            try
            {
                myActiveExplorers.Clear();
                myActiveExplorers = null;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        public void Add(Outlook.Explorer explorer)
        {
            try
            {
                //  We cannot expect that we can use the reference to the Explorer object itself as the key in a
                //  sorted list because the ObjectModel does not guarantee that you will always be offered the
                //  same object reference.

                //  For example in the sequence:
                //      Set xE1 = Application.Explorers.Item(1)
                //      Set xE2 = Application.Explorers.Item(1)
                //      Set xE3 = Application.Explorers.Item(1)

                //      We will likely end up with the three variables looking at different objects although
                //      the object has not changed. i.e. Object equality is not equavlent to Object Identity.

                XExplorer myExplorer = new XExplorer(explorer);

                // Subscribe before adding so every tracked wrapper can remove itself when its
                // window closes.
                myExplorer.Explorer_Closed += new System.EventHandler(myExplorer_Explorer_Closed);
                    
                    myActiveExplorers.Add(myExplorer.ID, myExplorer);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        private void myExplorer_Explorer_Closed(object sender, System.EventArgs e)
        {
            // Pick out the instance generating the event.
            XExplorer myExplorer = (XExplorer)sender;
            // Remove is a no-op for a missing key, so a repeated close event cannot throw here.
            myActiveExplorers.Remove(myExplorer.ID);
            // Fires once the list is empty, including when a close event arrives for an explorer
            // never added.
            if (myActiveExplorers.Count <= 0)
            {
                OnLast_Explorer_Closed(new System.EventArgs());
            }
        }

        public event System.EventHandler Last_Explorer_Closed;

        protected virtual void OnLast_Explorer_Closed(System.EventArgs e)
        {
            if (Last_Explorer_Closed != null)
            {
                Last_Explorer_Closed(this, e);
            }
        }
    }
}
