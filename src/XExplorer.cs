using System;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using stdole;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MineBex
{
	/// <summary>
	/// This class wraps an outlook explorer and passes events along with a passed ID(number)
	/// </summary>
	/// <remarks>
	/// This class has been created to solve the problem when Outlook is launched
	/// with multiple instances in a cross-process environment then the instances can not 
	/// differentiate between the events generated.Thus this class will help in generating
	/// the events along with an ID which can differentiate between the different instances.
	/// In brief we will wrap an explorer object with ID and then pass this ID with each events
	/// fired.
	/// </remarks>
    public class XExplorer 
    {
		/// <summary>
		/// Handlers receive this wrapper as the sender, which is how they tell one explorer apart
		/// from another.
		/// </summary>
		public event EventHandler Explorer_Closed ;
		
		/// <summary>
		/// A default MissingValue object used in passing optional parameters to 
		/// different methods
		/// </summary>
		private Object myMissing;
		
		/// <summary>
		/// Object which gets wrapped
		/// </summary>
		private Outlook.ExplorerClass myExplorer;
        
		/// <summary>
		/// ID assigned to object
		/// </summary>
		private int myID;

		/// <summary>
		/// The ID given to the last wrapper made
		/// </summary>
		private static int lastID = 0;

		/// <summary>
		/// Wraps the explorer, gives it an ID of its own and listens for its Close event
		/// </summary>
		public XExplorer(Outlook.Explorer explorer)
		{
			myMissing = System.Reflection.Missing.Value;
			myExplorer = (Outlook.ExplorerClass)explorer;
			myID = ++lastID;
			myExplorer.ExplorerEvents_10_Event_Close += new Outlook.ExplorerEvents_10_CloseEventHandler(OnClose);
		}
		
		public int ID 
		{ 
			get
			{
				return myID;
			}
			// The setter discards the value it is given, so ID always returns whatever myID
			// already holds.
			set
			{
			} 
		}

		/// <summary>
		/// Handler for when the explorer is closed
		/// </summary>
		private void OnClose()
		{
			// call the object event
			OnExplorer_Closed(new System.EventArgs());
            
			// inform the com object that we are done
			if (myExplorer != null)
			{
                // The explorer is released only after the event handlers have run, so they can
                // still use it while handling the close.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(myExplorer);
			}
		}

		
		/// <summary>
		/// The handler list is null when nothing has subscribed, which is why it is checked before
		/// the call.
		/// </summary>
		protected virtual void OnExplorer_Closed(EventArgs e)
		{ 
			// need to add a null check before trying to invoke the event 
			// otherwise we will get an exception
			if (Explorer_Closed != null) 
			{ 
				// invoke the event passing "this" object and the passed in event-args 
				Explorer_Closed( this, e ); 
			}
 
		} 
	} 
}
