using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace InfWrapper
{
    /// <summary>
    /// Error state shared by the INF file and its lines: the Win32 code of the last failed
    /// SetupAPI call and its message.
    /// </summary>
    public abstract class InfError
    {
        /// <summary>
        /// Win32 error code of the most recent call, 0 on success.
        /// </summary>
        protected uint _lastError;

        /// <summary>
        /// Message of the most recent call, null on success.
        /// </summary>
        protected string _lastMessage;

        /// <summary>
        /// Gets the Win32 error code of the most recent call.
        /// </summary>
        public uint LastError
        {
            get { return _lastError; }
        }

        /// <summary>
        /// Gets the message of the most recent call.
        /// </summary>
        public string LastMessage
        {
            get { return _lastMessage; }
        }

        /// <summary>
        /// Clears the error before a call.
        /// </summary>
        protected void ResetError()
        {
            _lastError = 0;
            _lastMessage = null;
        }

        /// <summary>
        /// Reads the thread's last Win32 error into LastError and its system text into LastMessage.
        /// </summary>
        protected uint GetLastError()
        {
            return GetLastError(true);
        }

        /// <summary>
        /// Reads the thread's last Win32 error; with store false the error state is left as it is.
        /// </summary>
        protected uint GetLastError(bool store)
        {
            uint code = (uint)Marshal.GetLastWin32Error();

            if (store)
            {
                _lastError = code;
                _lastMessage = new Win32Exception((int)code).Message;
            }

            return code;
        }
    }
}
