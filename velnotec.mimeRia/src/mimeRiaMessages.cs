/*
 * Routes log and user messages through one shared instance: each static method creates an instance
 * if none exists, writes the text to the console and raises LogMessageEvent or UserMessageEvent on
 * that instance. Every constructor call replaces the shared instance, so handlers attached to an
 * earlier instance stop receiving messages.
 */
using System;
using velnotec.mimeRia;

namespace velnotec.mimeRia
{
	public class mimeRiaMessages
	{
		#region EVENTS / DELEGATES
		public delegate void Message( mimeRiaDevice aDevice, string aMessage );
		public event Message LogMessageEvent;
		public event Message UserMessageEvent;
		static mimeRiaMessages myInstance = null;
		#endregion
		public mimeRiaMessages()
		{
			myInstance = this;
		}

		private void ProcessLog(mimeRiaDevice aDevice, Exception e)
		{
			// Flattens the exception, message and stack trace, to one line by turning CR and LF
			// into spaces.
			ProcessLog(aDevice, e.ToString().Replace("\n", " ").Replace("\r", " "));
			return ;
		}
		private void ProcessLog(mimeRiaDevice aDevice, string s)
		{
			Console.WriteLine(s);
			if (LogMessageEvent != null)
				LogMessageEvent(aDevice, s);
			return ;
		}
		private void ProcessUserMessage(mimeRiaDevice aDevice, string msg)
		{
			Console.WriteLine(msg);
			if (UserMessageEvent != null)
				UserMessageEvent(aDevice, msg);
			return ;
		}

		public static void Log(mimeRiaDevice aDevice, Exception e)
		{
			if (myInstance == null)
				new mimeRiaMessages();
			myInstance.ProcessLog(aDevice, e);
			return ;
		}
		public static void Log(Exception e)
		{
			if (myInstance == null)
				new mimeRiaMessages();
			myInstance.ProcessLog(null, e);
			return ;
		}
		public static void Log(mimeRiaDevice aDevice, string s)
		{
			if (myInstance == null)
				new mimeRiaMessages();
			myInstance.ProcessLog(aDevice, s);
			return ;
		}

		public static void Log(string s)
		{
			if (myInstance == null)
				new mimeRiaMessages();
			myInstance.ProcessLog(null, s);
			return ;
		}
	
		public static void UserMessage(mimeRiaDevice aDevice, string msg)
		{
			if (myInstance == null)
				new mimeRiaMessages();
			myInstance.ProcessUserMessage(aDevice, msg);
			return ;
		}
	
		public static void UserMessage(string msg)
		{
			if (myInstance == null)
				new mimeRiaMessages();
			myInstance.ProcessUserMessage(null, msg);
			return ;
		}
	
	}
}
