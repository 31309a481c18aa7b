/*
 * Carries a program id to event handlers; the id is fixed at construction and exposed read-only.
 */
using System;

namespace IPlayerDownloader
{
    public class ProgramEventArgs : EventArgs
    {
        private string _programId;
        public ProgramEventArgs(string programId)
        {
            _programId = programId;
        }
        public string ProgramId
        {
            get { return _programId; }
        }
    }
}
