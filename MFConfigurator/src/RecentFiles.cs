/*
 * Keeps a most-recent-first list of file paths, capped at eight, and stores it as XML in a folder
 * under the user's application data directory. The constructor loads the list from disk. Each Add
 * moves or inserts a path at the front, trims the oldest entries and rewrites the whole file. A
 * missing or unreadable file gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization; 

namespace QuadSensor_Configurator
{
    class RecentFiles
    {
        private const int kLimit = 8;                       //Arbitrary number of recent files to keep track of;
        private List<string> RecentFilesList;               //List of files stored as string

        /// <summary>
        /// Returns the internal list itself, not a copy, so caller edits are written to disk only
        /// by the next Add.
        /// </summary>
        public List<string> List
        {
            get
            {
                return RecentFilesList;
            }

        }

        //Store the file location
        private string Filename()
        {
            // Creates the folder on first use, so the directory check in Save normally finds it
            // already there.
            string folder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ralviVo", "MF Configurator");
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar + "Recent.xml";
        }

        private void Save()
        {
            string filename = Filename();
 
            // Ensure that the target directory exists.
            System.IO.FileInfo file = new System.IO.FileInfo(filename);
            System.IO.DirectoryInfo dir = file.Directory;
            if (!dir.Exists)
            {
                dir.Create();
            }

            System.Xml.XmlWriterSettings saveSettings = new System.Xml.XmlWriterSettings();
            saveSettings.Indent = true;
            saveSettings.NewLineOnAttributes = true;

            // Save the data
            using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(filename, saveSettings))
            {
                System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
                serializer.Serialize(xmlWriter, RecentFilesList);
                xmlWriter.Close();
            }

        }

        //Add a file to the recent files list
        public void Add(string filename)
        {
            // Remove uses case-sensitive string equality, so paths differing only in case stay as
            // separate entries.
            RecentFilesList.Remove(filename);       //Remove any existing entries
            RecentFilesList.Insert(0, filename);    //Insert the new file

            //Remove any old files
            if(RecentFilesList.Count > kLimit)
            {
                RecentFilesList.RemoveRange(kLimit, RecentFilesList.Count - kLimit);
            }
            // There is no try here, so a failed write throws to the caller after the in-memory
            // list has already changed.
            Save();
        }

        //Load the recent file list from disk
        private void Load()
        {
            string filename = Filename();
            if (!System.IO.File.Exists(filename))
            {
                RecentFilesList = new List<string>();
                return;
            }

            // Any read or parse error is swallowed and gives an empty list, and the bad file stays
            // until the next Add overwrites it.
            try
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(filename, new System.Xml.XmlReaderSettings() { IgnoreComments = true, IgnoreWhitespace = true }))
                {
                    System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
                    RecentFilesList = (List<string>)serializer.Deserialize(reader);
                    reader.Close();
                }
            }
            catch
            {
                RecentFilesList = new List<string>();
                return;
            }            
        }

        public RecentFiles()
        {
            Load();
        }
    }
}
