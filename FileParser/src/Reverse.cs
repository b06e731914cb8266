/*
 * Turns a parsed tree of CoreItem nodes back into a flat little list of bytes, one node at a time,
 * by rebuilding each property's header and payload. TableOutput is the entry point: it adds row
 * framing for a "Single" TableItem and otherwise hands the node straight to StructOutput.
 * StructOutput walks a node's SaveObject entries in order, and it recurses into itself and into
 * ArrayOutput whenever an entry owns child nodes. Names are written as indexes into a header list,
 * looked up either in the HeaderList argument or in the static ReadFile.HeadArray. Every size
 * field is computed after the child bytes it measures have been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FileParser
{
    /// <summary>
    /// Stateless static writers. They only read from the tree and the header lists, and each call
    /// returns a new list, so callers can concatenate the results freely.
    /// </summary>
    class Reverse
    {
        //Table Output (DT)
        public static List<Byte> TableOutput(CoreItem theSubs, List<HeaderItem> HeaderList)
        {
            // The caller owns the returned list. It is empty for a TableItem whose TableType
            // matches no case.
            List<Byte> TheFinalBytes = new List<byte>();
            // Only TableItem nodes get table framing. Any other CoreItem is serialized exactly as
            // StructOutput would write it.
            if (theSubs is TableItem)
            {
                TableItem TheTable = theSubs as TableItem;
                // The case match is on the exact, case-sensitive TableType string.
                switch (TheTable.TableType)
                {
                    case "Composite":
                        break;
                    case "Single":
                        // List.FindIndex returns -1 when no header has that string, so a missing
                        // name is written as the four bytes of -1 instead of raising an error.
                        TheFinalBytes.AddRange(BitConverter.GetBytes(ReadFile.HeadArray.FindIndex( x => x.String == "RowStruct")));
                        TheFinalBytes.AddRange(new byte[4]);
                        TheFinalBytes.AddRange(BitConverter.GetBytes(ReadFile.HeadArray.FindIndex(x => x.String == "ObjectProperty")));
                        TheFinalBytes.AddRange(new byte[4]);
                        TheFinalBytes.AddRange(BitConverter.GetBytes(4));
                        TheFinalBytes.AddRange(new byte[5]);
                        TheFinalBytes.AddRange(BitConverter.GetBytes(TheTable.RowStruct));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(ReadFile.HeadArray.FindIndex(x => x.String == "None")));
                        TheFinalBytes.AddRange(new byte[8]);
                        // The row count comes first, and then one row per child. The loop indexes
                        // TheStats[i] up to TheSubs.Count, so TheStats must have at least as many
                        // entries as TheSubs.
                        TheFinalBytes.AddRange(BitConverter.GetBytes(TheTable.TheSubs.Count()));
                        for (int i = 0; i < TheTable.TheSubs.Count; i++)
                        {
                            // Each row is its name index, then Value parsed as Int32
                            // (Convert.ToInt32 throws on non-numeric text), then the row's struct
                            // body.
                            TheFinalBytes.AddRange(BitConverter.GetBytes(TheTable.TheStats[i].PropertyName));
                            TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheTable.TheStats[i].Value)));
                            TheFinalBytes.AddRange(StructOutput(TheTable.TheSubs[i], HeaderList));
                        }
                        break;
                }
            }
            else
            {
                // This replaces the empty list rather than appending to it, so nothing written
                // earlier is lost.
                TheFinalBytes = StructOutput(theSubs, HeaderList);
            }

            return TheFinalBytes;
        }
        //Struct Output (DTC)
        public static List<Byte> StructOutput(CoreItem theSubs, List<HeaderItem> HeaderList)
        {
            // Each entry in theSubs.TheStats adds its bytes in list order. Entries are never
            // sorted, so the tree order is the output order.
            List<Byte> TheFinalBytes = new List<byte>();
            for (int i = 0; i < theSubs.TheStats.Count(); i++)
            {
                SaveObject TheStats = theSubs.TheStats[i];
                // The child node is matched by Index. List.Find returns null when no child
                // matches, which only matters for the ArrayProperty, MapProperty and
                // StructProperty branches, because they dereference it.
                CoreItem TheSubs = theSubs.TheSubs.Find(y => y.Index == theSubs.TheStats[i].Index);
                // This switch uses the node's SubStruct name, not the entry's type, so it takes
                // the same branch for every entry of the node. For example, a node whose SubStruct
                // names "Vector" writes each entry as a bare 12-byte float triple with no property
                // header.
                switch (HeaderList[theSubs.SubStruct].String)
                {
                    case "Color":
                        // Convert.ToByte on text accepts only 0–255 and throws OverflowException
                        // outside that range.
                        TheFinalBytes.Add(Convert.ToByte(TheStats.Value));
                        TheFinalBytes.Add(Convert.ToByte(TheStats.Value2));
                        TheFinalBytes.Add(Convert.ToByte(TheStats.Value3));
                        TheFinalBytes.Add(Convert.ToByte(TheStats.Value4));
                        break;
                    case "RichCurveKey":
                        string[] TanSplit;
                        // Value3 must hold at least four '='-separated numbers. For example,
                        // "0=0=1=1" yields the floats 0, 0, 1, 1, and fewer parts throw
                        // IndexOutOfRangeException. The bytes from Value4's hex text go first,
                        // then six 4-byte floats.
                        TanSplit = TheStats.Value3.Split('=');
                        TheFinalBytes.AddRange(Utils.HexToByteArray(TheStats.Value4));
                        // Convert.ToSingle on a string parses with the current culture, so the
                        // decimal separators in the stored text must match it. This holds for
                        // every float conversion below.
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value2)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TanSplit[0])));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TanSplit[1])));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TanSplit[2])));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TanSplit[3])));

                        break;
                    case "Vector":
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value2)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value3)));
                        break;
                    case "Vector2D":
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value2)));

                        break;
                    case "Guid":
                        // Value is read as consecutive hex pairs, in text order and without any
                        // GUID field reordering. For example, "0A1B" becomes the bytes 0x0A, 0x1B,
                        // and a 32-character string gives 16 bytes. An odd length makes the last
                        // Substring throw.
                        int TheLength = TheStats.Value.Length;
                        byte[] TempGuid = new byte[TheLength / 2];
                        for (int j = 0; j < TheLength; j += 2)
                        {
                            TempGuid[j / 2] = Convert.ToByte(TheStats.Value.Substring(j, 2), 16);
                        }
                        TheFinalBytes.AddRange(TempGuid);
                        break;
                    // Four floats (16 bytes) in Value to Value4 order. Rotator below writes three
                    // floats, like Vector.
                    case "LinearColor":
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value2)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value3)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value4)));
                        break;
                    case "Rotator":
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value2)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value3)));
                        break;
                    case "GameplayTagContainer":                      
                        // Value2 is written before Value, then Value3. Keep this order if the
                        // struct is edited.
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value2)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value)));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value3)));
                        break;
                    default:

                        // The tagged header is PropertyName, RandomNum, PropertyType and four zero
                        // bytes. Each field's width follows its declared type, because
                        // BitConverter.GetBytes picks the overload from it.
                        TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.PropertyName));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.RandomNum));
                        TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.PropertyType));
                        TheFinalBytes.AddRange(new byte[4]);
                        // The payload is chosen by the entry's own type name. A type name not
                        // listed here leaves only the header written.
                        switch (HeaderList[theSubs.TheStats[i].PropertyType].String)
                        {
                            case "ArrayProperty":
                                // The array body is built first so its length is known. The size
                                // field counts that body plus the 4-byte element count written
                                // just before it. For example, three IntProperty elements give 12
                                // bytes and a size of 16.
                                List<Byte> ArrayTemp = ArrayOutput(TheSubs, HeaderList);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(ArrayTemp.Count + 4));
                                TheFinalBytes.AddRange(new byte[4]);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value)));
                                TheFinalBytes.AddRange(new byte[5]);
                                // The count defaults to the array node's TheStats count. With
                                // exactly one child, an empty child gives 0, and a child whose
                                // SubStruct in ReadFile.HeadArray is "RichCurveKey" gives that
                                // child's entry count (for example, 5 keys gives 5). A null child
                                // throws here.
                                int ArrayNumValue = TheSubs.TheStats.Count();
                                if (TheSubs.TheSubs.Count() == 1)
                                {
                                    if (TheSubs.TheSubs[0].TheStats.Count == 0)
                                        ArrayNumValue = 0;
                                    else if (ReadFile.HeadArray[TheSubs.TheSubs[0].SubStruct].String == "RichCurveKey")
                                        ArrayNumValue = TheSubs.TheSubs[0].TheStats.Count();
                                }
                                TheFinalBytes.AddRange(BitConverter.GetBytes(ArrayNumValue));
                                TheFinalBytes.AddRange(ArrayTemp);
                                break;
                            case "AssetObjectProperty":
                                // The size includes the 4-byte length prefix, the characters and
                                // the trailing zero. For example, "abc" gives size 8 and prefix 4.
                                // An empty string gives size 4 and prefix 0, with no terminator.
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.Value.Length > 0 ? TheStats.Value.Length + 5 : 4));
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                TheFinalBytes.Add(0);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.Value.Length > 0 ? TheStats.Value.Length + 1 : 0));
                                // Encoding.ASCII writes '?' for non-ASCII characters, so one byte
                                // per character keeps the length arithmetic exact.
                                TheFinalBytes.AddRange(Encoding.ASCII.GetBytes(TheStats.Value));
                                if (TheStats.Value.Length > 0)
                                    TheFinalBytes.Add(0);
                                break;
                            case "BoolProperty":
                                // Value must be numeric text such as "1". Convert.ToByte throws
                                // FormatException on "True".
                                TheFinalBytes.AddRange(new byte[8]);
                                TheFinalBytes.Add(Convert.ToByte(TheStats.Value));
                                TheFinalBytes.Add(0);
                                break;
                            case "ByteProperty":
                                // A byte with no enum is one byte long; an enum value is a name of 8 bytes.
                                if (HeaderList[TheStats.TheType].String == "None")
                                {
                                    // The branch depends only on whether TheType names "None" in
                                    // HeaderList. TheType is written the same way in both
                                    // branches.
                                    TheFinalBytes.AddRange(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 });
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                    TheFinalBytes.AddRange(new byte[5]);
                                    TheFinalBytes.Add(Convert.ToByte(TheStats.Value));
                                }
                                else
                                {
                                    TheFinalBytes.AddRange(new byte[] { 8, 0, 0, 0, 0, 0, 0, 0 });
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                    TheFinalBytes.AddRange(new byte[5]);
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt64(TheStats.Value)));
                                }
                                break;
                            case "EnumProperty":
                                // The value is written as an Int32 followed by four zero bytes.
                                // Keep this order exactly.
                                TheFinalBytes.Add(8);
                                TheFinalBytes.AddRange(new byte[7]);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                TheFinalBytes.AddRange(new byte[5]);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value)));
                                TheFinalBytes.AddRange(new byte[4]);
                                break;
                            case "FloatProperty":
                                // This prefix is four bytes, then TheType and one zero byte, not
                                // the nine-byte prefix used by IntProperty.
                                TheFinalBytes.AddRange(new byte[] { 4, 0, 0, 0 });
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                TheFinalBytes.Add(0);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(TheStats.Value)));
                                break;
                            case "IntProperty":
                                // IntProperty, InterfaceProperty and ObjectProperty share this
                                // nine-byte prefix followed by the Int32 value.
                                TheFinalBytes.AddRange(new byte[] { 4, 0, 0, 0, 0, 0, 0, 0, 0 });
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value)));
                                break;
                            case "InterfaceProperty":
                                TheFinalBytes.AddRange(new byte[] { 4, 0, 0, 0, 0, 0, 0, 0, 0 });
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value)));
                                // Only a property whose own name is "RowStruct" carries a nested
                                // row table. The table reads the current node's first child, not
                                // the child matched by Index, so at least one child must exist.
                                if (HeaderList[TheStats.PropertyName].String == "RowStruct")
                                {
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(HeaderList.IndexOf(HeaderList.Where(y => y.String == "None").FirstOrDefault())));
                                    TheFinalBytes.AddRange(new byte[8]);
                                    CoreItem InterfaceDTC = theSubs.TheSubs[0];
                                    // The count written is the child's TheStats count, while the
                                    // loop runs over its TheSubs. The two lists must be the same
                                    // length for the count to match the rows written.
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(InterfaceDTC.TheStats.Count()));
                                    for (int j = 0; j < InterfaceDTC.TheSubs.Count; j++)
                                    {
                                        TheFinalBytes.AddRange(BitConverter.GetBytes(InterfaceDTC.TheStats[j].PropertyName));
                                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(InterfaceDTC.TheStats[j].Value)));
                                        TheFinalBytes.AddRange(StructOutput(InterfaceDTC.TheSubs[j], HeaderList));
                                    }

                                }
                                break;
                            case "MapProperty":
                                List<Byte> MapBytes = new List<Byte>();
                                // Each map entry is the key's name index, four zero bytes, and
                                // then the value's struct body. For example, two entries with
                                // 20-byte bodies give 56 bytes and a size field of 64.
                                for (int a = 0; a < TheSubs.TheSubs.Count(); a++)
                                {
                                    MapBytes.AddRange(BitConverter.GetBytes(TheSubs.TheStats[a].PropertyName));
                                    MapBytes.AddRange(new byte[4]);
                                    MapBytes.AddRange(StructOutput(TheSubs.TheSubs[a], HeaderList));
                                }

                                TheFinalBytes.AddRange(BitConverter.GetBytes(MapBytes.Count + 8));
                                TheFinalBytes.AddRange(new byte[9]);
                                // The entry count is written after nine zero bytes and before the
                                // entries. It equals the number of loop iterations.
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheSubs.TheSubs.Count));
                                TheFinalBytes.AddRange(MapBytes);
                                break;
                            case "NameProperty":
                                // The Int32 from Value is followed by TheType, in that order.
                                TheFinalBytes.AddRange(new byte[] { 8, 0, 0, 0, 0, 0, 0, 0, 0 });
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value)));
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                break;
                            case "ObjectProperty":
                                TheFinalBytes.AddRange(new byte[] { 4, 0, 0, 0, 0, 0, 0, 0, 0 });
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value)));
                                if (HeaderList[TheStats.PropertyName].String == "RowStruct")
                                {
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(HeaderList.IndexOf(HeaderList.Where(y => y.String == "None").FirstOrDefault())));
                                    TheFinalBytes.AddRange(new byte[8]);
                                    CoreItem ObjectDTC = theSubs.TheSubs[0];
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(ObjectDTC.TheStats.Count()));
                                    for (int j = 0; j < ObjectDTC.TheSubs.Count; j++)
                                    {
                                        TheFinalBytes.AddRange(BitConverter.GetBytes(ObjectDTC.TheStats[j].PropertyName));
                                        TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(ObjectDTC.TheStats[j].Value)));
                                        TheFinalBytes.AddRange(StructOutput(ObjectDTC.TheSubs[j], HeaderList));
                                    }

                                }
                                break;
                            case "SoftObjectProperty":
                                // The size 12 equals the three Int32 values written after the five
                                // zero bytes.
                                TheFinalBytes.AddRange(BitConverter.GetBytes(12));
                                TheFinalBytes.AddRange(new byte[5]);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value)));
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value2)));
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value3)));
                                break;
                            case "StrProperty":
                                // The size field is the exact length returned by
                                // Utils.StringToByte, so whatever that encoding adds counts toward
                                // the size.
                                byte[] StrBytes = Utils.StringToByte(TheStats.Value);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(StrBytes.Length));
                                TheFinalBytes.AddRange(new byte[5]);
                                TheFinalBytes.AddRange(StrBytes);
                                break;
                            case "StructProperty":
                                // The child is serialized first, with its own SubStruct choosing
                                // the layout. For example, a child whose SubStruct names "Vector"
                                // and has one entry gives a size of 12. TheType and that SubStruct
                                // follow the size, then 21 zero bytes, then the body.
                                List<Byte> SubStructBytes = StructOutput(TheSubs, HeaderList);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(SubStructBytes.Count));
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                TheFinalBytes.AddRange(BitConverter.GetBytes(TheSubs.SubStruct));
                                TheFinalBytes.AddRange(new byte[21]);
                                TheFinalBytes.AddRange(SubStructBytes);
                                break;
                            case "TextProperty":

                                // A null Value selects a fixed 5-byte form ending in 255. A
                                // non-null Value4 selects the form marked by 11. Everything else
                                // uses the variable-length form below.
                                if (TheStats.Value == null)
                                {
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(5));
                                    TheFinalBytes.AddRange(new byte[5]);
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                    TheFinalBytes.Add(255);
                                }
                                else if (TheStats.Value4 != null)
                                {
                                    // The size is Value.Length + 18. Value4 must parse as an
                                    // Int32.
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.Value.Length + 18));
                                    TheFinalBytes.AddRange(new byte[9]);
                                    TheFinalBytes.Add(11);
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(TheStats.Value4)));
                                    TheFinalBytes.AddRange(new byte[4]);
                                    TheFinalBytes.AddRange(Utils.StringToByte(TheStats.Value));
                                }
                                else
                                {
                                    // Each empty Value or Value2 counts as -1. For ASCII Value
                                    // "Hi", empty Value2 and Value3 "abc", the size is 2 - 1 + 3 +
                                    // 20 = 24. When ContainsUnicodeCharacter is true, Value counts
                                    // as Length * 2 + 1 instead.
                                    TheFinalBytes.AddRange(BitConverter.GetBytes((Utils.ContainsUnicodeCharacter(TheStats.Value) ? TheStats.Value.Length * 2 + 1 : TheStats.Value.Length > 0 ? TheStats.Value.Length : -1) + (TheStats.Value2.Length > 0 ? TheStats.Value2.Length : -1) + TheStats.Value3.Length + 20));
                                    TheFinalBytes.AddRange(new byte[5]);
                                    TheFinalBytes.AddRange(BitConverter.GetBytes(TheStats.TheType));
                                    TheFinalBytes.Add(0);
                                    // Value2 and Value3 are written before Value, so keep this
                                    // order in sync with the size formula.
                                    TheFinalBytes.AddRange(Utils.StringToByte(TheStats.Value2));
                                    TheFinalBytes.AddRange(Utils.StringToByte(TheStats.Value3));
                                    if (Utils.ContainsUnicodeCharacter(TheStats.Value))
                                    {
                                        // The negative length -(n+1) precedes UTF-16 little-endian
                                        // text and a two-byte zero terminator. For example, 3
                                        // characters give -4, then 6 bytes, then two zeros.
                                        TheFinalBytes.AddRange(BitConverter.GetBytes(-TheStats.Value.Length - 1));
                                        TheFinalBytes.AddRange(Encoding.Unicode.GetBytes(TheStats.Value));
                                        TheFinalBytes.Add(0);
                                        TheFinalBytes.Add(0);
                                    }
                                    else
                                        TheFinalBytes.AddRange(Utils.StringToByte(TheStats.Value));
                                }
                                break;
                            case "UInt32Property":
                                // The size 4 matches the UInt32 that follows. Convert.ToUInt32
                                // throws on negative text.
                                TheFinalBytes.AddRange(BitConverter.GetBytes(4));
                                TheFinalBytes.AddRange(new byte[5]);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToUInt32(TheStats.Value)));
                                break;
                            case "UInt64Property":
                                // The size 8 matches the UInt64 written after five zero bytes.
                                TheFinalBytes.AddRange(BitConverter.GetBytes(8));
                                TheFinalBytes.AddRange(new byte[5]);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToUInt64(TheStats.Value)));
                                break;
                        }
                        break;
                }
            }
            // After all entries, Terminate appends the "None" index from ReadFile.HeadArray plus
            // four zero bytes. Trail then adds four more zero bytes, and both flags may be set.
            if (theSubs.Terminate)
            {
                TheFinalBytes.AddRange(BitConverter.GetBytes(ReadFile.HeadArray.FindIndex(f => f.String == "None")));
                TheFinalBytes.AddRange(new byte[4]);
            }
            if (theSubs.Trail)
                TheFinalBytes.AddRange(new byte[4]);

            return TheFinalBytes;
        }
        //Array Output
        public static List<Byte> ArrayOutput(CoreItem theSubs, List<HeaderItem> HeaderList)
        {
            // Only element data is returned; ArrayOutput itself never writes a count. For struct
            // arrays the caller's count precedes this inner header, and for other element types
            // the caller supplies the whole property header.
            List<Byte> TheFinalBytes = new List<byte>();
            List<Byte> StructBytes;
            switch (HeaderList[theSubs.ArrayType].String)
            {
                case "StructProperty":
                    // Every child is serialized before the header so that StructBytes.Count can be
                    // written as the inner size. With no children, the header still appears with
                    // size 0.
                    StructBytes = new List<byte>();
                    for (int i = 0; i < theSubs.TheSubs.Count(); i++)
                    {
                        StructBytes.AddRange(StructOutput(theSubs.TheSubs[i], HeaderList));
                    }
                    TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.PropertyName));
                    TheFinalBytes.AddRange(new byte[4]);
                    TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.ArrayType));
                    TheFinalBytes.AddRange(new byte[4]);
                    TheFinalBytes.AddRange(BitConverter.GetBytes(StructBytes.Count));
                    TheFinalBytes.AddRange(new byte[4]);
                    TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.SubStruct));
                    TheFinalBytes.AddRange(new byte[21]);
                    if (StructBytes.Count > 0)
                        TheFinalBytes.AddRange(StructBytes);
                    break;
                default:
                    // Each TheStats entry becomes one payload with no per-element header. The same
                    // ArrayType decides every iteration, and an unlisted type writes nothing.
                    for (int i = 0; i < theSubs.TheStats.Count(); i++)
                    {
                        switch (HeaderList[theSubs.ArrayType].String)
                        {
                            case "AssetObjectProperty":
                                // The payload is a length prefix of Length + 1, the ASCII
                                // characters and a zero byte. For example, "abc" gives 4, a, b, c,
                                // 0, which is 8 bytes.
                                TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.TheStats[i].Value.Length + 1));
                                TheFinalBytes.AddRange(Encoding.ASCII.GetBytes(theSubs.TheStats[i].Value));
                                TheFinalBytes.Add(0);
                                break;
                            case "BoolProperty":
                                // Bool elements take one byte, Byte elements take an Int32 plus
                                // four zero bytes, and Name elements take two Int32 values (Value,
                                // then Value2).
                                TheFinalBytes.Add(Convert.ToByte(theSubs.TheStats[i].Value));
                                break;
                            case "ByteProperty":
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(theSubs.TheStats[i].Value)));
                                TheFinalBytes.AddRange(new byte[4]);
                                break;
                            case "IntProperty":
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(theSubs.TheStats[i].Value)));
                                break;
                            case "FloatProperty":
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(theSubs.TheStats[i].Value)));
                                break;
                            case "NameProperty":
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(theSubs.TheStats[i].Value)));
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(theSubs.TheStats[i].Value2)));
                                break;
                            case "ObjectProperty":
                                TheFinalBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(theSubs.TheStats[i].Value)));
                                break;
                            case "StrProperty":
                                // The break leaves the switch, so text reported as containing
                                // Unicode goes only through Utils.StringToByte and skips the ASCII
                                // path below.
                                if (Utils.ContainsUnicodeCharacter(theSubs.TheStats[i].Value))
                                {
                                    TheFinalBytes.AddRange(Utils.StringToByte(theSubs.TheStats[i].Value));
                                    break;
                                }
                                TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.TheStats[i].Value.Length + 1));
                                TheFinalBytes.AddRange(Encoding.ASCII.GetBytes(theSubs.TheStats[i].Value));
                                TheFinalBytes.Add(0);
                                break;
                            case "TextProperty":
                                // TheType and a zero byte come first, then Value2, Value3 and
                                // Value, each written as a Length + 1 prefix, ASCII bytes and a
                                // zero. Empty strings still write a prefix of 1 and a zero.
                                TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.TheStats[i].TheType));
                                TheFinalBytes.Add(0);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.TheStats[i].Value2.Length + 1));
                                TheFinalBytes.AddRange(Encoding.ASCII.GetBytes(theSubs.TheStats[i].Value2));
                                TheFinalBytes.Add(0);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.TheStats[i].Value3.Length + 1));
                                TheFinalBytes.AddRange(Encoding.ASCII.GetBytes(theSubs.TheStats[i].Value3));
                                TheFinalBytes.Add(0);
                                TheFinalBytes.AddRange(BitConverter.GetBytes(theSubs.TheStats[i].Value.Length + 1));
                                TheFinalBytes.AddRange(Encoding.ASCII.GetBytes(theSubs.TheStats[i].Value));
                                TheFinalBytes.Add(0);
                                break;

                        }
                    }
                    break;
            }

            return TheFinalBytes;
        }
    }
}
