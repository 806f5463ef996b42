/*
 * Loads an S-record file into one contiguous byte image. S19FromFile sizes a buffer from the file
 * length and passes each line to ParseSRecord. ParseSRecord keeps the S0 text, places S3 data at
 * its address relative to the first S3 address while checking each record's checksum, and reads
 * the S7 execution address. The image is then zero-padded to a multiple of four bytes, cut at the
 * position after the last S3 record parsed, and summed as big-endian 32-bit words into dwCsum,
 * which NetBurnerUpdate sends with its final records. A parse error or a read failure gives null.
 */
using System;
using System.Linq;
using System.IO;

namespace GarvoLia
{
    class S19Blob
    {
        public byte[] Blob;
        public long BlobStartAddress;
        protected long ExecutionAddress;
        protected String S0_Value;
        protected bool bHadParseError;
        private long CurPosition;
        private long dwCsum;

        /// <summary>
        /// Starts in the error state; S19FromFile clears bHadParseError only after confirming the
        /// file exists.
        /// </summary>
        private S19Blob()
        {
            BlobStartAddress = -1;
            ExecutionAddress = -1;
            S0_Value = null;
            Blob = null;
            bHadParseError = true;
        }
       
        /// <summary>
        /// Parses two hex digits and returns a byte with the same bits. Example: "ff" gives 255,
        /// which becomes -1 and is cast back to 0xFF.
        /// </summary>
        private byte ParseSignedByte(String s)        //from firmupdate passes two characters eg ff
        {
            long value = Convert.ToInt64(s, 16);

            if (value >= 128)
            {
                value -= 256;
            }
            return (byte)value;
        }

        /// <summary>
        /// Lines shorter than three characters or not starting with 'S' are skipped, as are record
        /// types other than 0, 3 and 7.
        /// </summary>
        private void ParseSRecord(String line)

        {
            if (line.Length < 3)
            {
                return;
            }
            if (line[0] != 'S')
            {
                return;
            }
            switch (line[1])
            {
                case '0':
                    // Keeps the characters after "S0" without converting them.
                    S0_Value = line.Substring(2);
                    break;
                case '3':
                    // S3 layout: two hex digits of byte count, eight of address, then data and one
                    // checksum byte. The count covers address, data and checksum, so the number of
                    // data bytes is count minus 5.
                    int byteCount = Convert.ToInt32(line.Substring(2, 2), 16);

                    long address = Convert.ToInt64(line.Substring(4, 8), 16);
                    int sum = 0;    //count, address and data bytes, for the record's checksum
                    for (int k = 2; k < line.Length - 2; k += 2)
                    {
                        sum += Convert.ToInt32(line.Substring(k, 2), 16);
                    }
                    line = line.Substring(12);
                    if (CurPosition < 0)    //first time through and CurPosition has been initiallized to -1;
                    {
                        CurPosition = 0; 
                        BlobStartAddress = address;
                    }
                    // A record below the first S3 address cannot be placed and fails the parse.
                    if (address < BlobStartAddress)
                    {
                        bHadParseError = true;
                        return;
                    }
                    // Each record is placed by its address, so gaps stay zero and later records
                    // may come in any order at or above the first. An address past the buffer
                    // throws, and S19FromFile then returns null.
                    CurPosition = address - BlobStartAddress; //address minus the first address
                    byteCount -= 5;
                    for (int i = 0; i < byteCount; i++)
                    {
                        String s = line.Substring(i * 2, 2);
                        Blob[CurPosition++] = (ParseSignedByte(s));  //Store the data into the blob for this line. Updated CurPosition
                    }
                    // The checksum is the one's complement of the low byte of the sum. Example:
                    // count 0x06, address 0x00001000, data 0xAB: sum 6+0x10+0xAB = 193, and ~193
                    // as a byte is 0x3E.
                    if (ParseSignedByte(line.Substring(line.Length - 2)) != (byte)~sum)   //This is the Csum for this record
                    {
                        bHadParseError = true;
                    }
                    break;
                case '7':
                    // S7 takes the eight address digits that follow the count.
                    ExecutionAddress = Convert.ToInt64(line.Substring(4, 8), 16);
                    break;
            }
            return;                 
        }

