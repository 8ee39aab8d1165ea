using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace velnotec.Tools
{
	/// <summary>
	/// Provides assembly informations about the current running application.
	/// </summary>
	public class AssemblyInfo
	{
		/// <summary>
		/// Returns the full path and file name of the assembly module.
		/// </summary>
		public static string Path
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				FileInfo fileInfo = new FileInfo(assembly.Location);
				return fileInfo.ToString();
			}
		}

		public static string PEKind
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				Module module = assembly.ManifestModule;
				PortableExecutableKinds peKind;
				ImageFileMachine machine;
				module.GetPEKind(out peKind, out machine);
				return string.Format("ImageFileMachine={0}, PortableExecutableKinds={1}", machine, peKind);
			}
		}

		public static string Title
		{
			get
			{
				object[] att = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if (att.Length > 0)
				{
					AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute) att[0];
					if (titleAttribute.Title != "")
					{
						return titleAttribute.Title;
					}
				}
				return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
			}
		}

		public static string Version
		{
			get
			{
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		public static string FileVersion
		{
			get
			{
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
				return info.FileVersion.ToString();
			}
		}

		public static string Description
		{
			get
			{
				object[] att = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				if (att.Length == 0) 
				{
					return "";
				}
				return ((AssemblyDescriptionAttribute)att[0]).Description;
			}
		}

		public static string Product
		{
			get
			{
				object[] att = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				if (att.Length == 0) 
				{
					return "";
				}
				return ((AssemblyProductAttribute)att[0]).Product;
			}
		}

		public static string Copyright
		{
			get
			{
				object[] att = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (att.Length == 0) 
				{
					return "";
				}
				return ((AssemblyCopyrightAttribute)att[0]).Copyright;
			}
		}

		public static string Company
		{
			get
			{
				object[] att = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				if (att.Length == 0) 
				{
					return "";
				}
				return ((AssemblyCompanyAttribute)att[0]).Company;
			}
		}

		public static string GetCompiledAt()
		{
			string sCompiled;
			try
			{
				sCompiled = RetrieveLinkerTimestamp().ToString("dd.MM.yyyy HH:mm.ss (zzz)");
			}
			catch (Exception ex)
			{
				sCompiled = "Compile time is unknown [" + ex.Message + "]";
			}
			return sCompiled;
		}

		/// <summary>
		/// Retrieves the PE Header linker timestamp.
		/// </summary>
		private static DateTime RetrieveLinkerTimestamp() 
		{ 
			string filePath = System.Reflection.Assembly.GetCallingAssembly().Location; 

			byte[] b = new byte[2048]; 
			System.IO.Stream s = null; 

			try 
			{ 
				s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read); 
				s.Read(b, 0, 2048); 
			} 
			finally 
			{ 
				if(s != null) { s.Close() ; } 
			} 

			int i = System.BitConverter.ToInt32(b, 60); 
			int secondsSince1970 = System.BitConverter.ToInt32(b, i + 8); 
			DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0); 
			dt = dt.AddSeconds(secondsSince1970); 
			dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours); 
			return dt; 
		} 
	}
}
