/*
 * Holds one "file" entry of the update list — name, destination prefix and action type — set once
 * in the constructor and read-only afterwards.
 */
using System;

namespace LolBoxClassLibrary
{
    public class UpdateFileItem
    {
        private string fileName="";
        private string destPath="";
        private string type = "";

        public string FileName
        {
            get { return fileName; }
        }

        public string DestPath
        {
            get { return destPath; }
        }

        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Arguments follow the XML attribute order: name, destDir, type.
        /// </summary>
        public UpdateFileItem(string fm,string dp,string tp) {
            fileName = fm;
            destPath = dp;
            type = tp;
        }
    }
}
