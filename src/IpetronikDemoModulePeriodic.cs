/*
 * Imports a delimited text file into channels under this node. ImportCsv scans for a line
 * containing \Data:, takes the next line as the column names, then skips to the first blank line
 * and the line after it before reading data rows. It creates one File component per usable column
 * name and passes each row's value for that column to the component's AddValue. When all rows are
 * read, it calls ConvertValues on every created component. MalNode must be set before ImportCsv
 * runs, because components are added through it and errors are traced through it.
 */
using System;
using System.IO;
using System.Globalization;
using IPETRONIK.IPEmotion.Acquisition.MalApi;

using IpetronikDemo.Configuration.Properties;

namespace IpetronikDemo
{
    public class IpetronikDemoModulePeriodic : IMalNodeExtension
    {
        private IMalNode malNode;

        #region IMalNodeExtension

        public void InitAfterUserCreate()
        {
        }

        public void InitAfterLoad()
        {
        }

        public void CleanupBeforeUserDelete()
        {
        }

        public IMalNode MalNode
        {
            get { return malNode; }
            set { malNode = value; }
        }

        #endregion IMalNodeExtension

        #region CsvImport

        /// <summary>
        /// Returns an empty string both on success and when the file or a marker is missing; only
        /// an exception yields the failure message.
        /// </summary>
        public string ImportCsv(string fileName)
        {
            if (!File.Exists(fileName))
                return string.Empty;

            try
            {
                using FileStream fileStream =
                    new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using StreamReader streamReader = new StreamReader(fileStream, System.Text.Encoding.GetEncoding("windows-1252"));

                string nameLine = null;
                string line;
                // Loops until the marker line is found or ReadLine returns null at end of file.
                do
                {
                    line = streamReader.ReadLine();
                    if (line != null && line.Contains(@"\Data:"))
                    {
                        nameLine = streamReader.ReadLine();
                        break;
                    }
                }
                while (line != null);

                if (string.IsNullOrEmpty(nameLine))
                    return string.Empty;


                string dataHeaderLine = null;
                // The first blank line after the names ends the preamble; the line after it is
                // kept only to confirm that data follows.
                do
                {
                    line = streamReader.ReadLine();
                    if (line == String.Empty)
                    {
                        dataHeaderLine = streamReader.ReadLine();
                        break;
                    }
                }
                while (line != null);

                if (string.IsNullOrEmpty(dataHeaderLine))
                    return string.Empty;


                // remove not needed "
                nameLine = nameLine.Replace("\"", string.Empty);

                // verify column delimiter
                char[] cdelimiter = new char[1];
                // Semicolon wins if present, so "a;b,c" splits on ';'; a line with neither
                // character becomes one column.
                if (nameLine.Contains(";"))
                {
                    cdelimiter[0] = ';';
                }
                else if (nameLine.Contains(","))
                {
                    cdelimiter[0] = ',';
                }
                else
                {
                    cdelimiter[0] = ';';
                }

                // split names line
                string[] fileNames = nameLine.Split(cdelimiter);


                // resolve file names
                if (fileNames.Length < 1)
                    return string.Empty;


                // create file
                IpetronikDemoPacketFile[] packetFiles = new IpetronikDemoPacketFile[fileNames.Length];
                for (int i = 0; i < fileNames.Length; i++)
                {
                    string name = fileNames[i];
                    // Empty names and names containing .X get no channel, but keep their slot so
                    // column i still maps to packetFiles[i].
                    if (!string.IsNullOrEmpty(name) && !name.Contains(".X"))
                    {
                        // If the extension is not an IpetronikDemoPacketFile, the slot stays null
                        // and that column is skipped like an excluded name.
                        packetFiles[i] = malNode.AddComponent("File").Extension as IpetronikDemoPacketFile;
                        if (packetFiles[i] != null)
                            packetFiles[i].MalNode.Name = name;
                    }
                }


                // Reads data rows until end of file (null) or the first empty line, so a blank
                // line ends the data.
                while (true)
                {
                    dataHeaderLine = streamReader.ReadLine();
                    if (string.IsNullOrEmpty(dataHeaderLine))
                        break;

                    // remove not needed "
                    dataHeaderLine = dataHeaderLine.Replace("\"", string.Empty);

                    string[] data = dataHeaderLine.Split(cdelimiter);

                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        if (packetFiles[i] != null)
                        {
                            // Turns a decimal comma into a point for invariant parsing: with ';'
                            // as delimiter, "1,5" becomes "1.5" and parses as 1.5.
                            string d = data[i].Replace(',', '.');
                            if (!Double.TryParse(d, NumberStyles.Float, CultureInfo.InvariantCulture, out double doubleValue))
                                doubleValue = Double.NaN;

                            packetFiles[i].AddValue(doubleValue);
                        }
                    }

                    if (string.IsNullOrEmpty(dataHeaderLine))
                        break;
                }

                // convert all values
                foreach (IpetronikDemoPacketFile packetFile in packetFiles)
                {
                    if (packetFile != null)
                        packetFile.ConvertValues();
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                // Any exception during reading or component creation is traced and reported by
                // returning the resource message instead of being rethrown.
                malNode.TraceInformation("Import csv: " + e.ToString());
                return Resources.IMPORT_FAILED;
            }
        }

        #endregion CsvImport
    }
}
