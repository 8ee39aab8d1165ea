/*
 * Command-line entry point that takes an IP address and an optional password, checks them, and
 * opens the Properties dialog for that address, showing any failure in a message box.
 */
using System;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Net;


namespace mimeRia
{
    public class PropertyApplication
	{




		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main( string[] Args )
		{
			IPAddress IP;
			string PassWord = "";

			// Exactly one or two arguments are accepted; any other count shows the usage text and
			// exits.
			if(( Args.Length < 1 )||( Args.Length > 2 ))
			{
				MessageBox.Show("Usage:\nCONFIG.EXE IPAddress [Password]");
				return;
			}
			try
			{ 
				IP = IPAddress.Parse(Args[0]); 
			} 
			catch(Exception)
			{ 
				MessageBox.Show( "IPAddres "+Args[0]+" invalid format");
				return;
			}

			if( Args.Length > 1 )
			{
				PassWord = Args[1];
			}

			try
			{ 
				Properties Prop = new Properties(IP,PassWord);
				Prop.ShowDialog();
			} 
			catch(Exception E )
			{ 
				MessageBox.Show( E.ToString() ); 
			}
		}
	}

}
