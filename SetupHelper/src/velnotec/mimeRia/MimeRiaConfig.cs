/*
 * Holds the registry key names, program directory and device type list that the setup helper joins
 * into LocalMachine paths to register, unregister and detect installations.
 */
using System;
using Microsoft.Win32;

namespace velnotec.mimeRia
{
	public class MimeRiaConfig
	{
		public static string KeySoftware = @"SOFTWARE";
		public static string KeySoftwareSmall = @"Software";
		public static string KeyCompany = @"velnotec GmbH";
		public static string KeyCompanySiemens = "Siemens";
		public static string KeyMimeRia = @"MimeRia";
		public static string KeyEthernetProducts = @"velnotec Ethernet Products";
		public static string KeySiemensSerialEthernet = @"Siemens Serial Ethernet";
		public static string KeyEthernetTerminal = @"EthernetTerminal";
		public static string KeyDeviceTypes = @"DeviceTypeNames";

		/// <summary>
		/// Static initializers run in textual order, so KeyCompany and KeyEthernetProducts are
		/// already set when this path under Program Files is built.
		/// </summary>
		public static string mimeRiaAppDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\" + KeyCompany + @"\" + KeyEthernetProducts;

			/// <summary>
			/// Each entry is written as a registry value named by its index ("0", "1", …), so
			/// reordering or inserting entries renumbers the stored values.
			/// </summary>
			public static string[] DeviceTypes =
			{
				"mimeRia_232",
				"mimeRia_Modem",
				"mimeRia_PPP",
				"mimeRia_PPPOE",
				"Siemens_Modem",
				"Siemens_Serial_Hub",
				"mimeRia_TCP",
				"mimeRia_SNTP",
				"velnotec_Datalogger",
				"mimeRia_IOBox",
				"mimeRia_232_LowSpeed",
				"BootLoader",
				"mimeRia_Printer",
				"mimeRia_Unused",
				"Terminal",
				"LinuxBox",
				"LinuxBox_Termnetd",
				"LinuxBox_232_USB",
				"LinuxBox1 Melderen Print Server",
				"LinuxBox1 Ott RS232 Transfer",
				"mimeRia232.IOFast (Renvolin)",
				"LinuxBox1 Super Terminal",
				"LinuxBox1 Basis (Linux 2.6)",
				"MeteringNetwork",
				"Terminal2",
				"BAE-Printserver",
				"IO-Extension",
			};
	}
}
