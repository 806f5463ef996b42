/*
 * Loads and saves a list of IP address strings held in a ser_config, as XML, comma-separated text
 * or one address per line. Import first tries XML deserialization through ReadXML. If that yields
 * null, it reads the file with WriteSafeReadAllLines and passes each line, or each comma-separated
 * piece, to AddIpAddress, which creates the config when the first valid address is found. Export
 * chooses the format from the file extension, writing CSV and text itself and handing XML to
 * WriteXML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace GarvoLia
{
    public class ser_config
    {
        /// <summary>
        /// Public, so XmlSerializer includes it; it is the data ReadXML and WriteXML round-trip.
        /// </summary>
        public List<string> _ipaddresses = new List<string>();

        /// <summary>
        /// Determines how to parse a text file for IP Addresses...
        /// </summary>
        /// <param name="path">full path to file location</param>
        /// <returns>ser_config or null</returns>
        public static ser_config Import(string path)
        {
            ser_config result;

            // Try reading as an XML File...
            result = ReadXML(path);

            // Null means the file did not deserialize as ser_config XML; result stays null unless
            // some line holds a parseable address, so callers get null rather than an empty
            // config.
            if (result == null)
            {
                // Check other options...
                try
                {
                    String[] fileText;
                    fileText = WriteSafeReadAllLines(path);
                    
                    foreach (String line in fileText)
                    {
                        if (line.Contains(','))
                        {
                            String[] pieces = line.Split(new char[1] { ',' });
                            foreach (String piece in pieces)
                            {
                                // Try granting the IP...
                                AddIpAddress(ref result, piece.Trim());
                            }
                        }
                        else
                        {
                            // Try granting the IP...
                            AddIpAddress(ref result, line.Trim());
                        }
                    }
                    
                }
                catch
                {

                }

            }
            return result;

        }

        /// <summary>
        /// Writes content into ser_config
        /// </summary>
        /// <param name="cfg">Existing ser_config</param>
        /// <param name="path">full path to target file</param>
        /// <returns></returns>
        public static Boolean Export(ser_config cfg, string path)
        {

            String ext = Path.GetExtension(path).ToUpper();
            // The extension is upper-cased first, so ".csv" and ".CSV" both match.
            if (ext.Contains(".CSV"))
            {
                // Save path with .CSV

                using (StreamWriter outputFile = new StreamWriter(path))
                {
                    foreach (String s_ip in cfg._ipaddresses)
                    {
                        // Each address, the last included, is followed by a comma; on Import the
                        // empty final piece fails parsing and is skipped.
                        outputFile.Write(s_ip + ",");
                    }

                }

            }
            else if (ext.Contains(".TXT"))
            {
                // Save path with .TXT

                using (StreamWriter outputFile = new StreamWriter(path))
                {
                    foreach (String s_ip in cfg._ipaddresses)
                    {
                        outputFile.WriteLine(s_ip);
                    }

                }

            }
            else if (ext.Contains(".XML"))
            {

                WriteXML(cfg, path);
            }
            else
            {
                // An unrecognised extension writes nothing.
                return false;
            }

            return true;

        }

        public static String[] WriteSafeReadAllLines(String path)
        {

            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (var csv = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(csv))
            {
                List<String> file = new List<string>();
                while (!sr.EndOfStream)
                {
                    file.Add(sr.ReadLine());
                }

                return file.ToArray();
            }

        }

        public static Boolean AddIpAddress(ref ser_config _sercfg, String IP)
        {
            

            IPAddress address;

            if (IPAddress.TryParse(IP, out address))
            {

                // Creating the config only here keeps Import's result null until a valid address
                // appears.
                if (_sercfg == null)
                    _sercfg = new ser_config();

                // The caller's string is stored as given, not the parsed address's ToString form.
                _sercfg._ipaddresses.Add(IP);
            }
            else
            {
                return false;
            }

            return true;
        }

        public static ser_config ReadXML(string path)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(ser_config));
            TextReader textReader = null;
            ser_config resultConfig = null;

            try
            {
                textReader = new StreamReader(System.IO.File.OpenRead(path));
                resultConfig = (ser_config)deserializer.Deserialize(textReader);
                textReader.Close();

            }
            catch
            {
                // Close any object before moving on...
                if (textReader != null)
                    textReader.Close();
            }

            return resultConfig;

        }

        public static void WriteXML(ser_config cfg, string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ser_config));
            // File.Create replaces any existing file; exceptions from it or Serialize reach
            // Export's caller.
            FileStream outStream = File.Create(path);
            serializer.Serialize(outStream, cfg);
            outStream.Close();
        }
    }


}
