/*
 * Parses a binary package whose first four bytes must match a fixed signature. A header gives
 * counts and offsets; then a name table, a link table, a category table, per-category integer
 * lists and a string table are read into lists, and each category's byte slice becomes a
 * ContentItem. The lists except ContentArray are static shared state: ContentItem's constructor
 * reads CatArray, LinkArray and HeadArray, so they must be filled before ContentArray is built,
 * and every new ReadFile overwrites them. When a file with the same name and a .uexp extension
 * exists, its bytes are appended after the header values are taken, so category offsets may point
 * into it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace FileParser
{
    public class ReadFile : UpdateClass
    {
        public byte[] Bytes;
        /// <summary>
        /// Length of the main file's bytes when a .uexp companion was appended, which is where the
        /// appended bytes begin; 0 otherwise.
        /// </summary>
        public static int Uexp;
        /// <summary>
        /// Layout selector: 0 by default, 1 when the header size is 185 or g is positive, 2 when
        /// the header size is 193 or 197, the later test winning.
        /// </summary>
        public static int VType;
        /// <summary>
        /// Failure counters are static and reset by every constructor; CatErrCount is raised by
        /// ContentItem whenever a category's reader throws.
        /// </summary>
        public static int FunErrCount;
        public static int CatErrCount;
        public static int ArrayErrCount;
        public static int StructErrCount;
        /// <summary>
        /// Extra header offset: Bytes[20] times 20 when byte 8 is nonzero, else 0; it shifts every
        /// header field read from offset 41 on.
        /// </summary>
        public static int g;
        public static List<HeaderItem> HeadArray { get; set; }
        public static List<LinkedItem> LinkArray { get; set; }
        public static List<CategoryItem> CatArray { get; set; }
        public static List<IntItem> IntArray { get; set; }
        public static List<StringItem> StringArray { get; set; }
        public List<ContentItem> ContentArray { get; set; }
        /// <summary>
        /// Number of bytes between the category table and the integer lists in layout 2, taken as
        /// the int at offset 165 minus the categories end offset.
        /// </summary>
        public int GapSize;
        /// <summary>
        /// Read from the header; it both selects the layout and is the stream offset where the name
        /// table begins.
        /// </summary>
        public static int HeaderSize;

        /// <summary>
        /// Reads the whole file into memory; the name is also used to look for the .uexp companion.
        /// </summary>
        public ReadFile(string fileName) : this(File.ReadAllBytes(fileName), fileName) { }

        public ReadFile(byte[] bytes, string fileName)
        {
            Uexp = 0;
            FunErrCount = 0;
            CatErrCount = 0;
            ArrayErrCount = 0;
            StructErrCount = 0;
            g = 0;
            VType = 0;
            Bytes = bytes;
            // The first four bytes, read little-endian, must equal this signature; otherwise Bytes
            // is set to null and construction stops, leaving ContentArray null and the static
            // lists as an earlier instance left them.
            if (BitConverter.ToInt32(Bytes, 0) != -1641380927)
            {
                Bytes = null;
                return;
            }
            if (Bytes[8] != 0)
            {
                // For example Bytes[20] = 3 gives g = 60, so the name count is read at offset 101
                // instead of 41.
                g = Bytes[20] * 20;
            }
            int name_count = BitConverter.ToInt32(Bytes, 41 + g);
            HeaderSize = BitConverter.ToInt32(Bytes, 45 + g);
            int categories_count = BitConverter.ToInt32(Bytes, 57 + g);
            int links_count = BitConverter.ToInt32(Bytes, 65 + g);
            int categories_end = BitConverter.ToInt32(Bytes, 73 + g);
            int string_count = BitConverter.ToInt32(Bytes, 77 + g);
            // A header size of 185 or any positive g selects layout 1; the check for 193 or 197
            // runs after it and overrides VType with 2.
            if (HeaderSize == 185 || g > 0)
            {
                VType = 1;
            }
            if (HeaderSize == 193 || HeaderSize == 197)
            {
                // Offset 165 is not shifted by g. Example: 5000 there with categories_end 4980
                // gives a 20-byte gap.
                GapSize = BitConverter.ToInt32(Bytes, 165) - categories_end;
                VType = 2;
            }
            if (File.Exists(Path.ChangeExtension(fileName, ".uexp")))
            {
                // Recorded before appending, so it marks where the companion's bytes start in the
                // combined buffer.
                Uexp = Bytes.Length;
                Bytes = Bytes.Concat(File.ReadAllBytes(Path.ChangeExtension(fileName, ".uexp"))).ToArray();
            }
            using (MemoryStream file = new MemoryStream(Bytes))
            {
                using (BinaryReader reader = new BinaryReader(file))
                {
                    // The name table starts right at HeaderSize and every later table is read
                    // sequentially without seeking, so each entry size must match the file exactly
                    // or all following tables shift.
                    reader.BaseStream.Position = HeaderSize;
                    HeadArray = new List<HeaderItem>();
                    for (int i = 0; i < name_count; i++)
                    {
                        // Each name entry is a length-prefixed string followed by a 32-bit code;
                        // C# evaluates arguments left to right, which fixes the read order here
                        // and in every constructor call below.
                        HeadArray.Add(new HeaderItem(reader.ReadLengthPrefixedString(), reader.ReadUInt32()));
                    }
                    LinkArray = new List<LinkedItem>();
                    for (int i = 0; i < links_count; i++)
                    {
                        // Seven 32-bit values, 28 bytes per link; the constructor stores them as
                        // Base, B, Class, D, Link, Connection, Numeric, which differs from the
                        // property declaration order.
                        LinkArray.Add(new LinkedItem(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(),
                            reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
                    }
                    CatArray = new List<CategoryItem>();
                    // Tests the same condition as the VType 1 assignment rather than VType, so
                    // with g positive and a header size of 193 or 197 the short entries are read
                    // while VType is 2.
                    if (HeaderSize == 185 || g > 0)
                    {
                        for (int i = 0; i < categories_count; i++)
                        {
                            // Type and the field after it are read as 16-bit values and widened to
                            // int.
                            CatArray.Add(new CategoryItem(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(),
                                reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(),
                                reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < categories_count; i++)
                        {
                            // Six 32-bit values, two 16-bit values (Type, then Unknown1), then
                            // nineteen more 32-bit values ending with K through Z.
                            CatArray.Add(new CategoryItem(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(),
                                reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(),
                                reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(),
                                reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
                        }
                    }
                    if (VType == 2)
                    {
                        bool shown = false;
                        // The whole gap is consumed even after a nonzero byte is found, so the
                        // reader ends past it; the message box appears at most once per file.
                        for (int i = 0; i < GapSize; i++)
                        {
                            if (reader.ReadByte() != 0 && !shown)
                            {
                                shown = true;
                                MessageBox.Show("This file has content that Alex Example would like to see. Please inform him");
                            }
                        }
                    }
                    IntArray = new List<IntItem>();
                    if (VType == 2)
                    {
                        // Layout 2 has one extra 32-bit value before the lists; it is read and
                        // discarded.
                        reader.ReadInt32();
                    }
                    for (int i = 0; i < categories_count; i++)
                    {
                        if (VType == 1)
                        {
                            // Layout 1 prefixes each category's list with its own count.
                            int length = reader.ReadInt32();
                            for (int j = 0; j < length; j++)
                            {
                                // Category numbers stored in IntItem are 1-based: values of the
                                // first category get 1.
                                IntArray.Add(new IntItem(i + 1, reader.ReadInt32()));
                            }
                        }
                        else
                        {
                            // Other layouts take the count from the category entry: W = 1, X = 2,
                            // Y = 0, Z = 3 means six values. Y and Z are only set by the wider
                            // constructor.
                            int length = CatArray[i].W + CatArray[i].X + CatArray[i].Y + CatArray[i].Z;
                            for (int j = 0; j < length; j++)
                            {
                                IntArray.Add(new IntItem(i + 1, reader.ReadInt32()));
                            }
                        }
                    }
                    StringArray = new List<StringItem>();
                    for (int i = 0; i < string_count; i++)
                    {
                        // The string table follows the integer lists directly, one length-prefixed
                        // string per entry.
                        StringArray.Add(new StringItem(reader.ReadLengthPrefixedString()));
                    }
                }
            }
            ContentArray = new List<ContentItem>();
            for (int i = 0; i < categories_count; i++)
            {
                // Written as Start <= Bytes.Length - Length so adding Start and Length cannot
                // overflow; Bytes here includes any appended .uexp data. Example: a 1000-byte
                // buffer with Start 900 and Length 200 fails (900 > 800) and yields an empty
                // slice.
                bool inRange = CatArray[i].Start >= 0 && CatArray[i].Length >= 0 && CatArray[i].Start <= Bytes.Length - CatArray[i].Length;
                byte[] newArray = new byte[inRange ? CatArray[i].Length : 0];
                if (inRange)
                {
                    Buffer.BlockCopy(Bytes, CatArray[i].Start, newArray, 0, newArray.Length);
                }
                // Passes the index so ContentItem can look the entry up in the static CatArray,
                // which relies on CatArray, LinkArray and HeadArray being filled above.
                ContentArray.Add(new ContentItem(newArray, CatArray[i].Type, i));
            }
            // Each report runs only when Utils.feedback is true and its counter, reset at the
            // start of this constructor, is nonzero.
            if (Utils.feedback && FunErrCount > 0)
            {
                MessageBox.Show(string.Format("{0} functions failed to read to the end!", FunErrCount));
            }
            if (Utils.feedback && CatErrCount > 0)
            {
                MessageBox.Show(string.Format("{0} of {1} categories failed to load!", CatErrCount, categories_count));
            }
            if (Utils.feedback && StructErrCount > 0)
            {
                MessageBox.Show(string.Format("{0} Structures failed to read to the end!", StructErrCount));
            }
            if (Utils.feedback && ArrayErrCount > 0)
            {
                MessageBox.Show(string.Format("{0} Arrays failed to load!", ArrayErrCount));
            }
        }
    }
    /// <summary>
    /// One name-table entry: the string and the 32-bit value read after it.
    /// </summary>
    public class HeaderItem
    {
        public string String { get; set; }
        public uint Code { get; set; }
        public HeaderItem(string text, uint code)
        {
            String = text;
            Code = code;
        }
    }
    public class LinkedItem
    {
        public int Base { get; set; }
        public int Class { get; set; }
        public int Link { get; set; }
        public int Connection { get; set; }
        public int Numeric { get; set; }
        public int B { get; set; }
        public int D { get; set; }
        public LinkedItem(int a, int b, int c, int d, int e, int f, int g)
        {
            Base = a;
            B = b;
            Class = c;
            D = d;
            Link = e;
            Connection = f;
            Numeric = g;
        }
    }
    public class CategoryItem
    {
        public int Neg1 { get; set; }
        public int Neg2 { get; set; }
        public int Neg3 { get; set; }
        public int Pos1 { get; set; }
        public int Pos2 { get; set; }
        public int Pos3 { get; set; }
        public int Type { get; set; }
        public int Unknown1 { get; set; }
        public int Unknown2 { get; set; }
        public int Unknown3 { get; set; }
        public int Length { get; set; }
        public int Start { get; set; }
        public int K { get; set; }
        public int L { get; set; }
        public int M { get; set; }
        public int N { get; set; }
        public int O { get; set; }
        public int P { get; set; }
        public int Q { get; set; }
        public int R { get; set; }
        public int S { get; set; }
        public int T { get; set; }
        public int U { get; set; }
        public int V { get; set; }
        public int W { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int Negative { get; set; }
        // The 72-byte entry of VType 1.
        public CategoryItem(int neg1, int neg2, int pos1, int pos2, int unknown1, int type, int unknown2, int length, int start,
            int q, int r, int s, int t, int u, int v, int w, int x, int negative, int unknown3)
        {
            Neg1 = neg1;
            Neg2 = neg2;
            Pos1 = pos1;
            Pos2 = pos2;
            Unknown1 = unknown1;
            Type = type;
            Unknown2 = unknown2;
            Length = length;
            Start = start;
            Q = q;
            R = r;
            S = s;
            T = t;
            U = u;
            V = v;
            W = w;
            X = x;
            Negative = negative;
            Unknown3 = unknown3;
        }
        // The 104-byte entry of the other layout.
        public CategoryItem(int neg1, int neg2, int neg3, int pos1, int pos2, int pos3, int type, int unknown1, int length, int unknown2,
            int start, int k, int l, int m, int n, int o, int p, int q, int r, int s, int t, int u, int v, int w, int x, int y, int z)
        {
            Neg1 = neg1;
            Neg2 = neg2;
            Neg3 = neg3;
            Pos1 = pos1;
            Pos2 = pos2;
            Pos3 = pos3;
            Type = type;
            Unknown1 = unknown1;
            Length = length;
            Unknown2 = unknown2;
            Start = start;
            K = k;
            L = l;
            M = m;
            N = n;
            O = o;
            P = p;
            Q = q;
            R = r;
            S = s;
            T = t;
            U = u;
            V = v;
            W = w;
            X = x;
            Y = y;
            Z = z;
        }
    }
    /// <summary>
    /// One value from a category's integer list, tagged with the 1-based number of its category.
    /// </summary>
    public class IntItem
    {
        public int Category { get; set; }
        public int Index { get; set; }
        public IntItem(int category, int index)
        {
            Category = category;
            Index = index;
        }
    }
    public class StringItem
    {
        public string String { get; set; }
        public StringItem(string text)
        {
            String = text;
        }
    }
    /// <summary>
    /// Decodes one category's byte slice into TheSubs, choosing the item reader by the category
    /// type and by the name reached through the link table.
    /// </summary>
    public class ContentItem
    {
        public List<CoreItem> TheSubs { get; set; }
        public byte[] Bytes { get; set; }
        public int CatType { get; set; }
        public string CatName { get; set; }
        public ContentItem(byte[] bytes, int catType, int i)
        {
            TheSubs = new List<CoreItem>();
            Bytes = bytes;
            CatType = catType;
            // Neg1 encodes a link index as a negative number: Neg1 = -3 gives link 2. A zero or
            // positive Neg1 fails the check below and gives no name.
            int link = ReadFile.CatArray[i].Neg1 * -1 - 1;
            bool linked = ReadFile.CatArray[i].Neg1 < 0 && link >= 0 && link < ReadFile.LinkArray.Count
                && ReadFile.LinkArray[link].Connection >= 0 && ReadFile.LinkArray[link].Connection < ReadFile.HeadArray.Count;
            // Without a valid link the name index falls back to the position of "None" in the name
            // table, or -1 from FindIndex when it is absent, and CatName stays empty.
            int catNameIndex = linked ? ReadFile.LinkArray[link].Connection : ReadFile.HeadArray.FindIndex(x => x.String == "None");
            CatName = linked ? ReadFile.HeadArray[ReadFile.LinkArray[link].Connection].String : "";
            using (MemoryStream file = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(file))
                {
                    switch (catType)
                    {
                        // Type 1 entries named Function become a FunctionItem; any other type 1
                        // entry is read as a VariableItem.
                        case 1:
                            if (CatName == "Function")
                            {
                                // Any exception from an item reader is swallowed and counted in
                                // CatErrCount, leaving TheSubs with whatever was added before the
                                // throw.
                                try
                                {
                                    TheSubs.Add(new FunctionItem(0, reader, bytes.Length, catNameIndex));
                                }
                                catch
                                {
                                    ReadFile.CatErrCount++;
                                }
                                break;
                            }
                            try
                            {
                                TheSubs.Add(new VariableItem(0, reader, bytes.Length, catNameIndex));
                            }
                            catch
                            {
                                ReadFile.CatErrCount++;
                            }
                            break;
                        case 9:
                            try
                            {
                                TheSubs.Add(new StructItem(0, reader, bytes.Length, catNameIndex, catNameIndex, -1));
                                if (CatName.Contains("BlueprintGeneratedClass"))
                                {
                                    // Bytes is replaced by everything after the struct, then the
                                    // position is restored so BlueprintItem reads those same bytes
                                    // again.
                                    long prev_pos = reader.BaseStream.Position;
                                    Bytes = reader.ReadBytes(bytes.Length - (int)prev_pos);
                                    reader.BaseStream.Position = prev_pos;
                                    TheSubs.Add(new BlueprintItem(0, reader, bytes.Length, catNameIndex));
                                }
                            }
                            catch
                            {
                                ReadFile.CatErrCount++;
                            }
                            break;
                        case 11:
                            try
                            {
                                // The table reader gets the index of "DataTable" in the name
                                // table, or -1 when it is absent.
                                TheSubs.Add(new TableItem(0, reader, bytes.Length, ReadFile.HeadArray.FindIndex(x => x.String == "DataTable")));
                                // When the table's PropertyName equals the index of "None", the
                                // table is discarded, the stream moves back 4 bytes and the same
                                // data is read as a struct; Bytes then keeps only the unread tail.
                                if (TheSubs.Last().PropertyName == ReadFile.HeadArray.FindIndex(x => x.String == "None"))
                                {
                                    TheSubs.RemoveAt(TheSubs.Count - 1);
                                    reader.BaseStream.Position = reader.BaseStream.Position - 4;
                                    TheSubs.Add(new StructItem(0, reader, bytes.Length, catNameIndex, catNameIndex, -1));
                                    Bytes = reader.ReadBytes(bytes.Length - (int)reader.BaseStream.Position);
                                }
                            }
                            catch
                            {
                                ReadFile.CatErrCount++;
                            }
                            break;
                        default:
                            try
                            {
                                TheSubs.Add(new StructItem(0, reader, bytes.Length, catNameIndex, catNameIndex, -1));
                                // A CoreItem with Index -1 is appended as a marker only when more
                                // than 4 bytes remain after the struct.
                                if (bytes.Length - reader.BaseStream.Position > 4)
                                {
                                    CoreItem WS = new CoreItem
                                    {
                                        Index = -1
                                    };
                                    TheSubs.Add(WS);
                                }
                                // Bytes becomes the unread tail while the bytes parameter still
                                // holds the full slice; for type 1 entries Bytes keeps the whole
                                // slice.
                                Bytes = reader.ReadBytes(bytes.Length - (int)reader.BaseStream.Position);
                            }
                            catch
                            {
                                ReadFile.CatErrCount++;
                            }
                            break;
                    }
                }
            }
        }
    }
}
