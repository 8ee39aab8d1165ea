/*
 * Collects the outcome of importing device configurations and totals it per Status. A caller sets
 * State and then calls Add for each device, so each device is stored with the state set before its
 * Add. ToString gives the totals and ToStringDetail gives one line per device in the order added.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace velnotec.mimeRia.mimeRia232
{
    class mimeRia232ConfigImport
    {
        private Status state;

        private int found;

        private int invalid;

        private int added;

        private int changed;

        private int unchanged;

        private List<mimeRia232ImportItem> items = new List<mimeRia232ImportItem>();

        public mimeRia232ConfigImport()
        {
            // nothing to do
        }

        /// <summary>
        /// Write-only; the value holds for every later Add until it is set again, and it starts as
        /// Invalid because the field starts at zero.
        /// </summary>
        public Status State
        {
            set { state = value; }
        }

        /// <summary>
        /// Return true, if the imported chang, i.e. new or changed device configurations were recognized.
        /// </summary>
        public bool HasChanged
        {
            get 
            {
                return (added > 0 || changed > 0);
            }
        }

        public void Add(DeviceListDevice dld)
        {
            items.Add(new mimeRia232ImportItem(dld, state));
            found++;
            // found counts every call while the switch raises one bucket; for example, Adds with
            // Added, Invalid and Unchanged give found 3, added 1, invalid 1, unchanged 1, and
            // HasChanged true.
            switch (state)
            {
                case Status.Invalid:
                    invalid++;
                    break;
                case Status.Unchanged:
                    unchanged++;
                    break;
                case Status.Changed:
                    changed++;
                    break;
                case Status.Added:
                    added++;
                    break;
            }
        }

        public String ToStringDetail()
        {
            String s = "";
            foreach (mimeRia232ImportItem item in items)
            {
                // Each item gives one line from mimeRia232ImportItem.ToString, so a null device
                // still gets a line.
                s += item.ToString() + "\n";
            }
            return s;
        }

        public override String ToString()
        {
            return
                found + " configurations found in import file:\n" +
                "\n" + 
                "Added:\t\t" + added + "\n" +
                "Changed:\t\t" + changed + "\n" +
                "Unchanged:\t" + unchanged + "\n" +
                "Invalid:\t\t" + invalid + " (ignored)\n" +
                "\n";
        }

        public enum Status
        {
            Invalid = 0,

            Unchanged = 1,
            
            Changed = 2,
            
            Added = 3
        }

        /// <summary>
        /// Keeps the device reference together with the state that was in force when it was added.
        /// </summary>
        private class mimeRia232ImportItem
        {
            private DeviceListDevice dld;
            
            private Status state;

            public mimeRia232ImportItem(DeviceListDevice dld, Status state)
            {
                this.dld = dld;
                this.state = state;
            }

            public override String ToString()
            {
                if (dld == null)
                {
                    return String.Format("mimeRia232: config import - {0,-10} -> NO DEVICE CONFIGURATION", state.ToString());
                }

                return String.Format("mimeRia232: config import - {0,-10} -> COMPort={1,-10} IP={2,-20} MAC={3}",
                                     state.ToString(),
                                     dld.COMPort,
                                     dld.ipAddr,
                                     dld.macID);
            }
        }
    }
}
