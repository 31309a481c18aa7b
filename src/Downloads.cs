/*
 * Typed list of Download objects built on CollectionBase, offering lookup by position or by
 * program id. Id lookups scan in order, compare ids with string equality and return the first
 * match. Add does not reject duplicates, so the same id can appear more than once.
 */
using System;
using System.Collections.Generic;

namespace IPlayerDownloader
{
    public class Downloads: System.Collections.CollectionBase
    {
        public Downloads()
        { }

        public Download this[int index]
        {
            get { return (Download)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// An unknown id returns null rather than throwing.
        /// </summary>
        public Download this[string programId]
        {
            get { return GetByProgramId(programId); }
        }

        public int Add(Download value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// A null argument is ignored; the other list's elements are appended in their order.
        /// </summary>
        public void AddRange(Downloads downloads)
        {
            if (downloads == null)
                return;

            foreach (Download dl in downloads)
            {
                Add(dl);
            }
        }

        public bool Contains(Download value)
        {
            return List.Contains(value);
        }

        public bool Contains(string programId)
        {
            foreach (Download dl in this)
            {
                if (dl.ProgramId == programId)
                    return true;
            }

            return false;
        }

        public int IndexOf(Download value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Insert and Remove(Download) are private, so outside code removes items through
        /// Remove(string) or the base class members.
        /// </summary>
        private void Insert(int index, Download value)
        {
            List.Insert(index, value);
        }

        private void Remove(Download value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Removes only the first match; an unknown id leaves the list unchanged.
        /// </summary>
        public void Remove(string programId)
        {
            Download download = this[programId];
            if (download != null)
                List.Remove(download);
        }

        private Download GetByProgramId(string programId)
        {
            for (int index = 0; index < this.Count; index++)
            {
                if (this[index].ProgramId == programId)
                    return this[index];
            }
            return null;
        }

        /// <summary>
        /// Sets every download's RetryCount back to 0.
        /// </summary>
        public void ResetRetryCount()
        {
            foreach (Download dl in this)
            {
                dl.RetryCount = 0;
            }
        }
    }
}
