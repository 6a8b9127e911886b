// Stand-in for SharePoint's configuration and content databases: the one farm of this process,
// read from the farm file. Not part of SharePoint's API; the project's code never names it.
using System;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace SharePointStandIn
{
    public static class Farm
    {
        private static XDocument document;
        private static string filePath;

        /// <summary>Raised after another farm file was loaded: each part drops what it built from the old one.</summary>
        public static event EventHandler Reset;

        /// <summary>The farm file: the variable SHAREPOINT_FARM_FILE, else the setting "SharePointFarmFile", else farm.xml beside this assembly.</summary>
        public static string FilePath
        {
            get
            {
                if (filePath == null)
                {
                    filePath = Environment.GetEnvironmentVariable("SHAREPOINT_FARM_FILE");
                    if (string.IsNullOrEmpty(filePath)) filePath = ConfigurationManager.AppSettings["SharePointFarmFile"];
                    if (string.IsNullOrEmpty(filePath))
                        filePath = Path.Combine(Path.GetDirectoryName(typeof(Farm).Assembly.Location), "farm.xml");
                }
                return filePath;
            }
        }

        /// <summary>The farm as loaded; changes live in memory for the process.</summary>
        public static XDocument Document
        {
            get
            {
                if (document == null) document = XDocument.Load(FilePath);
                return document;
            }
        }

        /// <summary>Loads another farm file (tests use their own copy) and drops everything built from the old one.</summary>
        public static void Load(string path)
        {
            filePath = path;
            document = null;
            if (Reset != null) Reset(null, EventArgs.Empty);
        }
    }
}
