using System;

namespace InfWrapper
{
    /// <summary>
    /// An INF file opened through SetupAPI; its lines are found by section and key. The handle is
    /// closed when the file and every line found in it are no longer used.
    /// </summary>
    public class InfFile : InfError
    {
        private string _file;

        private IntPtr _handle = Native.INVALID_HANDLE;

        /// <summary>
        /// Constructs an InfFile for the given path; Open reads it.
        /// </summary>
        public InfFile(string file)
        {
            _file = file;
        }

        ~InfFile()
        {
            if (_handle != Native.INVALID_HANDLE)
                Native.SetupCloseInfFile(_handle);
        }

        /// <summary>
        /// Opens the INF file (Windows NT style).
        /// </summary>
        /// <returns>
        /// 0 on success, otherwise error code. Detailed error can be read by LastError or LastMessage.
        /// </returns>
        public uint Open()
        {
            this.ResetError();

            uint errorLine;
            _handle = Native.SetupOpenInfFile(_file, null, Native.INF_STYLE_WIN4, out errorLine);

            if (_handle == Native.INVALID_HANDLE)
            {
                this.GetLastError();
                this._lastMessage =
                    string.Format("Error opening file '{0}' (line {1}),\r\n  message = \"{2}\"",
                                  _file, errorLine, this.LastMessage);
            }

            return this.LastError;
        }

        /// <summary>
        /// Finds the first line with the given key in a section.
        /// </summary>
        /// <returns>The line, or null when it is not found (see LastError and LastMessage).</returns>
        public InfLine FindFirstKey(string section, string key)
        {
            this.ResetError();

            Native.INFCONTEXT context = new Native.INFCONTEXT();
            if (Native.SetupFindFirstLine(_handle, section, key, ref context) == 0)
            {
                this.GetLastError();
                this._lastMessage =
                    string.Format("Error finding key '{0}' in section [{1}] of file '{2}',\r\n  message = \"{3}\"",
                                  key, section, _file, this.LastMessage);
                return null;
            }

            return new InfFileLine(this, section, context);
        }

        /// <summary>
        /// A line found in an InfFile; it keeps the file (and so its handle) alive.
        /// </summary>
        private class InfFileLine : InfLine
        {
            private InfFile _inf;

            public InfFileLine(InfFile inf, string section, Native.INFCONTEXT context)
            {
                _inf = inf;
                _file = inf._file;
                _section = section;
                _context = context;
            }
        }
    }
}
