using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace InfWrapper
{
	//*********************************************************************
	/// <summary>
  /// 32-bit Windows API wrappers for INF management
	/// </summary>
	public static class Native
	{
		#region Inf tags
		/// <summary>
		/// Style flags passed as InfStyle when opening an INF file.
		/// </summary>
		public const int INF_STYLE_OLDNT = 1;
		public const int INF_STYLE_WIN4 = 2;
		#endregion

    /// <summary>
    /// Sequential layout must match the native INFCONTEXT: two pointers, then section and line
    /// indices. The fields are private because they are only passed back to setupapi.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct INFCONTEXT
    {
      IntPtr Inf;
      IntPtr CurrentInf;
      uint Section;
      uint Line;
    }

		#region Windows API structures/functions
    // gets a line from an inf file
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupGetLineText
      ([MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT context, IntPtr InfHandle, string Section,
      string Key, StringBuilder ReturnBuffer, int ReturnBufferSize,
      out uint RequiredSize);

    // gets the number of tokens in a line
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupGetFieldCount(
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT context);

    // gets a field (token) from a line
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupGetStringField(
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT context, int fieldIndex, StringBuilder ReturnBuffer,
      int ReturnBufferSize, out uint RequiredSize);

    // gets a multi-string field from a line
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupGetMultiSzField(
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT context, int fieldIndex, byte[] ReturnBuffer,
      int ReturnBufferSize, out uint RequiredSize);

    // gets an integer field from a line
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupGetIntField(
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT context, int fieldIndex, out int IntegerValue);

    // gets a hex field from a line
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupGetBinaryField(
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT context, int fieldIndex, byte[] ReturnBuffer,
      int ReturnBufferSize, out uint RequiredSize);

    // opens an inf file
		[DllImport("setupapi.dll", EntryPoint="SetupOpenInfFileW", SetLastError=true, CharSet=CharSet.Auto)]
    public static extern IntPtr SetupOpenInfFile(
      [MarshalAs(UnmanagedType.LPTStr)] string FileName,
      [MarshalAs(UnmanagedType.LPTStr)] string InfClass,
      int InfStyle, out uint ErrorLine);

    // closes an inf file
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern void SetupCloseInfFile(IntPtr InfHandle);

    // execute a Section marked as DDInstall or DDInstall.Services 
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupInstallFromInfSection(IntPtr Owner,
      IntPtr InfHandle, string SectionName, uint Flags, IntPtr RelativeKeyRoot,
      IntPtr SourceRootPath, uint CopyFlags, IntPtr MsgHandler, IntPtr Context,
      IntPtr DeviceInfoSet, IntPtr DeviceInfoData);

    // finds a key in a section
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupFindFirstLine(IntPtr InfHandle,
      string Section, string Key,
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT context);

    // gets the next line from a section
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupFindNextLine(
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT contextIn,
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT contextOut);

    // gets the next matching line from a section
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupFindNextMatchLine(
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT contextIn, string key,
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT contextOut);

    // get all section names
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int SetupEnumInfSections(
			IntPtr infHandle, uint index, StringBuilder ReturnBuffer, 
      int ReturnBufferSize, out uint RequiredSize);
		#endregion

    // tools (used for driver install)
		[DllImport("setupapi.dll", SetLastError=true)]
    public static extern int pSetupInfCacheBuild(int undocumented);

		//*********************************************************************
		// Invalid Handle constant
		public static readonly IntPtr INVALID_HANDLE = new System.IntPtr(-1);
	}
}
