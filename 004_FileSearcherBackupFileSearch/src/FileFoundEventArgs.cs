/*
 * Carries a found file's name as event data; the constructor stores it through the private setter,
 * so other code can only read it.
 */
using System;

namespace FileSearcher.BackupFileSearch
{
    public sealed class FileFoundEventArgs : EventArgs
    {
        private string fileName;

        public string FileName
        {
            get
            {
                return this.fileName;
            }

            private set
            {
                this.fileName = value;
            }
        }
        /// <summary>
        /// The name is stored as given, with no check for null or empty values.
        /// </summary>
        public FileFoundEventArgs(string fileName)
        {
            this.FileName = fileName;
        }
    }
}
