/*
 * Fetches an FTP directory listing and turns each text line into a FileStruct, telling Unix-style
 * from Windows-style listings by the first line that matches either pattern. GetList splits the
 * listing on '\n', picks one style for the whole listing, sends every non-empty line to the
 * matching parser and drops "." and "..". Each parser consumes its record from left to right,
 * cutting one field at a time and trimming what is left. _cutSubstringFromStringWithTrim does the
 * cutting. Test prints the parsed entries. IsValidFileSizes checks expected local sizes against
 * the remote listing and reports the first file that is missing or has a different size.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GarvoLia
{
    /// <summary>
    /// This class is used for parsing a ListDirectory's data
    /// </summary>
    public class FTP_ParseListDirectory
    {

        /// <summary>
        /// Takes the listing URI from args[0] and prints usage when none is given. Any network or
        /// parse exception is caught below and printed.
        /// </summary>
        static public void Test(string[] args, string user, string password)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("\n Usage FTPListDirParser < uriString >");
                return;
            }

            try
            {
                // For a URI whose scheme is not ftp the cast yields null, and the next line
                // throws; the catch below prints that exception.
                var request = WebRequest.Create(args[0]) as FtpWebRequest;

                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.Credentials = new NetworkCredential(user, password);
                // A null Proxy sends the request directly instead of through the system default
                // proxy.
                request.Proxy = null;

                string datastring;
                using (var response = request.GetResponse() as FtpWebResponse)
                {
                    // The whole listing is read as one UTF-8 string. Lines still end in '\r' after
                    // the split on '\n'; the parsers' Trim removes it.
                    var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    datastring = reader.ReadToEnd();
                    response.Close();
                }

                FTP_ParseListDirectory fl = new FTP_ParseListDirectory();
                FileStruct[] filelist = fl.GetList(datastring);

                Console.WriteLine("————After Parsing———-");
                foreach (var item in filelist)
                {
                    if (item.IsDirectory)
                    {
                        // Windows-style records never set Owner or Flags, so those columns print
                        // empty for such listings.
                        Console.WriteLine("< DIR > " + item.Name + "," + item.Owner + "," + item.Flags + "," + item.CreateTime);
                    }
                    else
                    {
                        Console.WriteLine(item.Name + "," + item.Owner + "," + item.Flags + "," + item.CreateTime);
                    }
                }

            }
            catch (Exception excp)
            {
                Console.WriteLine(excp);
            }

        }

        /// <summary>
        /// Pairs files[i] with files_size_expected[i], so the sizes array must be at least as long
        /// as files. Returns "" when every file is present with the expected size, and also for an
        /// empty files array. Otherwise it returns a message for the first failing file and checks
        /// no further. Network errors are not caught here and propagate to the caller.
        /// </summary>
        static public string IsValidFileSizes(string ipaddress, string user, string password, string[] files, long[] files_size_expected)
        {
            if (files == null || files_size_expected == null)
                return "(no files)";

            bool error = false;
            bool file_missing = true;
            string ss_result = "";
            string ss_up = "";


            var request = (FtpWebRequest)WebRequest.Create((@"ftp://" + ipaddress));
            request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            request.Credentials = new NetworkCredential(user, password);
            request.Proxy = null;
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;

            string datastring;
            using (var response = request.GetResponse() as FtpWebResponse)
            {
                var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                datastring = reader.ReadToEnd();
                response.Close();
            }

            FTP_ParseListDirectory fl = new FTP_ParseListDirectory();
            FileStruct[] filelist = fl.GetList(datastring);
            // i and j are declared outside the loops so that j still indexes the matched remote
            // entry when the mismatch message below is built.
            int i = 0, j = 0;
            for (i = 0; i < files.Length; i++)
            {
                // Only the file name is compared, upper-cased on both sides, so the match ignores
                // case: "C:\out\a.txt" becomes "A.TXT" and matches a remote "a.txt".
                ss_up = Path.GetFileName(files[i]).ToUpper();
                file_missing = true;
                for (j = 0; j < filelist.Length; j++)
                {

                    // Directories are skipped, so a remote directory with the wanted name leaves
                    // the file counted as missing.
                    if (filelist[j].IsDirectory == false)
                    {
                        string s_up_fn = filelist[j].Name.ToUpper();
                        Int64 s_fs = filelist[j].FileSize;

                        // The whole names must match: local "CONFIG.TXT.BAK" does not match
                        // remote "CONFIG.TXT". The first match decides the result.
                        if (ss_up == s_up_fn)
                        {
                            file_missing = false;
                            if (files_size_expected[i] == s_fs)
                                break;
                            else
                            {
                                error = true;
                                break;
                            }
                        }
                    }
                }

                if (error == true)
                {
                    // filelist[j] is the entry that matched, because the inner loop broke out with
                    // j pointing at it.
                    ss_result = string.Format("({0}) has file size mismatch! [Local={1},Remote={2}]", ss_up, files_size_expected[i], filelist[j].FileSize);
                    break;
                }


                if (file_missing == true)
                {
                    // Example: expected {"a.txt"} against a listing holding only "b.txt" leaves
                    // file_missing true, and the method returns "(A.TXT) did not copy, missing
                    // from SER!".
                    ss_result = string.Format("({0}) did not copy, missing from SER!", ss_up);
                    break;
                }
            }

            return ss_result;
        }


        private FileStruct[] GetList(string datastring)
        {
            var myListArray = new List<FileStruct>();
            // An empty listing gives one empty record, so the style is Unknown and an empty array
            // comes back.
            var dataRecords = datastring.Split('\n');

            // The style is chosen once for the whole listing. Every non-empty line is then handed
            // to that one parser. When the style is Unknown, no line is parsed.
            var FileListStyle = GuessFileListStyle(dataRecords);
            foreach (var data in dataRecords)
            {
                if (FileListStyle != FileListStyle.Unknown && data != "")
                {
                    var f = new FileStruct();
                    f.Name = "..";

                    switch (FileListStyle)
                    {
                        case FileListStyle.UnixStyle:
                            f = ParseFileStructFromUnixStyleRecord(data);
                            break;
                        case FileListStyle.WindowsStyle:
                            f = ParseFileStructFromWindowsStyleRecord(data);
                            break;
                    }

                    // Unix listings can include the "." and ".." entries, and these are never
                    // returned.
                    if (f.Name != "." && f.Name != "..")
                    {
                        myListArray.Add(f);
                    }
                }
            }
            return myListArray.ToArray();
        }

        /// <summary>
        /// Parse FileStruct from window ftp server's ListDirectory's one record
        /// </summary>
        /// <param name="Record"></param>
        /// <returns></returns>
        private FileStruct ParseFileStructFromWindowsStyleRecord(string Record)
        {

            /*
             * 12-24-15  04:58PM                    0 01-timed_12_hours-.TXT
             * 12-24-15  04:58PM       <DIR>          LastConfigPlace
            */

            var f = new FileStruct();

            // Trim removes the padding and the '\r' left over from splitting on '\n'.
            var processstr = Record.Trim();

            // The date is a fixed 8 characters and the time a fixed 7 that follow it, as in the
            // sample above.
            var dateStr = processstr.Substring(0, 8);
            processstr = processstr.Substring(8, processstr.Length - 8).Trim();

            var timeStr = processstr.Substring(0, 7);
            processstr = processstr.Substring(7, processstr.Length - 7).Trim();

            // Parsing with en-US reads the date as month-day-two-digit-year and the time with
            // AM/PM, whatever the current culture is.
            f.CreateTime = DateTime.Parse(dateStr + " " + timeStr, System.Globalization.CultureInfo.GetCultureInfo("en-US"));

            if (processstr.StartsWith("<DIR>"))
            {
                f.IsDirectory = true;
                // Cuts the 5-character "<DIR>" marker. FileSize stays 0 for directories.
                processstr = processstr.Substring(5, processstr.Length - 5).Trim();
            }
            else
            {
                // Reads the size column up to the first space, then cuts it.
                f.FileSize = Int64.Parse(processstr.Substring(0, processstr.IndexOf(' ')));
                processstr = processstr.Remove(0, processstr.IndexOf(' ') + 1);
                f.IsDirectory = false;
            }

            // Everything after the size is the name, so names that contain spaces stay whole.
            f.Name = processstr;

            return f;
        }

        /// <summary>
        /// guess ftp server's ListDirectory use unix style or windows style
        /// </summary>
        /// <param name="recordList"></param>
        /// <returns></returns>
        public FileListStyle GuessFileListStyle(string[] recordList)
        {
            //Like this: -rw- - r-- 1 root root    312 Aug 1 2014 welcome.msg
            var Pattern = "(-|d)(-|r)(-|w)(-|x)(-|r)(-|w)(-|x)(-|r)(-|w)(-|x)";

            //Like this: 12-23-15  02:08PM       <DIR>          SiteFolder
            string PatternWin = "[0-9][0-9]-[0-9][0-9]-[0-9][0-9]";

            // Lines are checked in order, and the first line that matches either pattern decides.
            // The Unix test runs first.
            foreach (var s in recordList)
            {
                // A 10-character substring against the 10 single-character groups means all ten
                // characters must fit: 'd' or '-', then the r, w and x slots. Lines of exactly 10
                // characters are not tested.
                if (s.Length >10 && Regex.IsMatch(s.Substring(0, 10), Pattern)) return FileListStyle.UnixStyle;
                else if (s.Length > 8 && Regex.IsMatch(s.Substring(0, 8), PatternWin)) return FileListStyle.WindowsStyle;
            }

            // Returned when no line fits either pattern, for example an empty listing.
            return FileListStyle.Unknown;
        }

        /// <summary>
        /// parse FileStruct from unix style record
        /// </summary>
        /// <param name="Record"></param>
        /// <returns></returns>
        private FileStruct ParseFileStructFromUnixStyleRecord(string Record)
        {
            /*
             * -rw- - r-- 1 root root    312 Aug 1 2014 welcome.msg
             * dr-xr-xr-x 2 root root    4096 10月7 2012 upload
            */
            var f = new FileStruct();
            var processstr = Record.Trim();
            // The 10 permission characters, e.g. "drwxr-xr-x".
            f.Flags = processstr.Substring(0, 10);
            // Only a leading 'd' marks a directory.
            f.IsDirectory = (f.Flags[0] == 'd');
            // Substring(11) skips the 10 flag characters and the separator after them: "dr-xr-xr-x
            // 2 root ..." leaves "2 root ...".
            processstr = (processstr.Substring(11)).Trim();
            // The skipped field is the one between the flags and the owner.
            _cutSubstringFromStringWithTrim(ref processstr, ' ', 0);    //跳过一部分
            // After the skipped field come the owner and group columns.
            f.Owner = _cutSubstringFromStringWithTrim(ref processstr, ' ', 0);
            f.Group = _cutSubstringFromStringWithTrim(ref processstr, ' ', 0);
            string _fileSize = _cutSubstringFromStringWithTrim(ref processstr, ' ', 0);

            // Throws FormatException if the size column is not numeric.
            f.FileSize = Int64.Parse(_fileSize);

            // The search for a space starts at index 8 so that the date keeps its month, day and
            // year or time. Example: "Aug 1 2014 welcome.msg" has its first space at or after
            // index 8 at index 10, giving "Aug 1 2014" and leaving "welcome.msg".
            var _fileDateTime = _cutSubstringFromStringWithTrim(ref processstr, ' ', 8);
            DateTime _parsefiledatetime;
            // The date is parsed in the current culture. If parsing fails, CreateTime keeps its
            // default value.
            if (DateTime.TryParse(_fileDateTime, out _parsefiledatetime))
            {
                f.CreateTime = _parsefiledatetime;
            }
            f.Name = processstr;   //最后是文件名

            return f;
        }


        /// <summary>
        /// 按照一定的规则进行字符串截取
        /// </summary>
        /// <param name="s">截取的字符串</param>
        /// <param name="c">查找的字符</param>
        /// <param name="startIndex">查找的位置</param>
        /// <returns>截取后剩下的字符串</returns>
        private string _cutSubstringFromStringWithTrim(ref string s, char c, int startIndex)
        {
            // Returns the text before the first c found at or after startIndex and replaces s with
            // the trimmed rest. If no c follows, IndexOf gives -1 and Substring throws, so every
            // cut field must be followed by a separator.
            int pos1 = s.IndexOf(c, startIndex);
            string retString = s.Substring(0, pos1);
            s = (s.Substring(pos1)).Trim();
            return retString;
        }
    }

    #region struct


    /// <summary>
    /// Holds one parsed listing entry. The Windows parser fills only CreateTime, IsDirectory,
    /// FileSize and Name, while the Unix parser also sets Flags, Owner and Group.
    /// </summary>
    public struct FileStruct
    {
        public string Flags;
        public string Owner;
        public string Group;
        public bool IsDirectory;
        public DateTime CreateTime;
        public string Name;
        public Int64 FileSize;
    }

    /// <summary>
    /// GuessFileListStyle returns Unknown when no line of the listing fits either pattern.
    /// </summary>
    public enum FileListStyle
    {
        UnixStyle,
        WindowsStyle,
        Unknown
    }

    #endregion
}
