/*
 * Decodes binary property data from a shared BinaryReader into a tree of CoreItem nodes whose
 * SaveObject rows feed an editable grid. Each derived constructor starts reading at the reader's
 * current position and advances it, so nodes must be built in stream order. Nested struct content
 * goes into TheSubs, and flat values go into TheStats. Array element types are chosen by matching
 * the String of a ReadFile.HeadArray entry. Failed decodes add a row with TheType 999 and
 * increment the shared static ReadFile.ArrayErrCount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;

namespace FileParser
{
    /// <summary>
    /// One displayed value row. The Value fields hold text so the grid can edit them in place.
    /// </summary>
    public class SaveObject
    {
        /// <summary>
        /// Position of the row within its parent list. Array readers set it from their running
        /// element counter.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// In array rows this is the arrayname passed in. IntVarItem instead stores the index that
        /// ReadFile.HeadArray.FindIndex returns.
        /// </summary>
        public int PropertyName { get; set; }
        /// <summary>
        /// Array rows store the arraytype index here, which is the ReadFile.HeadArray entry that
        /// chose the decoding branch. IntVarItem stores varname here instead.
        /// </summary>
        public int PropertyType { get; set; }
        public string PropertyDesc { get; set; }
        /// <summary>
        /// Primary display text. Numbers are stored already formatted, so editing happens on
        /// strings.
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Second part of a multi-field element, such as the second int of a NameProperty, the long
        /// of a SoftObjectProperty or the first string of a TextProperty.
        /// </summary>
        public string Value2 { get; set; }
        /// <summary>
        /// Holds the second TextProperty string, or "INCOMPLETE ERROR" on error rows.
        /// </summary>
        public string Value3 { get; set; }
        public string Value4 { get; set; }
        /// <summary>
        /// Stores the type int read for struct and text elements. The value 999 marks a row that
        /// could not be decoded.
        /// </summary>
        public int TheType { get; set; }
        public int RandomNum { get; set; }

        public SaveObject() { }
    }
    /// <summary>
    /// A parsed node: TheStats holds its own rows, and TheSubs holds nested nodes for struct
    /// content.
    /// </summary>
    public class CoreItem
    {
        public int Index { get; set; }
        public int PropertyName { get; set; }
        public string NameOverride { get; set; }
        public int PropertyType { get; set; }
        /// <summary>
        /// Set by ArrayItem to the arraytype index that drove decoding.
        /// </summary>
        public int ArrayType { get; set; }
        /// <summary>
        /// For struct arrays, holds the struct name int read from the array header.
        /// </summary>
        public int SubStruct { get; set; }
        public bool Terminate { get; set; }
        public bool Trail { get; set; }
        /// <summary>
        /// Both collections are initialised inline so derived constructors can Add to them straight
        /// after the base constructor runs. ObservableCollection raises change notifications for
        /// bound views.
        /// </summary>
        public ObservableCollection<SaveObject> TheStats { get; set; } = new ObservableCollection<SaveObject>();
        public List<CoreItem> TheSubs { get; set; } = new List<CoreItem>();
        public CoreItem() { }
        /// <summary>
        /// Used by every derived reader through base(...) before it starts consuming bytes.
        /// </summary>
        public CoreItem(int i, int name)
        {
            Index = i;
            PropertyName = name;
        }
    }
    /// <summary>
    /// Shows an unparsed block as hex in 4-byte groups. Any remainder becomes one shorter last row.
    /// </summary>
    public class OneItem : CoreItem
    {
        public OneItem(int i, BinaryReader reader, int thelength, int subname) : base(i, subname)
        {
            // Integer division gives the count of whole 4-byte rows. Example: length 10 gives 2
            // rows.
            for (int x = 0; x < thelength / 4; x++)
            {
                // BitConverter.ToString gives "AA-BB-CC-DD", and removing the dashes leaves 8 hex
                // characters per row.
                TheStats.Add(new SaveObject() { Value = BitConverter.ToString(reader.ReadBytes(4)).Replace("-", string.Empty) });
            }
            // The remainder in bytes is the fraction times 4. Example: length 10 gives 2.5 − 2 =
            // 0.5, so one 2-byte row after two 4-byte rows.
            if ((thelength / 4f) != (thelength / 4))
            {
                // For a nonnegative length the computed count equals thelength % 4. That value is
                // 1 to 3, so the total bytes read match thelength exactly.
                TheStats.Add(new SaveObject() { Value = BitConverter.ToString(reader.ReadBytes((int)(((thelength / 4f) - (thelength / 4)) * 4f))).Replace("-", string.Empty) });
            }
        }
    }
    /// <summary>
    /// Reads an array payload. Struct arrays become StructItem children bounded by a byte end, and
    /// other types become one row per element bounded by arraycount.
    /// </summary>
    public class ArrayItem : CoreItem
    {
        /// <summary>
        /// thelength counts 4 bytes that have already been read, so end is the start position plus
        /// thelength minus 4.
        /// </summary>
        public ArrayItem(int i, BinaryReader reader, int thelength, int arrayname, int arraytype, int arraycount) : base(i, arrayname)
        {
            var nameLib = ReadFile.HeadArray;
            // Start position of the payload. It is used only to compute end.
            int fallback = (int)reader.BaseStream.Position;
            int count = 0;
            // Example: start 100 and thelength 20 give end 116. Both the struct loop and the error
            // jumps use this bound.
            int end = fallback + thelength - 4;
            ArrayType = arraytype;
            // arraytype must be a valid index into ReadFile.HeadArray.
            switch (nameLib[arraytype].String)
            {
                case "StructProperty":
                    {
                        // The struct array header is: a name, 12 skipped bytes, the element size,
                        // a type, the struct name, then 21 skipped bytes.
                        arrayname = reader.ReadInt32();
                        // These bytes are discarded, but they must be read so that sublength lines
                        // up with the stream.
                        reader.ReadBytes(12);
                        // Passed unchanged to every element, so all struct elements are parsed
                        // with the same length.
                        int sublength = reader.ReadInt32();
                        int thetype = reader.ReadInt32();
                        int subname = reader.ReadInt32();
                        SubStruct = subname;
                        reader.ReadBytes(21);
                        // Snapshot taken before each element so that a read which makes no
                        // progress can be detected.
                        long place = reader.BaseStream.Position;
                        // Elements are read until the position reaches end, whatever arraycount
                        // says. An element that overruns end still stops the loop afterwards.
                        while (reader.BaseStream.Position < end)
                        {
                            // The parent row pairs with the child node at the same index in
                            // TheSubs. Value holds the struct name int as text.
                            TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = subname.ToString(), TheType = thetype });
                            TheSubs.Add(new StructItem(count, reader, sublength, subname, subname, -1));
                            count++;
                            // If a struct element read consumes no bytes, the loop would never
                            // end. Instead it records an error row, jumps to end and stops.
                            if (place == reader.BaseStream.Position)
                            {
                                // Added after count++, so the error row takes the next index.
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = "INCOMPLETE ERROR", Value3 = "INCOMPLETE ERROR", TheType = 999 });
                                // Moving to end lets the caller carry on after this array.
                                reader.BaseStream.Position = end;
                                ReadFile.ArrayErrCount++;
                                // Returns instead of breaking, so no more elements are attempted
                                // after the stall.
                                return;
                            }
                            // Advances the snapshot so that each element is checked on its own
                            // progress.
                            place = reader.BaseStream.Position;
                        }
                        break;
                    }
                default:
                    // Non-struct arrays read exactly arraycount elements rather than stopping at
                    // end.
                    for (int j = 0; j < arraycount; j++, count++)
                    {
                        // Re-evaluated for each element. The type is fixed for the array, so every
                        // element takes the same branch.
                        switch (nameLib[arraytype].String)
                        {
                            case "AssetObjectProperty":
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadLengthPrefixedString() });
                                break;
                            case "BoolProperty":
                                // One byte per element, shown in decimal such as "0" or "1".
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = Convert.ToString(reader.ReadByte()) });
                                break;
                            case "ByteProperty":
                                // ByteProperty elements take 8 bytes. Only the first int is kept.
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadInt32().ToString() });
                                // The discarded int keeps the stream aligned with the next
                                // element.
                                reader.ReadInt32();
                                break;
                            case "FloatProperty":
                                // Convert.ToString on a float uses the current culture, so the
                                // decimal separator can differ between machines.
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = Convert.ToString(reader.ReadSingle()) });
                                break;
                            case "IntProperty":
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = Convert.ToString(reader.ReadInt32()) });
                                break;
                            case "NameProperty":
                                // Arguments are evaluated left to right, so Value gets the first
                                // int and Value2 the second. Each element takes 8 bytes.
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadInt32().ToString(), Value2 = Convert.ToString(reader.ReadInt32()) });
                                break;
                            case "ObjectProperty":
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadInt32().ToString() });
                                break;
                            case "SoftObjectProperty":
                                // Each element takes 12 bytes: an int in Value and a long in
                                // Value2.
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = Convert.ToString(reader.ReadInt32()), Value2 = Convert.ToString(reader.ReadInt64()) });
                                break;
                            case "StrProperty":
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadLengthPrefixedString() });
                                break;
                            case "TextProperty":
                                {
                                    // Layout is a type int, one skipped byte, then three strings.
                                    // The third string is the one shown in Value.
                                    int thetype = reader.ReadInt32();
                                    reader.ReadByte();
                                    string wordvalue1 = reader.ReadLengthPrefixedString();
                                    string wordvalue2 = reader.ReadLengthPrefixedString();
                                    string wordvalue3 = reader.ReadLengthPrefixedString();
                                    TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value2 = wordvalue1, Value3 = wordvalue2, Value = wordvalue3, TheType = thetype });
                                    break;
                                }
                            default:
                                // Shares its message and TheType 999 with the struct stall row, so
                                // the grid shows both failures the same way.
                                TheStats.Add(new SaveObject() { Index = count, PropertyName = arrayname, PropertyType = arraytype, Value = "INCOMPLETE ERROR", Value3 = "INCOMPLETE ERROR", TheType = 999 });
                                // After the jump to end, each remaining element also takes this
                                // branch and adds its own error row.
                                reader.BaseStream.Position = end;
                                ReadFile.ArrayErrCount++;
                                break;
                        }
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Decodes a single array element into a caller-supplied node, for callers that drive the
    /// element loop themselves.
    /// </summary>
    public static class ArraySolve
    {
        /// <summary>
        /// Reads one element at index z. Unlike ArrayItem, the unknown-type branch does not move
        /// the stream.
        /// </summary>
        public static void ArrayType(int z, BinaryReader reader, int arrayname, int arraytype, CoreItem Obj, int thelength)
        {
            // Same branch set as ArrayItem, plus StructProperty, which appends a child node rather
            // than reading an array header.
            switch (ReadFile.HeadArray[arraytype].String)
            {
                case "AssetObjectProperty":
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadLengthPrefixedString() });
                    break;
                case "BoolProperty":
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = Convert.ToString(reader.ReadByte()) });
                    break;
                case "ByteProperty":
                    // Takes 8 bytes like ArrayItem's ByteProperty branch. Only the first int is
                    // kept and the second is discarded.
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadInt32().ToString() });
                    reader.ReadInt32();
                    break;
                case "FloatProperty":
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = Convert.ToString(reader.ReadSingle()) });
                    break;
                case "IntProperty":
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = Convert.ToString(reader.ReadInt32()) });
                    break;
                case "NameProperty":
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadInt32().ToString(), Value2 = Convert.ToString(reader.ReadInt32()) });
                    break;
                case "ObjectProperty":
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadInt32().ToString() });
                    break;
                case "SoftObjectProperty":
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = Convert.ToString(reader.ReadInt32()), Value2 = Convert.ToString(reader.ReadInt64()) });
                    break;
                case "StrProperty":
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = reader.ReadLengthPrefixedString() });
                    break;
                case "StructProperty":
                    // This row has no Value. Its data lives in the StructItem appended next to
                    // TheSubs with the same index z.
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype });
                    // Struct elements are parsed with the whole thelength and no name, so the
                    // caller must pass the element's own size.
                    Obj.TheSubs.Add(new StructItem(z, reader, thelength, 0, 0, -1));
                    break;
                case "TextProperty":
                    {
                        int thetype = reader.ReadInt32();
                        reader.ReadByte();
                        string wordvalue1 = reader.ReadLengthPrefixedString();
                        string wordvalue2 = reader.ReadLengthPrefixedString();
                        string wordvalue3 = reader.ReadLengthPrefixedString();
                        Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value2 = wordvalue1, Value3 = wordvalue2, Value = wordvalue3, TheType = thetype });
                        break;
                    }
                default:
                    // Since nothing is read here, a caller looping over elements will retry the
                    // same bytes for the next index and add another error row each time.
                    Obj.TheStats.Add(new SaveObject() { Index = z, PropertyName = arrayname, PropertyType = arraytype, Value = "INCOMPLETE ERROR", Value3 = "INCOMPLETE ERROR", TheType = 999 });
                    ReadFile.ArrayErrCount++;
                    break;
            }
        }
    }
    /// <summary>
    /// Decodes a fixed 24-byte block into eight flag rows.
    /// </summary>
    public class IntVarItem : CoreItem
    {
        /// <summary>
        /// Skips 16 bytes, then reads eight single-byte flags. Only indexes 2 and 6 carry labels.
        /// id is -1 if the name table has no "IntProperty".
        /// </summary>
        public IntVarItem(int i, BinaryReader reader, int thelength, int arrayname, int varname) : base(i, arrayname)
        {
            // A linear search on every construction. When the lookup fails, all eight rows carry
            // -1 as PropertyName.
            int id = ReadFile.HeadArray.FindIndex(x => x.String == "IntProperty");
            // Together with the eight flag bytes, this makes the constructor consume 24 bytes
            // whatever thelength is.
            reader.ReadBytes(16);
            // Each flag byte is shown in Value2 as decimal text. Value is used only as a label and
            // stays empty for unlabelled slots.
            TheStats.Add(new SaveObject() { Index = 0, PropertyName = id, PropertyType = varname, Value = "", Value2 = Convert.ToString(reader.ReadByte()) });
            TheStats.Add(new SaveObject() { Index = 1, PropertyName = id, PropertyType = varname, Value = "", Value2 = Convert.ToString(reader.ReadByte()) });
            // The row is labelled "Not Instance Editable", while the trailing marker says Instance
            // Editable.
            TheStats.Add(new SaveObject() { Index = 2, PropertyName = id, PropertyType = varname, Value = "Not Instance Editable", Value2 = Convert.ToString(reader.ReadByte()) });//Instance Editable            
            TheStats.Add(new SaveObject() { Index = 3, PropertyName = id, PropertyType = varname, Value = "", Value2 = Convert.ToString(reader.ReadByte()) });
            TheStats.Add(new SaveObject() { Index = 4, PropertyName = id, PropertyType = varname, Value = "", Value2 = Convert.ToString(reader.ReadByte()) });
            TheStats.Add(new SaveObject() { Index = 5, PropertyName = id, PropertyType = varname, Value = "", Value2 = Convert.ToString(reader.ReadByte()) });
            // The label and the trailing marker agree for this slot.
            TheStats.Add(new SaveObject() { Index = 6, PropertyName = id, PropertyType = varname, Value = "Expose on Spawn", Value2 = Convert.ToString(reader.ReadByte()) });//Expose on Spawn
            TheStats.Add(new SaveObject() { Index = 7, PropertyName = id, PropertyType = varname, Value = "", Value2 = Convert.ToString(reader.ReadByte()) });
        }
    }
}
