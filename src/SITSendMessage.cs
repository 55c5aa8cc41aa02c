/*
 * Drives a separate shredder application by sending window messages to its main window, found with
 * FindWindow by class name. A lazily created single instance keeps that window handle in
 * iSOSHandle. Each public command goes through SendMessage(uint, int, int), which first calls
 * SOSStartApplication. That call finds the window again, or launches the program from the folder
 * stored in the registry and waits for its window. Most commands send their ID as the message
 * number; the wait-dialog and register commands send WM_COMMAND with the ID in wParam.
 */
using System ;
using System.Diagnostics ;
using System.Windows.Forms ;
using System.Runtime.InteropServices ;
using System.Threading;
using Microsoft.Win32;

namespace MineBex
{
	/// <summary>
	/// Summary description for SITSendMessage.
	/// </summary>
	public class SITSendMessage 
	{
		/// <summary>
		/// Shared by all callers; created on the first GetInstance call.
		/// </summary>
		private static SITSendMessage Instance ;

		private const uint ID_APP_OUTLOOK_EXIT_DEF = 36500;
		private const uint ID_APP_OUTLOOK_START_DEF = 36502;
		private const uint ID_APP_SETTINGS_DEF = 36504;
		private const uint ID_APP_UPDATE_DEF = 36505;
		private const uint ID_APP_ISTIMEFORSCHEDULESHRED_DEF = 36506;
		private const int ID_APP_OUTLOOK_WAIT_DLG_DEF = 36507;
		private const uint ID_CREATE_STATUS_PAGE_DEF = 36509;
		private const int ID_APP_REGISTER_DEF = 36510;
		private const uint WM_COMMAND = 273;
		private const uint WM_CLOSE_DEF = 16;

		[DllImport("user32.dll", EntryPoint="FindWindow")]
		public static extern int FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll", EntryPoint="SendMessage")]
		public static extern int SendMessage(int hWnd, uint Msg, [MarshalAs(UnmanagedType.LPStr)]string wParam, int lParam);
		[DllImport("user32.dll", EntryPoint="SendMessage")]
		public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);

		private int iSOSHandle = 0;//Handle to the SOS Window - initial it equals 0


		//This is a private constructor and we say that this class singleton.
		private SITSendMessage()
		{
		}


		//This static function is invoked to "Create" the Object. This example
		//  uses a singleton pattern, which ensures only one instance is created
		//  during execution. An application such this should have only one instance.
		public static SITSendMessage GetInstance() 
		{
			if (Instance == null)                   //No instance, create one.
				Instance = new SITSendMessage();    //invoke our private constructor.
				       
			return Instance;                        //return the instance.
		}


		/// <summary>
		/// Returns 1 if the window already exists and -1 if the registry key is missing or the
		/// window never appears. It returns 0 otherwise, including after a successful launch, a
		/// missing value or a caught exception.
		/// </summary>
		private int SOSStartApplication()
		{
	
			iSOSHandle = FindWindow("IxleTro E-mail Shredder", null);
			if (iSOSHandle != 0) 
			{
				return 1;
			}

			
			Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IxleTro Security\Paths\App Paths");
			if(rKey==null)
			{
				MessageBox.Show("You need to install IxleTro E-mail Shredder, in order to secure your Outlook.","IxleTro E-mail Shredder");
				return -1;
			}
			if(rKey.GetValue("IxleTro E-mail Shredder")!=null)
			{
				try
				{
					string sFolderPath = (string)rKey.GetValue("IxleTro E-mail Shredder");
					rKey.Close();
					if(sFolderPath!="")
					{
						// Changes the working directory of the whole calling process, not just of
						// the launched program.
						Environment.CurrentDirectory=sFolderPath;
					}
					Process pr = new Process();
					pr.StartInfo.FileName = sFolderPath + @"\WelvoNo.exe";
					// Collapses a doubled separator when the stored folder ends in a backslash,
					// e.g. C:\App\ plus \name.exe becomes C:\App\name.exe.
					pr.StartInfo.FileName = pr.StartInfo.FileName.Replace(@"\\",@"\");
					pr.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
					pr.Start();
					int k=0;
					// Polls every 500 ms; k passes 20 on the 21st pass, so the wait gives up after
					// about 10.5 s of sleeping.
					while(iSOSHandle==0)
					{
						Thread.Sleep(500);
						iSOSHandle = FindWindow("IxleTro E-mail Shredder", null);
						k++;
						if(k>20)
						{
							MessageBox.Show("You need to install IxleTro E-mail Shredder, in order to secure your Outlook.","IxleTro E-mail Shredder");
							return -1;//error
						}
					}
				}
				catch(Exception e)
				{
					MessageBox.Show(e.ToString(),"IxleTro E-mail Shredder");
				}
			}
			else
			{
				rKey.Close();
				MessageBox.Show("You need to install IxleTro E-mail Shredder, in order to secure your Outlook.","IxleTro E-mail Shredder");
			}
			return 0;
		}

		private int SendMessage( uint Msg)
		{
			int iRet = SendMessage(Msg, 0, 0);	
			return iRet;
		}

		private int SendMessage( uint Msg, int wParam, int lParam)
		{
			// Runs on every send, so each command re-checks the window and may launch the program.
			// Its status code is not checked, and the message goes to whatever handle iSOSHandle
			// then holds.
			SOSStartApplication();

            int iRet = SendMessage(iSOSHandle, Msg, wParam, lParam);

			return iRet;
		}
		public int ID_APP_OUTLOOK_EXIT(int wParam, int lParam)
		{
			int iRet = SendMessage(ID_APP_OUTLOOK_EXIT_DEF, wParam, lParam);	
			return iRet;
		}

		public int ID_APP_OUTLOOK_START(bool DoSubscriptionCheck)
		{
			int iRet = 0;	
			// The flag is passed as wParam: 1 when true, 0 when false.
			if(DoSubscriptionCheck)
			{
				iRet = SendMessage(ID_APP_OUTLOOK_START_DEF, 1, 0);	
			}
			else
			{
				iRet = SendMessage(ID_APP_OUTLOOK_START_DEF, 0, 0);	
			}
			return iRet;
		}

		public int ID_APP_SETTINGS()
		{
			int iRet = SendMessage(ID_APP_SETTINGS_DEF);	
			return iRet;
		}


		public int ID_APP_UPDATE()
		{
			int iRet = SendMessage(ID_APP_UPDATE_DEF);	
			return iRet;
		}

		public int ID_APP_ISTIMEFORSCHEDULESHRED()
		{
			int iRet = SendMessage(ID_APP_ISTIMEFORSCHEDULESHRED_DEF);	
			return iRet;
		}

		public int ID_APP_OUTLOOK_WAIT_DLG()
		{
			// Sent as WM_COMMAND with the command ID in wParam, unlike most other commands here.
			int iRet = SendMessage(WM_COMMAND, ID_APP_OUTLOOK_WAIT_DLG_DEF, 0);	
			return iRet;
		}

		public int ID_CREATE_STATUS_PAGE()
		{
			int iRet = SendMessage(ID_CREATE_STATUS_PAGE_DEF);	
			return iRet;
		}

		public int ID_APP_REGISTER()
		{
			int iRet = SendMessage(WM_COMMAND, ID_APP_REGISTER_DEF, 0);	
			return iRet;
		}
		/// <summary>
		/// Goes through the same start check as every other command, so it can launch the program
		/// before asking its window to close.
		/// </summary>
		public int WM_CLOSE()
		{
			int iRet = SendMessage(WM_CLOSE_DEF);	
			return iRet;
		}
		
	}
}
