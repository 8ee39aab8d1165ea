/*
 * Static message-box helpers for the device configuration screens. Each shows a fixed text with a
 * caller-supplied path, result text or exception message inserted, and returns when the user
 * closes the box. The delete and import failure helpers also write the full exception to Trace, so
 * the stack trace is kept even though the box shows only its Message.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace velnotec.mimeRia.mimeRia232
{
    public class mimeRia232ConfigGUI
    {
        #region GUI - MsgBox methodes
        /// <summary>
        /// The path argument is shown as the place where the device list is saved; the import rules
        /// are only text here, and the rule for ports already in use matches the replacement that
        /// AdjustCOMPort performs.
        /// </summary>
        public static void ShowHelpDeviceConfiguration(IWin32Window owner, String path)
        {
            MessageBox.Show(owner,
                "Device configuration list:\n" +
                "**************************\n" +
                "All Device configurations with assigned COM ports are saved in\n" + path + ".\n" +
                "\n" +
                "Export:\n" +
                "*******\n" +
                "Copies the device configuration list to another location.\n" +
                "\n" +
                "Import:\n" +
                "*********\n" +
                "Device configurations from another XML file are imported automatically\n" +
                "according to the following rules:\n" +
                "\n" +
                "1) Device configurations for new MACs are added.\n" +
                "2) Device configurations for not configured COM Ports are changed.\n" +
                "     If the import configuration contains a COM Port that is already in use,\n" +
                "     the next free COM Port is taken.\n" +
                "3) Device configurations for already configured COM Ports remain untouched.\n" +
                "\n" +
                "If you just want to transfer your configuration from one PC to another\n" +
                "then copy the device configuration list and start \"mimeRia.Config\".\n",
                "Device Configuration List Help");
        }

        /// <summary>
        /// Help for the port assignment list, which documents only the Delete action.
        /// </summary>
        public static void ShowHelpPortAssignment(IWin32Window owner)
        {
            MessageBox.Show(owner,
                    "Delete:\n" + 
                    "Removes the selected port assignment.\n" +
                    "\n",
                    "Port Assignment Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowDeletePortAssignmentFailed(IWin32Window owner, Exception ex)
        {
            // Concatenation calls the exception's ToString, so the trace gets its type and stack
            // and not only the message shown in the box.
            System.Diagnostics.Trace.WriteLine(
                "mimeRia Config: delete port assignment failed.\n" + ex);

            MessageBox.Show(owner,
                "Delete port assignment failed.\n" + ex.Message,
                "Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// ok selects the text: msg is appended only on success, and on failure it is ignored and a
        /// fixed no-change text is shown.
        /// </summary>
        public static void ShowImportResult(IWin32Window owner, bool ok, String msg)
        {
            MessageBox.Show(owner,
                ok ? 
                    "Import device configurations succeeded.\n" + "\n" + msg + "\n" :
                    "Import no new device configurations found, do nothing.\n",
                "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowImportFailed(IWin32Window owner, Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(
                "mimeRia Config: import failed.\n" + ex);
            
            MessageBox.Show(
                "Import failed.\n" + ex.Message,
                "Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        public static void ShowExportResult(IWin32Window owner, String path)
        {
            MessageBox.Show(owner,
                "Export device configurations succeeded.\n[See " + path + "]",
                "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Unlike the delete and import failure helpers, this one writes nothing to Trace, so only
        /// the dialog reports the error.
        /// </summary>
        public static void ShowExportFailed(IWin32Window owner, Exception ex)
        {
            MessageBox.Show(owner,
                "Export failed: " + ex.Message,
                "Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
        #endregion
    }
}