        public static S19Blob S19FromFile(String fileName)
        {
            S19Blob s19blob = new S19Blob();
            FileInfo TheFile = null;
            try
            {
                TheFile = new FileInfo(fileName);
            }
            catch
            {
                s19blob.bHadParseError = true;
                return null;
            }

            if (TheFile.Exists)
            {
                // The buffer is sized from the file's length and trimmed to the used part after
                // parsing.
                int TheBlobSize = ((int)TheFile.Length) + 1;    //One extra byte just in case.
                s19blob.Blob = new byte[TheBlobSize];
                s19blob.CurPosition = -1;
                s19blob.bHadParseError = false;

                try
                {
                    string line = "";                    
                    using (StreamReader sr = File.OpenText(fileName))
                    {                       
                        while ((line = sr.ReadLine()) != null)
                        {
                            s19blob.ParseSRecord(line);                    
                        }
                    }                
                }
                catch (Exception e)
                {
                    Console.WriteLine("Got exception =" + e.Message);
                    s19blob.bHadParseError = true;
                    return null;
                }
                // A file with no S3 record leaves CurPosition at -1 and counts as failed.
                if (s19blob.CurPosition < 0 || s19blob.bHadParseError)
                {
                    s19blob.bHadParseError = true;
                    return null;
                }
                // Example: CurPosition 10 gets two zero bytes and ends at 12.
                while ((s19blob.CurPosition & 3) != 0)                //Only execut the following if the curposition is not a multiple of 4.
                {
                    s19blob.Blob[s19blob.CurPosition++] = 0; //Pads the blob with zeros up to a multiple of 4.
                }//End of while ((CurPosition & 3)!=0) 

                byte[] TempBlob = new byte[s19blob.CurPosition];        //Creating a temporary byte[] for the while CurPosition and Blob[] length.
                Array.Copy(s19blob.Blob, TempBlob, (int)s19blob.CurPosition);   //Copying  CurPostion of the Blob[] bytes to TempBlob[].
                s19blob.Blob = new byte[TempBlob.Length];      //Blob is trimmed to the used length here.
                Array.Copy(TempBlob, s19blob.Blob, s19blob.Blob.Length);    //Copying the length of the TempBlob[] bytes to the Blob[].

                s19blob.dwCsum = 0;
                long word = 0;
                long checksum = 0;
                int j = 0;
                // The inner loop reads each four-byte group big-endian and adds it to a long; the
                // padding to a multiple of four keeps j+3 in range. The inner loop leaves j at the
                // blob length, which ends the outer loop, so the image is summed once. Example:
                // bytes 00 00 01 00 00 00 00 02 sum to 256 + 2 = 258.
                for (j = 0; j <= s19blob.Blob.Length - 3; j += 4)
                {
                    j = 0;
                    for (j = 0; j < s19blob.Blob.Length; j += 4)
                    {
                        word = s19blob.Blob[j] & 0xff;
                        word = (word << 8) + (s19blob.Blob[j + 1] & 0xff);
                        word = (word << 8) + (s19blob.Blob[j + 2] & 0xff);
                        word = (word << 8) + (s19blob.Blob[j + 3] & 0xff);
                        checksum += word;
                    }
                }
                s19blob.dwCsum = checksum;
                
            }
            else
            {
                return (null);
            }
            return s19blob;            
        }

        private long getBlobStartAddress()
        {
            return BlobStartAddress;
        }

        private long getExecutionAddress()
        {
            return ExecutionAddress;    
        }


        private byte[] getBlob()
        {
            return Blob;
        }

        public String getS0Value()
        {
            return S0_Value;
        }
        private bool IsValid()
        {
            return !bHadParseError;            
        }
        /// <summary>
        /// The sum is not masked here, and SendTo keeps only its low 32 bits when it writes the
        /// length field.
        /// </summary>
        public long GetCsum()
        {
            return dwCsum;
        }

    }
}
