using System;
using System.IO;

class BmpExtract
{
    // This function will return the postion of a marker (pattern)
    public static int ByteSearch(byte[] data, int StartPos, byte[] pattern)
    {
        int MatchPos = -1;
        int MatchCount;

        // The bound keeps i + MatchCount inside data. An empty pattern never sets MatchPos, so it
        // yields -1.
        for (int i = StartPos; i < data.Length - (pattern.Length - 1); i ++)
        {
            for (MatchCount = 0; MatchCount < pattern.Length; MatchCount ++)
            {
                if(data[i + MatchCount] != pattern[MatchCount])
                {   // reset it if it doesn't match
                    MatchPos = -1;
                    break;
                }
                else
                {   // we know it's at least a match
                    // Only survives the inner loop when every pattern byte matched, since any
                    // mismatch resets it.
                    MatchPos = i;
                }
            }
            
            if(MatchPos != -1)
            {
                break;
            }
        }

        return MatchPos;
    }

    private static byte[] IsolateBytes(byte[] data, int StartPos, int count)
    {
        // calculate the number of bytes to collect
        // and move them to a new array
        byte[] newArray = new byte[count];
        Array.Copy(data, StartPos, newArray, 0, count);

        return newArray;
    }

    /// <summary>
    /// Each header hit is followed by a 4-byte size in machine byte order, counted from the header
    /// start. A header at 0x10 with size 0x100 gives "0x10 to 0x110.bmp", holding bytes 0x10 to
    /// 0x10F.
    /// </summary>
    private static void WriteFiles(byte[] data, byte[] header, string path, string ext)
    {
        // files are split, seek byte xxx (eg. file1.mp3 file 2.mp3 .. etc)
        // but we have to smarter search split up bytes
        // and their blob size!
        int MatchPos  = 0;
        // LastPos moves past the header before any check, so a rejected size still lets the next
        // search move forward.
        int LastPos   = 0;
        int fileSize  = 0;
        string newFile;
        
        while(1 == 1)
        {    
            MatchPos = ByteSearch(data, LastPos, header);
            // move the start up to prevent an infinte loop
            LastPos = MatchPos + header.Length;
            
            // have we found nothing?
            if(MatchPos == - 1)
            {
                break;  // end of matches
            }
            // are we at the end of the file?
            if(LastPos + 4 > data.Length)
            {
                break;  // end of file
            }
            
            // scan smarter for individual files
            byte[] sizeVal = IsolateBytes(data, LastPos, 4);
            
            // read the size field
            fileSize = BitConverter.ToInt32(sizeVal,0);

            // sanity check
            if ((MatchPos + fileSize) > data.Length)
                continue;
            // avoid (-)
            if (fileSize < 0)
                continue;
            
            // get blob from size pos
            byte[] theGoods = IsolateBytes(data, MatchPos, fileSize);
            
            // and create a file from it (just save with a new extension)
            newFile = "0x" + MatchPos.ToString("x").ToUpper() + " to 0x" + (fileSize + MatchPos).ToString("x").ToUpper() + "." + ext;
            Console.WriteLine("Extracting: " + newFile);
            
            File.WriteAllBytes(Path.Combine(path, newFile), theGoods);
        }
    }


    static void Main(string[] args)
    {
        if (args.Length == 1)
        {
            byte[] data = File.ReadAllBytes(args[0]);
            // BMP file signature. Output files go to the input file's directory.
            byte[] sig = new byte[2]{ 0x42, 0x4D };
            string ext = "bmp";
            
            try {
                WriteFiles(data,sig,Path.GetDirectoryName(args[0]),ext);
            }
            catch(Exception e) {
                Console.WriteLine(e.Message);
            }
        }
        else // print help text
        {
            Console.WriteLine("BmpExtract 1.0, (c) Sample Author");
            Console.WriteLine("Usage: BmpExtract file.bin");
        }
        Console.WriteLine();
        Console.WriteLine("Press any key . . .");
        // Waits so the console window stays open.
        Console.ReadKey(true);
    }
}
