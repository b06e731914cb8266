/*
 * Rebuilds a binary file from parsed data by serializing the name, link, index, string and
 * category tables held in static ReadFile members, plus the content blocks of the given FileData,
 * into separate byte lists. The order of building matters: category entries need every rebuilt
 * content block's length, and the header needs every section's length. The original header bytes
 * are then copied and patched with new section offsets and counts. The result is written to disk,
 * either as one file or as a header file plus a ".uexp" content file, or kept in memory in Bytes.
 * ReadFile.VType, HeaderSize, g and Uexp choose the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;

namespace FileParser
{
    /// <summary>
    /// All work happens in the constructor: building an instance serializes the data at once.
    /// </summary>
    public class BuildFile
    {
        /// <summary>
        /// Assigned only when the constructor runs with save set to false; after a saving run it
        /// stays null.
        /// </summary>
        public List<Byte> Bytes;

        /// <summary>
        /// FileData supplies the content blocks, GapSize and the original header bytes, while the
        /// tables, version and header size come from static ReadFile members, so both must describe
        /// the same file. filePath is only used when save is true.
        /// </summary>
        public BuildFile(ReadFile FileData, string filePath, bool save = true)
        {
            List<Byte> FNameArray = new List<byte>();
            #region FName
            // Each name entry is a length prefix, the ASCII text, a zero terminator and the hash
            // of the text.
            for (int i = 0; i < ReadFile.HeadArray.Count; i++)
            {
                HeaderItem item = ReadFile.HeadArray[i];
                // The prefix counts the terminator: "Foo" gives 4, then the 3 text bytes, then 0.
                FNameArray.AddRange(BitConverter.GetBytes(item.String.Length + 1));
                FNameArray.AddRange(System.Text.Encoding.ASCII.GetBytes(item.String));
                FNameArray.Add(0);
                FNameArray.AddRange(BitConverter.GetBytes(CRCGenerator.GenerateHash(item.String)));
            }
            #endregion
            List<Byte> LinkArray = new List<byte>();
            #region LinkArray
            for (int i = 0; i < ReadFile.LinkArray.Count; i++)
            {
                // Seven fields per link, each in BitConverter's machine byte order; their widths
                // follow the fields' own types.
                LinkArray.AddRange(BitConverter.GetBytes(ReadFile.LinkArray[i].Base));
                LinkArray.AddRange(BitConverter.GetBytes(ReadFile.LinkArray[i].B));
                LinkArray.AddRange(BitConverter.GetBytes(ReadFile.LinkArray[i].Class));
                LinkArray.AddRange(BitConverter.GetBytes(ReadFile.LinkArray[i].D));
                LinkArray.AddRange(BitConverter.GetBytes(ReadFile.LinkArray[i].Link));
                LinkArray.AddRange(BitConverter.GetBytes(ReadFile.LinkArray[i].Connection));
                LinkArray.AddRange(BitConverter.GetBytes(ReadFile.LinkArray[i].Numeric));
            }
            #endregion
            List<Byte> IntArray = new List<byte>();
            #region IntArray
            // VType 1 groups the indices by category: for each category a count, then that many
            // indices.
            if (ReadFile.VType == 1)
            {
                int ValStart = 0;
                int ValEnd = 0;
                // Entries are taken consecutively from IntArray, so it must already be ordered by
                // category. Entries whose Category falls outside 1..CatArray.Count are not
                // written.
                for (int i = 0; i < ReadFile.CatArray.Count; i++)
                {
                    // Example: categories 1,1,2 in IntArray with two categories give 2, idx0,
                    // idx1, then 1, idx2.
                    int t = ReadFile.IntArray.FindAll(x => x.Category == i + 1).Count;
                    IntArray.AddRange(BitConverter.GetBytes(t));
                    ValEnd += t;
                    while (ValStart < ValEnd)
                    {
                        IntArray.AddRange(BitConverter.GetBytes(ReadFile.IntArray[ValStart].Index));
                        ValStart++;
                    }
                }
            }
            else
            {
                // Other versions write the bare indices with no per-category counts.
                for (int i = 0; i < ReadFile.IntArray.Count; i++)
                {
                    IntArray.AddRange(BitConverter.GetBytes(ReadFile.IntArray[i].Index));
                }
            }
            #endregion
            List<Byte> StringArray = new List<byte>();
            #region Stringarray
            for (int i = 0; i < ReadFile.StringArray.Count; i++)
            {
                StringItem item = ReadFile.StringArray[i];
                // Same layout as a name entry, without the hash.
                StringArray.AddRange(BitConverter.GetBytes(item.String.Length + 1));
                StringArray.AddRange(System.Text.Encoding.ASCII.GetBytes(item.String));
                StringArray.Add(0);
            }
            #endregion

            #region Catcontents
            List<List<Byte>> ContentArray = new List<List<byte>>();
            for (int i = 0; i < FileData.ContentArray.Count; i++)
            {
                var item = FileData.ContentArray[i];
                List<Byte> temp = new List<byte>();
                // An entry with no parsed subs is written back from its original bytes.
                if (item.TheSubs.Count > 0)
                {
                    // Type 1 keeps its original bytes. Type 11 is replaced entirely by the table
                    // output. Type 9 writes the struct output and appends the original bytes only
                    // for names containing "BlueprintGeneratedClass". Every other type writes the
                    // struct output followed by the original bytes.
                    switch (item.CatType)
                    {
                        case 1:
                            temp.AddRange(item.Bytes);
                            break;
                        case 9:
                            temp.AddRange(Reverse.StructOutput(item.TheSubs[0], ReadFile.HeadArray));
                            if (item.CatName.Contains("BlueprintGeneratedClass"))
                                temp.AddRange(item.Bytes);
                            break;
                        case 11:
                            temp.AddRange(Reverse.TableOutput(item.TheSubs[0], ReadFile.HeadArray));
                            break;
                        default:
                            temp.AddRange(Reverse.StructOutput(item.TheSubs[0], ReadFile.HeadArray));
                            temp.AddRange(item.Bytes);
                            break;
                    }
                }
                else
                    temp.AddRange(item.Bytes);
                // ContentArray is indexed in step with ReadFile.CatArray below, so
                // FileData.ContentArray needs at least one entry per category.
                ContentArray.Add(temp);
            }
            #endregion
            List<Byte> CatArray = new List<byte>();
            #region CatArray
            // contentOffset is the file offset of the first content block. It is the header plus
            // the 4 zero bytes, every table and the gap, with 72 or 104 bytes per category entry.
            // Those per-entry sizes must match the fields the loop below writes for each version.
            int contentOffset = ReadFile.HeaderSize + 4 + FNameArray.Count + LinkArray.Count + FileData.GapSize + IntArray.Count + StringArray.Count + ReadFile.CatArray.Count * (ReadFile.VType == 1 ? 72 : 104);
            // Offsets are computed the same way whether or not the content later goes to the
            // ".uexp" file.
            for (int i = 0; i < ReadFile.CatArray.Count; i++)
            {
                var item = ReadFile.CatArray[i];
                if (ReadFile.VType == 1)
                {
                    CatArray.AddRange(BitConverter.GetBytes(item.Neg1));
                    CatArray.AddRange(BitConverter.GetBytes(item.Neg2));
                    CatArray.AddRange(BitConverter.GetBytes(item.Pos1));
                    CatArray.AddRange(BitConverter.GetBytes(item.Pos2));
                    CatArray.AddRange(BitConverter.GetBytes(item.Unknown1));
                    CatArray.AddRange(BitConverter.GetBytes((Int16)item.Type));
                    CatArray.AddRange(BitConverter.GetBytes((Int16)item.Unknown2));
                    // The stored size is the length of the rebuilt block, not of the block that
                    // was read.
                    CatArray.AddRange(BitConverter.GetBytes(ContentArray[i].Count));
                    CatArray.AddRange(BitConverter.GetBytes(contentOffset));
                }
                else
                {
                    CatArray.AddRange(BitConverter.GetBytes(item.Neg1));
                    CatArray.AddRange(BitConverter.GetBytes(item.Neg2));
                    CatArray.AddRange(BitConverter.GetBytes(item.Neg3));
                    CatArray.AddRange(BitConverter.GetBytes(item.Pos1));
                    CatArray.AddRange(BitConverter.GetBytes(item.Pos2));
                    CatArray.AddRange(BitConverter.GetBytes(item.Pos3));
                    CatArray.AddRange(BitConverter.GetBytes((Int16)item.Type));
                    CatArray.AddRange(BitConverter.GetBytes((Int16)item.Unknown1));
                    CatArray.AddRange(BitConverter.GetBytes(ContentArray[i].Count));
                    CatArray.AddRange(BitConverter.GetBytes(item.Unknown2));
                    CatArray.AddRange(BitConverter.GetBytes(contentOffset));
                    CatArray.AddRange(BitConverter.GetBytes(item.K));
                    CatArray.AddRange(BitConverter.GetBytes(item.L));
                    CatArray.AddRange(BitConverter.GetBytes(item.M));
                    CatArray.AddRange(BitConverter.GetBytes(item.N));
                    CatArray.AddRange(BitConverter.GetBytes(item.O));
                    CatArray.AddRange(BitConverter.GetBytes(item.P));
                }
                // These eight fields are written for both versions; only the last two differ.
                CatArray.AddRange(BitConverter.GetBytes(item.Q));
                CatArray.AddRange(BitConverter.GetBytes(item.R));
                CatArray.AddRange(BitConverter.GetBytes(item.S));
                CatArray.AddRange(BitConverter.GetBytes(item.T));
                CatArray.AddRange(BitConverter.GetBytes(item.U));
                CatArray.AddRange(BitConverter.GetBytes(item.V));
                CatArray.AddRange(BitConverter.GetBytes(item.W));
                CatArray.AddRange(BitConverter.GetBytes(item.X));
                if (ReadFile.VType == 1)
                {
                    CatArray.AddRange(BitConverter.GetBytes(item.Negative));
                    CatArray.AddRange(BitConverter.GetBytes(item.Unknown3));                    
                }
                else
                {
                    CatArray.AddRange(BitConverter.GetBytes(item.Y));
                    CatArray.AddRange(BitConverter.GetBytes(item.Z));
                }
                // Blocks sit back to back in category order: with contentOffset 5000 and a first
                // block of 120 bytes, the second entry gets 5120.
                contentOffset += ContentArray[i].Count;
            }
            #endregion

            byte[] Header = null;
            // A 185-byte header uses the positions as written. Any other size with g above zero
            // shifts every position by g; for example, g = 8 moves the names-end field from 69 to
            // 77. If HeaderSize is 185, g is ignored.
            if (ReadFile.HeaderSize == 185 || ReadFile.g > 0)
            {
                int shift = (ReadFile.HeaderSize == 185 ? 0 : ReadFile.g);
                Header = new byte[ReadFile.HeaderSize];
                // Starting from the original header keeps every byte that is not patched below.
                Buffer.BlockCopy(FileData.Bytes, 0, Header, 0, ReadFile.HeaderSize);
                int offset = ReadFile.HeaderSize;
                // offset runs on: each += leaves the end of one section, which is
                // where the next one starts. The statements must follow the write order: names,
                // links, categories, indices, strings.
                Buffer.BlockCopy(BitConverter.GetBytes(offset += FNameArray.Count), 0, Header, 69 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(offset += LinkArray.Count), 0, Header, 61 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(offset += CatArray.Count), 0, Header, 73 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(offset += IntArray.Count), 0, Header, 81 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(offset += StringArray.Count), 0, Header, 165 + shift, 4);
                // The +4 accounts for the four zero bytes written after the strings in VType 1, so
                // position 24 gets where content begins in that layout.
                Buffer.BlockCopy(BitConverter.GetBytes(offset + 4), 0, Header, 24 + shift, 4);
                for (int i = 0; i < ContentArray.Count; i++)
                {
                    offset += ContentArray[i].Count;
                }
                // After adding every content block, offset + 4 is where the trailing marker starts
                // in the VType 1 single-file layout.
                Buffer.BlockCopy(BitConverter.GetBytes(offset + 4), 0, Header, 169 + shift, 4);

                // Name and category counts are each written to two positions.
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.HeadArray.Count), 0, Header, 41 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.CatArray.Count), 0, Header, 57 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.LinkArray.Count), 0, Header, 65 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.StringArray.Count), 0, Header, 77 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.CatArray.Count), 0, Header, 109 + shift, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.HeadArray.Count), 0, Header, 113 + shift, 4);
            }
            else if (ReadFile.HeaderSize == 193)
            {
                // The 193-byte header uses unshifted positions. Here GapSize is added after the
                // categories, position 165 gets that offset, and the string end is not stored on
                // its own.
                Header = new byte[ReadFile.HeaderSize];
                Buffer.BlockCopy(FileData.Bytes, 0, Header, 0, ReadFile.HeaderSize);
                int offset = ReadFile.HeaderSize;
                offset += FNameArray.Count;
                Buffer.BlockCopy(BitConverter.GetBytes(offset), 0, Header, 69, 4);
                offset += LinkArray.Count;
                Buffer.BlockCopy(BitConverter.GetBytes(offset), 0, Header, 61, 4);
                offset += CatArray.Count;
                Buffer.BlockCopy(BitConverter.GetBytes(offset), 0, Header, 73, 4);
                offset += FileData.GapSize;
                Buffer.BlockCopy(BitConverter.GetBytes(offset), 0, Header, 165, 4);
                offset += IntArray.Count;
                offset += StringArray.Count;
                // Position 24 gets the end of the strings plus 4, and position 169 then gets the
                // end of all content plus 4.
                Buffer.BlockCopy(BitConverter.GetBytes(offset + 4), 0, Header, 24, 4);
                for (int i = 0; i < ContentArray.Count; i++)
                {
                    offset += ContentArray[i].Count;
                }
                Buffer.BlockCopy(BitConverter.GetBytes(offset + 4), 0, Header, 169, 4);

                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.HeadArray.Count), 0, Header, 41, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.CatArray.Count), 0, Header, 57, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.LinkArray.Count), 0, Header, 65, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.StringArray.Count), 0, Header, 77, 4);
                // The second category and name count positions sit 4 bytes later than in the other
                // branch.
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.CatArray.Count), 0, Header, 113, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ReadFile.HeadArray.Count), 0, Header, 117, 4);
            }
            else
                throw new InvalidDataException("Incompatable header size");
            // filePath must contain a backslash: with none, LastIndexOf returns -1 and Remove
            // throws.
            if (save)
            {
                if (!Directory.Exists(filePath.Remove(filePath.LastIndexOf('\\'))))
                    Directory.CreateDirectory(filePath.Remove(filePath.LastIndexOf('\\')));                
                // FileMode.Create truncates any existing file of that name.
                using (BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create)))
                {
                    writer.Write(Header);
                    writer.Write(FNameArray.ToArray());
                    writer.Write(LinkArray.ToArray());
                    writer.Write(CatArray.ToArray());
                    // VType 2 puts a zero-filled gap plus 4 more zero bytes between the categories
                    // and the indices.
                    if (ReadFile.VType == 2)
                        writer.Write(new byte[FileData.GapSize + 4]);
                    writer.Write(IntArray.ToArray());
                    writer.Write(StringArray.ToArray());
                    // With Uexp 0 the content goes in the same file and ends with the fixed marker
                    // value. VType 1 puts 4 zero bytes before it; in VType 2 those are the 4 bytes
                    // after the gap.
                    if (ReadFile.Uexp == 0)
                    {
                        if (ReadFile.VType == 1)
                            writer.Write(new byte[4]);
                        for (int i = 0; i < ContentArray.Count; i++)
                        {
                            writer.Write(ContentArray[i].ToArray());
                        }
                        // The marker is written as a 4-byte int.
                        writer.Write(BitConverter.GetBytes(-1641380927));
                    }
                }
                // The first writer is closed before the companion file is opened.
                if (ReadFile.Uexp != 0)
                {
                    // The companion file is filePath with the extension ".uexp". It holds only the
                    // content blocks and the marker.
                    using (BinaryWriter writer = new BinaryWriter(File.Open(Path.ChangeExtension(filePath, ".uexp"), FileMode.Create)))
                    {
                        for (int i = 0; i < ContentArray.Count; i++)
                        {
                            writer.Write(ContentArray[i].ToArray());
                        }
                        writer.Write(BitConverter.GetBytes(-1641380927));
                    }
                }
            }
            else
            {
                // The in-memory form always uses the single-file layout, whatever Uexp is, with the
                // gap and the 4 zero bytes where the saved file has them.
                Bytes = new List<byte>();
                Bytes.AddRange(Header);
                Bytes.AddRange(FNameArray.ToArray());
                Bytes.AddRange(LinkArray.ToArray());
                Bytes.AddRange(CatArray.ToArray());
                if (ReadFile.VType == 2)
                    Bytes.AddRange(new byte[FileData.GapSize + 4]);
                Bytes.AddRange(IntArray.ToArray());
                Bytes.AddRange(StringArray.ToArray());
                if (ReadFile.VType == 1)
                    Bytes.AddRange(new byte[4]);
                for (int i = 0; i < ContentArray.Count; i++)
                {
                    Bytes.AddRange(ContentArray[i].ToArray());
                }
                Bytes.AddRange(BitConverter.GetBytes(-1641380927));
            }
        }
    }    
}
