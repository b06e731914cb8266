/*
 * Packs a folder tree into a single archive, unpacks such archives into a chosen folder on a
 * background task, and backs the editor window for one loaded asset file. When packing, each
 * file's data record (a header plus compressed blocks) goes into the output in traversal order,
 * and the index and footer come last. When unpacking, the reader works backwards from the footer
 * to the index. Entries are then read one at a time, seeking out to each entry's data and back to
 * the index. The editor commands edit the static tables on ReadFile and the selected tree item.
 * Property setters raise notifications for every command and visibility flag that depends on them,
 * so bindings re-query. Sub-structure export and import share the static FileExport list, which
 * SubImp fills before the ImportSub window's command reads it.
 */
using FileParser;
using GalaSoft.MvvmLight.Command;
using K4os.Compression.LZ4;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Asset_Editor
{
    /// <summary>
    /// View model bound as the DataContext of the main window and of the AddSub and ImportSub
    /// windows, so all of them read and write the same Create/Import fields.
    /// </summary>
    public class CoreClass : UpdateClass
    {
        #region Render Packs

        /// <summary>
        /// Each read of the property builds a new RelayCommand, so a binding that re-reads it gets
        /// a fresh command instance.
        /// </summary>
        public  ICommand PakFolder => new RelayCommand(SelectFolderPackage);

        /// <summary>
        /// Uses a file dialog as a folder picker: with name validation and the existence check off,
        /// the user can accept the placeholder name inside any folder. The folder is then the
        /// directory part of the returned path.
        /// </summary>
        private void SelectFolderPackage()
        {
            var fld = new OpenFileDialog
            {
                ValidateNames = false,
                FileName = "Folder Selection"
              ,CheckFileExists = false
              ,Title = "Select the game folder to package"
            };
            fld.ShowDialog();
            // Cancelling leaves FileName as the bare placeholder. Accepting it returns a full path
            // such as "C:\Games\MyGame\Folder Selection", which differs, so only a confirmed
            // choice reaches the packing step.
            if (fld.FileName != "Folder Selection")
            {
                // File.WriteAllBytes replaces any earlier output of the same name in the
                // application's base directory.
                File.WriteAllBytes( AppDomain.CurrentDomain.BaseDirectory + @"\500-ModName_P.pak", FolderToPak(Path.GetDirectoryName(fld.FileName)).ToArray() );
                MessageBox.Show("Pak file created in current directory.");
            }
        }

        /// <summary>
        /// Output layout: every file's data record first, then the index starting at payloadStart,
        /// then a 44-byte footer (4-byte constant, 4-byte version 3, 8-byte index offset, 8-byte
        /// index size, 20-byte SHA1 of the index). FileCore holds the index and Filecheck holds the
        /// per-file index entries.
        /// </summary>
        private List<byte> FolderToPak(string input)
        {
            var newBytes = new List<byte>();
            var FileCore = new List<byte>();
            var Filecheck = new List<byte>();
            
            // Cut point that keeps the chosen folder's own name in entry paths. For input
            // "C:\Games\MyGame" the last backslash is at 8, so this is 9, and
            // "C:\Games\MyGame\Content\a.bin" becomes "MyGame/Content/a.bin".
            var GameFolder = input.LastIndexOf('\\')+1;

            var FileCount = 0;

            // Recurses into subdirectories before handling the current directory's files, so
            // deeper files get earlier records. Record offsets are taken from newBytes.Count at
            // append time, so this order decides every offset in the index.
            void GetFileList(string dir)
            {
                string[] files = Directory.GetFiles(dir);
                string[] dirs = Directory.GetDirectories(dir);

                for (int i = 0; i < dirs.Length; i++)
                {
                    GetFileList(dirs[i]);
                }

                for (int i = 0; i < files.Length; i++)
                {
                    var oldBytes = File.ReadAllBytes(files[i]);
                    // AddFileToPak appends the data record to newBytes and returns the matching
                    // index entry, which is collected separately so that the index can be written
                    // after all data.
                    Filecheck.AddRange(AddFileToPak(oldBytes, newBytes, (files[i].Substring(GameFolder)).Replace('\\', '/')));

                    // Counts files from both trees; the total becomes the entry count written into
                    // the index.
                    FileCount++;
                }
            }
            GetFileList(input);

            // Also packs a sibling Engine folder when present. Its paths reuse the same cut point,
            // which works because the sibling shares the parent prefix: with input
            // "C:\Games\MyGame", "C:\Games\Engine\x.ini" cut at 9 gives "Engine/x.ini".
            if (Directory.Exists(Path.GetFullPath(Path.Combine(input, @"..\Engine\"))))
            {
                GetFileList(Path.GetFullPath(Path.Combine(input, @"..\Engine\")));
            }

            // All data records end here, so this is the index offset written into the footer.
            var payloadStart = newBytes.Count;

            //Directory increment
            FileCore.AddRange(new byte[] {0x0a, 0, 0, 0, 0x2e, 0x2e, 0x2f, 0x2e, 0x2e, 0x2f,0x2e, 0x2e, 0x2f, 0}); //"../../../"
            // The count is written as a 4-byte little-endian int, and that many entries from
            // Filecheck follow it.
            FileCore.AddRange(BitConverter.GetBytes(FileCount)); //Number of directories
            FileCore.AddRange(Filecheck);

            // The index is copied into the output as well as kept in FileCore, because the SHA1
            // below is computed over FileCore alone.
            newBytes.AddRange(FileCore);
            newBytes.AddRange(BitConverter.GetBytes(0x5a6f12e1));
            newBytes.AddRange(BitConverter.GetBytes(3));
            newBytes.AddRange(BitConverter.GetBytes((long)payloadStart));
            // Index size is the 14-byte mount string plus the 4-byte count plus the entries, hence
            // Filecheck.Count + 18.
            newBytes.AddRange(BitConverter.GetBytes(Filecheck.Count + 18L));
            newBytes.AddRange(new SHA1CryptoServiceProvider().ComputeHash(FileCore.ToArray()));

            return newBytes;
        }

        /// <summary>
        /// Builds one file's data record and index entry. The record is appended to fileCore as a
        /// header followed by 64 KiB blocks, each compressed separately. The return value is the
        /// encoded name followed by a copy of the same header. encFileSize starts as the record's
        /// absolute offset and is advanced to produce absolute block offsets.
        /// </summary>
        private byte[] AddFileToPak(byte[] oldRange, List<byte> fileCore, string FileName)
        {
            const int blockSize = 65536;

            //Block Bytes
            var blockBytes = new List<byte>();
            var encFileSize = fileCore.Count;

            //File header bytes
            // Number of blocks
            var numBlocks = (int)Math.Ceiling( (decimal)oldRange.Length / blockSize);
            // Each slot receives the full on-disk length of one block, which is later used to
            // advance the block offsets.
            var compStart = new int[numBlocks];

            // Example: a 150000-byte file gives Ceiling(150000 / 65536) = 3 blocks of 65536, 65536
            // and 18928 bytes. An empty file gives 0 blocks, an empty block area and a header of
            // 57 bytes.
            for (var i = 0; i < numBlocks; i++)
            {
                // Takes the smaller of a full block and the bytes left; for the third block above
                // this is 150000 - 131072 = 18928.
                var payload = new byte[oldRange.Length - blockSize * i > blockSize ? blockSize : oldRange.Length - blockSize * i];
                Buffer.BlockCopy(oldRange, blockSize * i, payload, 0, payload.Length);

                //Deflate compression
                using (var outStream = new MemoryStream())
                {
                    // The DeflateStream must be disposed before outStream is read, or its final
                    // compressed bytes are not flushed; the inner using block ends before ToArray.
                    using (var zs = new DeflateStream(outStream, CompressionMode.Compress))
                    {
                        zs.Write(payload, 0, payload.Length);
                    }

                    //Block header
                    blockBytes.AddRange(BitConverter.GetBytes((short)-25480)); // Header magic
                    var outArr = outStream.ToArray();
                    blockBytes.AddRange(outArr);
                    // Each block is framed as a two-byte header, the raw deflate output, and an
                    // Adler-32 of the uncompressed block in big-endian order (BitConverter's
                    // little-endian bytes reversed). The unpacker hands this framed block to
                    // ZlibStream.UncompressBuffer.
                    blockBytes.AddRange(BitConverter.GetBytes(Utils.Adler32(payload)).Reverse());
                    // 6 = the two header bytes plus the four checksum bytes, so this is the
                    // block's whole length in the record.
                    compStart[i] = outArr.Length + 6;
                }
            }

            // Header layout: offset 0 record offset, 8 compressed size, 16 uncompressed size, 24
            // compression method, 28 SHA1 of all blocks, 48 block count, 52 + 16i start and end
            // offsets per block, then one flag byte and a 4-byte block size. The unpacker reads
            // fields in this order for version 3.
            var FileBytes = new byte[57 + 16 * numBlocks];

            //encoded file size
            Buffer.BlockCopy(BitConverter.GetBytes(encFileSize), 0, FileBytes, 0, 4); // Don't know what these bytes do for certain
            // compressed length
            Buffer.BlockCopy(BitConverter.GetBytes(blockBytes.Count), 0, FileBytes, 8, 4);

            // decompressed length
            Buffer.BlockCopy(BitConverter.GetBytes(oldRange.Length), 0, FileBytes, 16, 4);
            // Compression method 1 makes the unpacker decompress each block with ZlibStream.
            Buffer.BlockCopy(BitConverter.GetBytes(1), 0, FileBytes, 24, 4);

            //SHA1 Check
            Buffer.BlockCopy(new SHA1CryptoServiceProvider().ComputeHash(blockBytes.ToArray()), 0, FileBytes, 28, 20);

            //File directories
            Buffer.BlockCopy(BitConverter.GetBytes(numBlocks), 0, FileBytes, 48, 4);
            // Moves past the header, so the first block starts directly after it. Example: a
            // record at offset 0 with one block of 1000 compressed bytes has a 73-byte header; the
            // block runs from 73 to 73 + 1006 = 1079.
            encFileSize += FileBytes.Length;

            for (var i = 0; i < numBlocks; i++)
            {
                // Only the low four bytes of each eight-byte offset field are copied; the high
                // four remain zero from allocation.
                Buffer.BlockCopy(BitConverter.GetBytes((long)(encFileSize)), 0, FileBytes, 52 + i * 16, 4); // Block compressed directory
                encFileSize += compStart[i];
                Buffer.BlockCopy(BitConverter.GetBytes((long)(encFileSize)), 0, FileBytes, 60 + i * 16, 4); // Block decompressed directory 
            }

            // Lands in the third byte of the 4-byte field the unpacker reads as the compression
            // block size, which makes it 0x00010000 = 65536, equal to blockSize. The flag byte
            // just before it stays zero.
            Buffer.BlockCopy(new byte[]{0x01}, 0, FileBytes, 55 + numBlocks * 16, 1);


            //File update
            var newPath = new byte[FileName.Length + 5 + FileBytes.Length];
            // Reserves FileName.Length + 5 bytes for the encoded name, and Array.Copy throws if
            // Utils.StringToByte returns fewer bytes.
            Array.Copy(Utils.StringToByte(FileName), 0, newPath, 0, FileName.Length + 5);
            Array.Copy(FileBytes, 0, newPath, FileName.Length + 5, FileBytes.Length);
            // The header is stored in front of the blocks as well as in the index. This is why the
            // unpacker's no-block path skips a fixed header length past StartRange.
            fileCore.AddRange(FileBytes);
            fileCore.AddRange(blockBytes);

            //File Core
            return newPath;
        }
        #endregion

        #region Render Packs
        public ICommand UnpackAssets => new RelayCommand(CompressedUnpack);

        /// <summary>
        /// IsComplete allows only one unpack at a time. Both dialogs use the placeholder-name
        /// folder trick, and either cancel aborts before any state changes.
        /// </summary>
        private void CompressedUnpack()
        {
            if (IsComplete)
            {
                OpenFileDialog pakDialog;
                OpenFileDialog outputDialog;

                pakDialog = new OpenFileDialog
                {
                    Title = "Select location of Pak files",
                    ValidateNames = false,
                    CheckFileExists = false,
                    FileName = "Select the Pak folder"
                };
                pakDialog.ShowDialog();
                if (pakDialog.FileName != "Select the Pak folder")
                {
                    outputDialog = new OpenFileDialog
                    {
                        Title = "Select folder to save files",
                        ValidateNames = false,
                        CheckFileExists = false,
                        FileName = "Pick a folder to save output"
                    };
                    outputDialog.ShowDialog();

                    if (outputDialog.FileName != "Pick a folder to save output")
                    {
                        // These fields must be set before the task starts, because FireAway reads
                        // them on a pool thread.
                        PackLocation = Path.GetDirectoryName(pakDialog.FileName);
                        // The trailing backslash lets later code join the output folder, mount
                        // directory and entry path by plain concatenation.
                        SelectedPath = Path.GetDirectoryName(outputDialog.FileName) + "\\";
                        ConsoleManager.Show();
                        // Cleared before the task starts so a second click is ignored and Exit
                        // asks for confirmation while the task runs.
                        IsComplete = false;
                        Console.WriteLine("Starting console...");
                        var unpackTask = new Task(FireAway);
                        unpackTask.Start();
                    }
                }
            }
        }
        
        /// <summary>
        /// Written on the UI thread by CompressedUnpack and read by FireAway on the background
        /// task.
        /// </summary>
        public string PackLocation;
        public string SelectedPath;
        /// <summary>
        /// Runs on a background task. For each archive it finds the footer from the end, reads the
        /// index offset, then walks the index entries. Each entry's data is read via a seek and the
        /// stream is returned to the index afterwards. Any exception abandons the rest of that
        /// archive, increments failCheck and moves on to the next archive.
        /// </summary>
        public void FireAway()
        {
            Console.WriteLine("Console initialised.");

            var failCheck = 0;
            // The "?" requires at least one character before ".pak".
            var files = Directory.GetFiles(PackLocation, "*?.pak");
            Console.WriteLine("Listed Pak files");
            Console.WriteLine("Moving files from");
            Console.WriteLine(PackLocation);
            Console.WriteLine("to");
            Console.WriteLine(SelectedPath);
            for (var i = 0; i < files.Length; i++)
            {
                try
                {
                    var FileSize = new FileInfo(files[i]).Length;
                    Console.WriteLine("Starting File");
                    using (var reader = new BinaryReader(File.Open(files[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        Console.WriteLine("File opened");
                        // Starts on the last byte and walks back over zero padding. Each ReadByte
                        // moves forward one, so stepping back two lands on the previous byte.
                        reader.BaseStream.Position = FileSize-1;

                        while (reader.ReadByte() == 0)
                        {
                            reader.BaseStream.Position -= 2;
                        }
                        // Steps back over the last four non-zero bytes. If they equal the trailing
                        // marker tested below, the footer ends four bytes earlier.
                        reader.BaseStream.Position -= 4;
                        // This check will occur if an extra 4 bytes are embedded in newer FN paks
                        if (reader.ReadInt32() == 0x62696C5A)
                        {
                            reader.BaseStream.Position -= 4;
                        }
                        // For a footer as written by FolderToPak, ending at the file's end, this
                        // lands 40 bytes before the end: 4 bytes into the 44-byte footer, on the
                        // version field.
                        reader.BaseStream.Position -= 40;

                        Console.WriteLine("TotalStart = " + reader.BaseStream.Position);
                        var PakVersion = reader.ReadInt16();
                        // A zero version makes the reader re-read the Int16 one byte earlier:
                        // after the read the position is p + 2, and subtracting 3 gives p - 1.
                        if (PakVersion == 0)
                        {
                            reader.BaseStream.Position -= 3;
                            PakVersion = reader.ReadInt16();
                        }

                        Console.WriteLine("Pak Version = " + PakVersion);

                        // Unknown
                        reader.ReadInt16();

                        // Start of directory data
                        var StartDir = BitConverter.ToInt64(reader.ReadBytes(8), 0);
                        // Length of directory
                        var Length = BitConverter.ToInt64(reader.ReadBytes(8), 0);

                        Console.WriteLine("Start = " + StartDir);
                        Console.WriteLine("Length = " + Length);

                        // Skips the 20-byte SHA1 of the index without checking it.
                        reader.ReadBytes(20);
                        reader.BaseStream.Position = StartDir;

                        //Directory Setup
                        var PakDir = reader.ReadLengthPrefixedString();
                        // Mount "../../../MyGame/" becomes "MyGame\". The mount written by
                        // FolderToPak becomes empty, so its entries land directly under the output
                        // folder with their own leading folder name.
                        PakDir = PakDir.Replace("../", "").Replace("/", @"\");
                        Console.WriteLine("Directory = " + PakDir);
                        var fileCount = reader.ReadInt32();
                        Console.WriteLine("FileCount = " + fileCount);
                        for (var j = 0; j < fileCount; j++)
                        {
                            // Each pair holds a block's absolute start and end offset in the
                            // archive.
                            var copyRecords = new List<long[]>();

                            var outputPath = reader.ReadLengthPrefixedString().Replace('/', '\\');
                            
                            //File Setup
                            var StartRange = reader.ReadInt64();
                            var payloadSize = reader.ReadInt32();
                            reader.ReadBytes(4);
                            var decompPayloadSize = reader.ReadInt32();
                            reader.ReadBytes(4);
                            //Compression method, 0 is none, 1 is zip, 259 is LZ4
                            var compMethod = PakVersion == 8 ? reader.ReadByte() : reader.ReadInt32();
                            reader.ReadBytes(20); // SHA1

                            if (compMethod != 0)
                            {
                                var recs = reader.ReadInt32();
                                for (var s = 0; s < recs; s++)
                                {
                                    var copyRecord = new long[2];
                                    // From version 8 onward block offsets are relative to the
                                    // entry's data record, so StartRange is added. Earlier
                                    // versions, including the 3 written by FolderToPak, store
                                    // absolute offsets.
                                    copyRecord[0] = PakVersion >= 8 ? StartRange + reader.ReadInt64() : reader.ReadInt64();
                                    copyRecord[1] = PakVersion >= 8 ? StartRange + reader.ReadInt64() : reader.ReadInt64();
                                    copyRecords.Add(copyRecord);
                                }
                            }

                            // Skips the single flag byte that precedes the block size.
                            reader.ReadByte();
                            var compressBlockSize = reader.ReadInt32();

                            // Marks where the next index entry begins. Reading the data moves the
                            // stream elsewhere, so every path through the loop body seeks back
                            // here.
                            var subfileStartPos = reader.BaseStream.Position;

                            // Allocates ten times the decompressed size as working space, capped
                            // just under int.MaxValue. The comparison is done in long so it cannot
                            // overflow: 100000 gives 1000000, while 300000000 gives 3000000000,
                            // which is over the cap, so 2147000000 is used.
                            var dataStream = new byte[decompPayloadSize * 10L < 2147000000L ? decompPayloadSize * 10 : 2147000000];

                            if (copyRecords.Count > 0)
                            {
                                var pos = 0; //main file buffer increment
                                // Blocks are decoded in index order into one buffer. For
                                // compressed methods each block is placed at a fixed stride of
                                // compressBlockSize, which holds because every block except the
                                // last decompresses to exactly that size.
                                for (var s = 0; s < copyRecords.Count; s++)
                                {
                                    reader.BaseStream.Position = copyRecords[s][0];
                                    var subfileSize = copyRecords[s][1] - copyRecords[s][0];
                                    var payload = reader.ReadBytes((int)subfileSize);

                                    switch (compMethod)
                                    {
                                        case 1:
                                            var fullBlock = Ionic.Zlib.ZlibStream.UncompressBuffer(payload);
                                            //Had to process in correct order
                                            Buffer.BlockCopy(fullBlock, 0, dataStream, pos, fullBlock.Length);
                                            pos += compressBlockSize;
                                                    break;
                                        case 259:
                                            // The output limit is the block's expected size times
                                            // ten. With 150000 bytes and 65536-byte blocks, block
                                            // 2 expects 150000 - 131072 = 18928, so the limit is
                                            // 189280.
                                            LZ4Codec.Decode(payload, 0, payload.Length, dataStream, pos,
                                                ((decompPayloadSize - s * compressBlockSize) > compressBlockSize ? compressBlockSize : (decompPayloadSize - s * compressBlockSize)) * 10);
                                            pos += compressBlockSize;
                                                break;
                                        default:
                                            // Uncompressed blocks are copied as-is, and pos
                                            // advances by their real length rather than the
                                            // stride.
                                            Buffer.BlockCopy(payload, 0, dataStream, pos, (int)subfileSize);
                                            pos += (int)subfileSize;
                                                    break;
                                    }
                                }
                            }
                            else
                            {
                                // Without a block table the data follows the copy of the header
                                // inside the record, which is taken as 50 bytes for version 9 and
                                // 53 for others.
                                reader.BaseStream.Position = StartRange + (PakVersion == 9 ? 50 : 53);
                                var payload = reader.ReadBytes(payloadSize);
                                switch (compMethod)
                                {
                                    case 1:
                                        // UncompressBuffer returns a new array sized to the
                                        // output, replacing the oversized working buffer.
                                        dataStream = Ionic.Zlib.ZlibStream.UncompressBuffer(payload);
                                        break;
                                    case 259:
                                        LZ4Codec.Decode(payload, 0, payloadSize, dataStream, 0, decompPayloadSize * 10);
                                        break;
                                    default:
                                        // Stored data is used directly with no copy.
                                        dataStream = payload;
                                        break;
                                }
                            }

                            //File Setting
                            var saveDir = SelectedPath + PakDir + (outputPath.Contains("\\")
                                ? outputPath.Remove(outputPath.LastIndexOf('\\'))
                                : "");
                            // For outputPath "Content\Maps\a.bin", saveDir ends in "Content\Maps"
                            // and savePath in "Content\Maps\a.bin".
                            var savePath = SelectedPath + PakDir + outputPath;
                            // Entries whose resolved full path falls outside the output folder,
                            // for example through ".." segments, are not written. The stream still
                            // returns to the index so that the next entry is read correctly.
                            if (!IsInsideFolder(SelectedPath, savePath))
                            {
                                Console.WriteLine("Skipped entry outside output folder: " + outputPath);
                                reader.BaseStream.Position = subfileStartPos;
                                continue;
                            }
                            // The "\\?\" prefix lets Windows file APIs accept paths longer than
                            // the usual limit. It requires an absolute path, which the
                            // dialog-chosen SelectedPath provides.
                            if (!Directory.Exists(@"\\?\" + saveDir))
                            {
                                Directory.CreateDirectory(@"\\?\" + saveDir);
                            }

                            // Trims the working buffer to the true size. If decompression produced
                            // fewer than decompPayloadSize bytes, Array.Copy throws and the catch
                            // below counts the whole archive as failed.
                            var size = decompPayloadSize;
                            var newData = new byte[size];
                            Array.Copy(dataStream, 0, newData, 0, newData.Length);

                            File.WriteAllBytes(@"\\?\" + savePath, newData);
                            
                            //Setup next thing
                            reader.BaseStream.Position = subfileStartPos;
                            // Progress reads archive n of total and entry m of count, for example
                            // "2/5|10/300 - path".
                            Console.WriteLine((i + 1) + "/" + files.Length + "|" + (j + 1) + "/" + fileCount + " - " + savePath);
                        }
                    }
                }
                catch (Exception e)
                {
                        // The count is per archive, not per entry, because one failure ends that
                        // archive's loop.
                        Console.WriteLine("Error Occured: " + e);
                        failCheck++;
                }
            }

            if (failCheck > 0)
            {
                Console.WriteLine(failCheck+ " Files failed to unpack correctly");
            }

            // Reset before waiting for a key, so Exit stops asking for confirmation and a new
            // unpack can start while the console is still open.
            IsComplete = true;
            Console.WriteLine("Unpacking is complete. Press any key to close this window.\nNote that clicking the X button will also close the Asset Editor app");
            Console.ReadKey();
            ConsoleManager.Hide();
        }

        /// <summary>
        /// Compares normalised full paths, with the root forced to end in a backslash. Without
        /// that, "C:\Out" would match "C:\Output\x.bin". The comparison ignores case, as Windows
        /// paths do.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var root = Path.GetFullPath(baseFolder);
            if (!root.EndsWith("\\")) root += "\\";
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Variables

        private string LocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);


        /// <summary>
        /// False only while an unpack task runs; checked by CompressedUnpack and Exit.
        /// </summary>
        public bool IsComplete = true;

        private string aeVersion = "Asset Editor V0.9.1";

        /// <summary>
        /// AETitle is derived from this value, so both names are raised on change.
        /// </summary>
        public string AEVersion
        {
            get => aeVersion;
            set
            {
                if (string.Equals(aeVersion, value, StringComparison.Ordinal))
                    return;
                aeVersion = value;
                OnPropertyChanged("AETitle");
                OnPropertyChanged("AEVersion");
            }
        }

        /// <summary>
        /// Gives "Asset Editor V0.9.1 - C:\a.uasset" with a file loaded, or just the version
        /// without one; concatenating null adds nothing.
        /// </summary>
        public string AETitle => AEVersion + (FileName != null ? " - " + FileName : null);

        private ReadFile fileData;

        /// <summary>
        /// The menu command names are raised so that bound menu items re-read their commands after
        /// a load.
        /// </summary>
        public ReadFile FileData
        {
            get => fileData;
            set
            {
                if (Equals(fileData, value))
                    return;
                fileData = value;
                OnPropertyChanged("MenuOpen");
                OnPropertyChanged("MenuSave");
                OnPropertyChanged("MenuSaveAs");
                OnPropertyChanged("FileData");
            }
        }

        private string fileName;

        /// <summary>
        /// MenuSave and MenuSaveAs return null while this is null, so raising them enables those
        /// menu items once a name exists.
        /// </summary>
        public string FileName
        {
            get => fileName;
            set
            {
                if (string.Equals(fileName, value, StringComparison.Ordinal))
                    return;
                fileName = value;
                OnPropertyChanged("AETitle");
                OnPropertyChanged("MenuSave");
                OnPropertyChanged("MenuSaveAs");
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Element 0 is the program path, so a file passed on the command line appears at index 1.
        /// </summary>
        public string[] Args { get; } = Environment.GetCommandLineArgs();

        private ObservableCollection<Item> sectionList;

        public ObservableCollection<Item> SectionList
        {
            get => sectionList;
            set
            {
                if (Equals(SectionList, value))
                    return;
                sectionList = value;
                OnPropertyChanged("TreeControl");
                OnPropertyChanged("SectionList");
            }
        }

        private Item selectedSection;

        /// <summary>
        /// Every visibility flag and command whose result depends on the selected item is raised
        /// here, so the grid panels and buttons switch together.
        /// </summary>
        public Item SelectedSection
        {
            get => selectedSection;
            set
            {
                if (Equals(selectedSection, value))
                    return;

                selectedSection = value;
                OnPropertyChanged("HeadVis");
                OnPropertyChanged("AddRow");
                OnPropertyChanged("LinkVis");
                OnPropertyChanged("CatVis");
                OnPropertyChanged("IntVis");
                OnPropertyChanged("StringVis");
                OnPropertyChanged("ContentVis");
                OnPropertyChanged("PasteIt");
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("ExpSub");
                OnPropertyChanged("ImportSub");
                OnPropertyChanged("TreeControl");
                OnPropertyChanged("SelectedSection");
            }
        }

        private int pasteIndex;
        /// <summary>
        /// -1 means append: PlusRow treats any negative or out-of-range value as the end of the
        /// list.
        /// </summary>
        private int rowInsert = -1;
        private int create0;
        private int create1;
        private int create2;
        private int create3;
        private int create4;
        private int create5;
        private int import0;
        private int import1;
        private int import2;

        /// <summary>
        /// Each panel flag matches the selected item's Tag against a fixed section name; ContentVis
        /// is set for any item that carries a stat list.
        /// </summary>
        public bool HeadVis => SelectedSection != null && SelectedSection.Tag == "Header List";
        public bool LinkVis => SelectedSection != null && SelectedSection.Tag == "Linked Sectors";
        public bool CatVis => SelectedSection != null && SelectedSection.Tag == "Section Sizes";
        public bool IntVis => SelectedSection != null && SelectedSection.Tag == "Random Ints";
        public bool StringVis => SelectedSection != null && SelectedSection.Tag == "Strings";
        public bool ContentVis => SelectedSection != null && SelectedSection.TheStat != null;

        private bool showInfoChecked = true;

        public bool ShowInfoChecked
        {
            get => showInfoChecked;
            set
            {
                if (showInfoChecked == value)
                    return;
                showInfoChecked = value;
                OnPropertyChanged("MenuToggleInfoChecked");
                OnPropertyChanged("ShowInfoChecked");
            }
        }

        private bool isPinned;

        public bool IsPinned
        {
            get => isPinned;
            set
            {
                if (isPinned == value)
                    return;
                isPinned = value;
                OnPropertyChanged("IsPinned");
            }
        }

        #endregion

        #region Commands

        public ICommand MenuToggleInfoChecked => new RelayCommand(ToggleInfoChecked);

        public void ToggleInfoChecked()
        {
            ShowInfoChecked = !ShowInfoChecked;
        }

        public ICommand MenuOpen => new RelayCommand(FileOpen);

        private void FileOpen()
        {
            var file = new OpenFileDialog();
            file.ShowDialog();
            // A cancelled dialog leaves FileName empty, and nothing is loaded.
            if (file.FileName != "")
            {
                LoadFile(file.FileName);
            }
        }

        /// <summary>
        /// FileData must be set first because ItemProvider builds the tree from it. FileName then
        /// updates the title and enables the save commands.
        /// </summary>
        private void LoadFile(string LoadName)
        {
            FileData = new ReadFile(LoadName);
            FileName = LoadName;
            SectionList = new ItemProvider(FileData).DirItems;
            OnPropertyChanged("AETitle");
        }

        /// <summary>
        /// Returning null unbinds the command, so Save does nothing until a file name exists;
        /// MenuSaveAs follows the same rule.
        /// </summary>
        public ICommand MenuSave
        {
            get
            {
                if (FileName == null) return null;
                else return new RelayCommand(FileSave);
            }
        }
        private void FileSave()
        {
            try
            {
                if (FileData != null)
                {
                    // Constructing BuildFile performs the write; the instance itself is discarded.
                    // Any exception it throws is shown as a message.
                    _ = new BuildFile(FileData, FileName, true);
                }
                MessageBox.Show("File Saved!");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public ICommand MenuSaveAs
        {
            get
            {
                if (FileName == null) return null;
                else return new RelayCommand(FileSaveAs);
            }
        }
        private void FileSaveAs()
        {
            var file = new SaveFileDialog();
            file.ShowDialog();
            if (file.FileName != "")
            {
                // The name changes before FileSave runs, so the write goes to the new path. A
                // cancelled dialog keeps the old name.
                FileName = file.FileName;
                OnPropertyChanged("AETitle");
                FileSave();
            }
        }

        /// <summary>
        /// The window-close binding passes the closing event's CancelEventArgs, which lets Exit
        /// keep the window open; the menu command shares the same handler.
        /// </summary>
        public ICommand MainWindowClose => new RelayCommand<CancelEventArgs>(Exit);

        public ICommand MenuExit => new RelayCommand<CancelEventArgs>(Exit); 

        private void Exit(CancelEventArgs e = null)
        {
            // Environment.Exit ends the process at once, including any unpack task still running.
            if (IsComplete) { Environment.Exit(0); return; }

            var exitMessage = MessageBox.Show("The game files are still unpacking. Are you sure you want to quit and cancel?", "Quit?", MessageBoxButton.YesNo);

            if (exitMessage == MessageBoxResult.Yes) Environment.Exit(0);
            else
            {
                // Setting Cancel only has effect when Exit was called from the window's closing
                // event.
                if(e != null) e.Cancel= true;
            }
        }

        public ICommand AddRow => new RelayCommand(PlusRow);

        #endregion

        public CoreClass()
        {
            OnPropertyChanged("AETitle");
            // Path.GetExtension keeps the dot and == is case-sensitive, so ".uasset" or ".umap"
            // must match exactly; "A.UASSET" is not opened.
            if (Args.Length > 1 && (Path.GetExtension(Args[1]) == ".uasset" || Path.GetExtension(Args[1]) == ".umap")) LoadFile(Args[1]);
        }

        public int intoIndex
        {
            get => pasteIndex;
            set
            {
                if (pasteIndex == value) return;
                pasteIndex = value;
                OnPropertyChanged("PasteIt");
                OnPropertyChanged("intoIndex");
            }

        }
        public ICommand PasteIt => new RelayCommand<string>(CopyPaste);

        /// <summary>
        /// Pastes tab-separated clipboard rows starting at intoIndex. Two columns with the header
        /// section selected give header rows; nine columns give stat rows, with column 3 ignored.
        /// overwrite "New" inserts, and any other value replaces rows in place and appends past the
        /// end. Lines are split on '\n' only, so a trailing '\r' stays on each line's last cell.
        /// </summary>
        private void CopyPaste(string overwrite)
        {
            var text = Clipboard.GetText().Split('\n');
            var first = text[0].Split('\t');

            var actualHeading = intoIndex;

            try
            {
                if (first.Length == 2 && SelectedSection.Tag == "Header List")
                {
                    for (var i = 0; i < text.Length; i++)
                    {
                        // Blank lines are skipped but still advance i, so the target row for later
                        // lines stays offset by their position in the clipboard text.
                        if (string.IsNullOrEmpty(text[i])) continue;

                        var cells = text[i].Split('\t');

                        if (overwrite == "New")
                        {
                            ReadFile.HeadArray.Insert(actualHeading + i, new HeaderItem(cells[0], Utils.ParseUInt(cells[1], 0)));
                            continue;
                        }

                        if (actualHeading + i >= ReadFile.HeadArray.Count)
                        {
                            ReadFile.HeadArray.Add(new HeaderItem(cells[0], Utils.ParseUInt(cells[1],0)));
                            continue;
                        }

                        ReadFile.HeadArray[actualHeading + i] = new HeaderItem(cells[0], Utils.ParseUInt(cells[1],0));
                    }
                }
                else if (first.Length == 9)
                {
                    for (var i = 0; i < text.Length; i++)
                    {
                        if (string.IsNullOrEmpty(text[i])) continue;

                        var cells = text[i].Split('\t');

                        if (overwrite == "New")
                        {
                            var newItem = new SaveObject
                            {
                                Index = Utils.ParseInt(cells[0], 0),
                                PropertyName = this.GetHeaderIndex(cells[1]),
                                PropertyType = this.GetHeaderIndex(cells[2]),
                                Value = cells[4],
                                Value2 = cells[5],
                                Value3 = cells[6],
                                Value4 = cells[7],
                                TheType = Utils.ParseInt(cells[8], 0)
                            };
                            SelectedSection.TheStat.Insert(actualHeading + i, newItem);
                            continue;
                        }

                        if (actualHeading + i >= SelectedSection.TheStat.Count)
                        {
                            SelectedSection.TheStat.Add(new SaveObject
                            {
                                Index = Utils.ParseInt(cells[0], 0),
                                PropertyName = this.GetHeaderIndex(cells[1]),
                                PropertyType = this.GetHeaderIndex(cells[2]),
                                Value = cells[4],
                                Value2 = cells[5],
                                Value3 = cells[6],
                                Value4 = cells[7],
                                TheType = Utils.ParseInt(cells[8], 0),
                            });
                            continue;
                        }

                        SelectedSection.TheStat[actualHeading + i] = new SaveObject
                        {
                            Index = Utils.ParseInt(cells[0], 0),
                            PropertyName = this.GetHeaderIndex(cells[1]),
                            PropertyType = this.GetHeaderIndex(cells[2]),
                            Value = cells[4],
                            Value2 = cells[5],
                            Value3 = cells[6],
                            Value4 = cells[7],
                            TheType = Utils.ParseInt(cells[8],0)
                        };
                    }
                }
            }
            catch
            {
                // Any failure inside the loop, such as a short row or a missing selection, stops
                // the paste here. Rows already written stay in place.
                Utils.Bug("An error occured while posting this data");
            }
            // An empty property name tells WPF bindings that every property changed, refreshing
            // all grids.
            OnPropertyChanged("");
        }

        public int RowInsert {
            get => rowInsert;
            set
            {
                if (rowInsert == value) return;
                rowInsert = value;
                OnPropertyChanged("AddRow");
				OnPropertyChanged("RowInsert");
			}
        }

        /// <summary>
        /// Create0 to Create7 hold the AddSub window's inputs, and each raises CreateSub so the
        /// button re-reads its command. Create0 is the insert position; the others fill the new
        /// CoreItem in BuildSub.
        /// </summary>
        public int Create0
        {
            get => create0;
            set
            {
                if (create0 == value) return;
                create0 = value;
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("Create0");
            }
        }
        public int Create1
        {
            get => create1;
            set
            {
                if (create1 == value) return;
                create1 = value;
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("Create1");
            }
        }
        public int Create2
        {
            get => create2;
            set
            {
                if (create2 == value) return;
                create2 = value;
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("Create2");
            }
        }
        public int Create3
        {
            get => create3;
            set
            {
                if (create3 == value) return;
                create3 = value;
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("Create3");
            }
        }
        public int Create4
        {
            get => create4;
            set
            {
                if (create4 == value) return;
                create4 = value;
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("Create4");
            }
        }
        public int Create5
        {
            get => create5;
            set
            {
                if (create5 == value) return;
                create5 = value;
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("Create5");
            }
        }
        public bool Create6
        {
            get => create6;
            set
            {
                if (create6 == value) return;
                create6 = value;
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("Create6");
            }
        }
        public bool Create7
        {
            get => create7;
            set
            {
                if (create7 == value) return;
                create7 = value;
                OnPropertyChanged("CreateSub");
                OnPropertyChanged("Create7");
            }
        }
        public ICommand AddSub => new RelayCommand(NewSub);
        private void NewSub()
        {
            // Opens at most one AddSub window, sharing this object as its DataContext so its
            // fields bind to the Create properties.
            if (!Application.Current.Windows.OfType<AddSub>().Any())
            {
                new AddSub
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = this,
                }.Show();
            }
        }
        public ICommand CreateSub => new RelayCommand(BuildSub);
        private bool create6 = true;
        private bool create7 = false;
        /// <summary>
        /// Inserts the new sub-structure into both the model's TheSubs and the tree's Items at the
        /// same position. Create2 must be a valid HeadArray index because it supplies the tree
        /// label.
        /// </summary>
        private void BuildSub()
        {
            var newSub = new CoreItem
            {
                Index = Create1,
                PropertyName = Create2,
                PropertyType = Create3,
                SubStruct = Create4,
                ArrayType = Create5,
                Terminate = Create6,
                Trail = Create7
            };

            // Clamping writes back through the property, so the window shows the position actually
            // used and Insert appends instead of throwing.
            if (Create0 >= SelectedSection.Base.TheSubs.Count())
            {
                Create0 = SelectedSection.Base.TheSubs.Count();
            }

            SelectedSection.Base.TheSubs.Insert(Create0, newSub);

            SelectedSection.Items.Insert(Create0, new Item
            {
                Base = newSub,
                Tag = ReadFile.HeadArray[Create2].String,
                TheStat = newSub.TheStats
            });
        }

        public ICommand ExpSub => new RelayCommand(ExportSub);
        /// <summary>
        /// Rebuilds the shared FileExport list, then writes the selected sub-structure and all its
        /// descendants as one line per item.
        /// </summary>
        private void ExportSub()
        {
            var saveDialog = new SaveFileDialog();

            saveDialog.ShowDialog();
            if (saveDialog.FileName != "")
            {
                FileExport = new List<string>();
                SubToString(SelectedSection.Base);
                File.WriteAllLines(saveDialog.FileName, FileExport);
            }
        }

        /// <summary>
        /// Static and shared: export fills it before writing, and SubImp fills it before the
        /// ImportSub window's command parses it.
        /// </summary>
        private static List<string> FileExport;
        
        /// <summary>
        /// Writes in pre-order: one line "index;name;type;substruct;arraytype;subCount;statCount",
        /// then one line per stat, then each child's block recursively. AddTheSub reads lines in
        /// the same order, so the two must change together.
        /// </summary>
        private void SubToString(CoreItem thisExport)
        {
            var saveList = thisExport.TheStats;

            var titleIndex = thisExport.PropertyName;
            var propertyIndex =thisExport.PropertyType;
            var subIndex = thisExport.SubStruct;
            var arrayIndex = thisExport.ArrayType;

            string a;
            string b;
            string c;
            string d;
            string e;

            a = "" + thisExport.Index;
            // Header index 0 is written as an empty field, and GetHeaderIndex maps an empty field
            // back to 0, so these four fields round-trip.
            b = titleIndex > 0 ? ReadFile.HeadArray[titleIndex].String : "";
            c = propertyIndex > 0 ? ReadFile.HeadArray[propertyIndex].String : "";
            d = subIndex > 0 ? ReadFile.HeadArray[subIndex].String : "";
            e = arrayIndex > 0 ? ReadFile.HeadArray[arrayIndex].String : "";


            FileExport.Add(String.Join(";", a, b, c, d, e, "" + thisExport.TheSubs.Count(), "" + thisExport.TheStats.Count()));
            
            // Stat lines have nine fields: index, name, type, description, four values and the
            // type number. Unlike the sub fields, index 0 here is written as HeadArray[0]'s text.
            for (int i = 0; i < saveList.Count; i++)
            {
                FileExport.Add(String.Join(";",
                    "" + saveList[i].Index,
                    saveList[i].PropertyName >= 0 ? ReadFile.HeadArray[saveList[i].PropertyName].String : "",
                    saveList[i].PropertyType >= 0 ? ReadFile.HeadArray[saveList[i].PropertyType].String : "",
                    saveList[i].PropertyDesc,
                    saveList[i].Value,
                    saveList[i].Value2,
                    saveList[i].Value3,
                    saveList[i].Value4,
                    "" + saveList[i].TheType
                ));
            }

            for (int i = 0; i < thisExport.TheSubs.Count; i++)
            {
                SubToString(thisExport.TheSubs[i]);
            }
        }

        /// <summary>
        /// Import0 is the insert position among the selected item's subs, Import1 the position
        /// among its stats, and Import2 the index given to the imported sub and its linking stat.
        /// </summary>
        public int Import0
        {
            get => import0;
            set
            {
                if (import0 == value) return;
                import0 = value;
                OnPropertyChanged("ImportSub");
                OnPropertyChanged("Import0");
            }
        }
        public int Import1
        {
            get => import1;
            set
            {
                if (import1 == value) return;
                import1 = value;
                OnPropertyChanged("ImportSub");
                OnPropertyChanged("Import1");
            }
        }
        public int Import2
        {
            get => import2;
            set
            {
                if (import2 == value) return;
                import2 = value;
                OnPropertyChanged("ImportSub");
                OnPropertyChanged("Import2");
            }
        }
        public ICommand ImpSub => new RelayCommand(SubImp);
        /// <summary>
        /// The lines and a fresh CoreImport must be ready before the ImportSub window opens,
        /// because its command reads both.
        /// </summary>
        private void SubImp()
        {
            var openDialog = new OpenFileDialog();

            openDialog.ShowDialog();
            if (openDialog.FileName != "")
            {
                FileExport = File.ReadAllLines(openDialog.FileName).ToList();
                CoreImport = new CoreItem();
                new ImportSub
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = this
                }.Show();
            }
        }

        private static CoreItem CoreImport;

        public ICommand ImportSub => new RelayCommand(SubImport);

        /// <summary>
        /// Closes the import window, parses the file into CoreImport and a matching tree item,
        /// inserts both at Import0, and adds a stat at Import1 that names the new sub. First throws
        /// if no ImportSub window is open.
        /// </summary>
        private void SubImport()
        {
            if (SelectedSection != null && SelectedSection.Base != null)
            {
                Application.Current.Windows.OfType<ImportSub>().First().Close();

                var theData = FileExport[0].Split(new char[] { ';' });
                var newTree = new Item
                {
                    Base = CoreImport,
                    Tag = theData[1],
                    TheStat = CoreImport.TheStats
                };
                var fileline = AddTheSub(newTree, CoreImport, 0);
                // Runs after parsing so that Import2 replaces the index read from the file's first
                // line.
                CoreImport.Index = Import2;

                // Both positions are clamped the same way as in BuildSub, so an oversized value
                // appends.
                if (Import0 >= SelectedSection.Base.TheSubs.Count())
                {
                    Import0 = SelectedSection.Base.TheSubs.Count();
                }

                SelectedSection.Base.TheSubs.Insert(Import0, CoreImport);
                SelectedSection.Items.Insert(Import0, newTree);

                if (Import1 >= SelectedSection.Base.TheStats.Count())
                {
                    Import1 = SelectedSection.Base.TheStats.Count();
                }

                SelectedSection.Base.TheStats.Insert(Import1, new SaveObject
                {
                    Index = Import2,
                    PropertyName = this.GetHeaderIndex(theData[1]),
                    PropertyType = this.GetHeaderIndex(theData[2]),
                });

                // Success means the parser consumed every line. For example, a sub with 2 stats
                // and one child with 1 stat is 1 + 2 + 1 + 1 = 5 lines, and AddTheSub returns 5.
                MessageBox.Show(fileline == FileExport.Count ? "Import Succesful" : "Bad things happened");
            }
        }

        /// <summary>
        /// Recursive parser matching SubToString: it reads one sub line, then statCount stat lines,
        /// then subCount child blocks, and returns the index of the next unread line. Reading past
        /// the last line makes the List indexer throw, which SubImport does not catch.
        /// </summary>
        private int AddTheSub(Item newTree, CoreItem newSub, int fileLine)
        {
            
            if (FileExport[fileLine] != null)
            {
                var subData = FileExport[fileLine].Split(new char[] {';'});
                fileLine++;
                newSub.Index = Convert.ToInt32(subData[0]);
                newSub.PropertyName = this.GetHeaderIndex(subData[1]);
                newSub.PropertyType = this.GetHeaderIndex(subData[2]);
                newSub.SubStruct = this.GetHeaderIndex(subData[3]);
                newSub.ArrayType = this.GetHeaderIndex(subData[4]);

                for (var i = 0; i < Convert.ToInt32(subData[6]); i++)
                {
                    var statData = FileExport[fileLine].Split(new char[] {';'}).ToArray();

                    Utils.Bug(statData[3]);

                    var newObject = new SaveObject
                    {
                        Index = Convert.ToInt32(statData[0]),
                        PropertyName = this.GetHeaderIndex(statData[1]),
                        PropertyType = this.GetHeaderIndex(statData[2]),
                        Value = statData[4],
                        Value2 = statData[5],
                        Value3 = statData[6],
                        Value4 = statData[7],
                        TheType = Convert.ToInt32(statData[8])
                    };
                    newSub.TheStats.Add(newObject);

                    fileLine++;
                }

                // Each child's tree item is labelled from its own first line before recursion
                // fills it. The child CoreItem is added to TheSubs only after its whole block has
                // been read.
                for (var i = 0; i < Convert.ToInt32(subData[5]); i++)
                {
                    var data = FileExport[fileLine].Split(new char[] {';'});
                    var childSub = new CoreItem();
                    var newTree2 = new Item
                    {
                        Base = childSub,
                        Tag = data[1],
                        TheStat = childSub.TheStats
                    };
                    newTree.Items.Add(newTree2);
                    fileLine = AddTheSub(newTree2, childSub, fileLine);
                    newSub.TheSubs.Add(childSub);
                }
            }
            return fileLine;
        }

        /// <summary>
        /// Empty names map to 0. An unknown name is appended to HeadArray with value 0 and its new
        /// index is returned, so pasting and importing can grow the header table. With duplicate
        /// names, the first match wins.
        /// </summary>
        private int GetHeaderIndex(string headerName)
        {
            if (string.IsNullOrEmpty(headerName)) return 0;

            var header = ReadFile.HeadArray.FirstOrDefault(x => x.String == headerName);
            if (header == null)
            {
                ReadFile.HeadArray.Add(new HeaderItem(headerName, 0));
                return ReadFile.HeadArray.Count - 1;
            }

            return ReadFile.HeadArray.IndexOf(header);
        }

        public static string GetHeaderString(int headerInt)
        {
            // -1 means "no header" and yields null; any other value must be a valid HeadArray
            // index.
            return headerInt == -1 ? null : ReadFile.HeadArray[headerInt].String;
        }

        /// <summary>
        /// Adds one blank row to the first visible panel, checked in the order header, string, int,
        /// link, stat. RowInsert 2 with 5 rows inserts at 2, while RowInsert 10 or -1 appends at 5.
        /// </summary>
        private void PlusRow()
        {
            var overwrite = RowInsert < 0 ? -1 : RowInsert;

            if (HeadVis)
            {
                ReadFile.HeadArray.Insert(
                    overwrite < 0 || overwrite >= ReadFile.HeadArray.Count
                        ? ReadFile.HeadArray.Count
                        : overwrite, new HeaderItem(null, 0));
            }
            else if (StringVis)
            {
                ReadFile.StringArray.Insert(
                    overwrite < 0 || overwrite >= ReadFile.StringArray.Count
                        ? ReadFile.StringArray.Count
                        : overwrite, new StringItem(null));
            }
            else if (IntVis)
            {
                ReadFile.IntArray.Insert(
                    overwrite < 0 || overwrite >= ReadFile.IntArray.Count ? ReadFile.IntArray.Count : overwrite,
                    new IntItem(0, 0));
            }
            else if (LinkVis)
            {
                ReadFile.LinkArray.Insert(
                    overwrite < 0 || overwrite >= ReadFile.LinkArray.Count
                        ? ReadFile.LinkArray.Count
                        : overwrite, new LinkedItem(-1, 0, -1, 0, 0, -1, 0));
            }
            else if (ContentVis)
            {
                SelectedSection.TheStat.Insert(
                    overwrite < 0 || overwrite >= SelectedSection.TheStat.Count
                        ? SelectedSection.TheStat.Count
                        : overwrite, new SaveObject
                    {
                        PropertyName = 0,
                        PropertyType = 0
                    });
            }
            OnPropertyChanged("");
        }

        public ICommand TreeControl => new RelayCommand<string>(Tree_Control);
        /// <summary>
        /// The argument chooses both scope and direction. A '_' after the first character means
        /// every top-level section from index 5 on, and the text after it decides the direction:
        /// "All_Exp" expands all. Without '_', IndexOf is -1, Substring(0) is the whole string, and
        /// "Exp" expands only the target. Any other suffix collapses.
        /// </summary>
        private void Tree_Control(string s)
        {
            var expand = s.Substring(s.IndexOf('_') + 1) == "Exp";
            
            if (s.IndexOf('_') > 0)
            {
                // The first five top-level entries are never expanded or collapsed here.
                for (var i = 5; i < SectionList.Count; i++)
                {
                    SectionList[i].IsExpanded = expand;
                    Tree_Control_Iter(SectionList[i].Items, expand);
                }
                OnPropertyChanged("SectionList");
                return;
            }

            // Targets the selected item only if it is not a top-level entry and is already
            // expanded or is being expanded; otherwise SectionList[5] is used. This needs at least
            // six top-level entries.
            var target = SelectedSection != null && SectionList.IndexOf(SelectedSection) < 0 &&
                         (SelectedSection.IsExpanded || expand) ? SelectedSection : SectionList[5];

            target.IsExpanded = expand;
            Tree_Control_Iter(target.Items, expand);

            OnPropertyChanged("SectionList");
        }

        /// <summary>
        /// Depth-first walk that sets every descendant to the same state.
        /// </summary>
        private void Tree_Control_Iter(ObservableCollection<Item> TreeItems, bool expand)
        {
            for (var i = 0; i < TreeItems.Count; i++)
            {
                TreeItems[i].IsExpanded = expand;
                Tree_Control_Iter(TreeItems[i].Items, expand);
            }
        }

        public ICommand AboutInfo => new RelayCommand(InfoAbout);

        private void InfoAbout()
        {
            // Opens the dialog modally, and only when none is already open.
            if (!Application.Current.Windows.OfType<AboutWindow>().Any())
            {
                new AboutWindow 
                { 
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
            }
        }
    }
}
