/*
 * Turns a bounded region of a shared BinaryReader into a tree of items. Each constructor reads its
 * part of the stream, adds flat values to TheStats and nested children to TheSubs, and leaves the
 * reader just past what it consumed, so items are built in stream order. Names and types in the
 * data are int32 indices into ReadFile.HeadArray, matched by their String. StructItem decodes
 * either a known fixed layout or a run of tagged properties, recursing into arrays, maps and
 * structs. MapItem and OldMapItem read map entries, and TableItem reads a table header and its
 * rows, retrying the per-row property count when a row fails to parse.
 */
namespace FileParser
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// A node whose payload is either a known fixed-layout value read as raw fields, or a list of
    /// tagged properties with nested arrays, maps and structs attached as children.
    /// </summary>
    public class StructItem : CoreItem
    {
        /// <summary>
        /// i and arrayname go to the base. substruct is a header index naming the layout, thelength
        /// is the byte budget counted from the current position, and statCount, unless -1, caps the
        /// number of entries and turns on the repeated-name stop.
        /// </summary>
        public StructItem(int i, BinaryReader reader, int thelength, int arrayname, int substruct, int statCount = -1)
          : base(i, arrayname)
        {
            List<HeaderItem> headers = ReadFile.HeadArray;
            SubStruct = substruct;
            var arrayLength = 0;
            var index = 0;
            // Absolute stream offset where this struct's bytes end; every loop pass re-checks it,
            // so a thelength of 0 adds nothing.
            var endStruct = (int)reader.BaseStream.Position + thelength;
            // lastArrayName remembers the first property name seen in counted mode, with 0 meaning
            // none yet. arrayMeetsMax ends the loop after a "None" terminator or a repeated first
            // name.
            var lastArrayName = 0;
            var arrayMeetsMax = false;
            // Three stops: the byte budget is spent, statCount entries have been read (only when
            // statCount is not -1), or arrayMeetsMax was set. Example: statCount 2 stops once
            // index reaches 2, even with bytes left.
            while (reader.BaseStream.Position < endStruct && (statCount == -1 || index < statCount) && !arrayMeetsMax)
            {
                // SubStruct never changes, so every pass takes the same branch. A known
                // fixed-layout name reads one record, bumps index and continues, repeating until
                // endStruct; for example, a Vector with thelength 24 yields two entries of three
                // floats. Any other name falls through to the tagged-property reader below.
                switch (headers[SubStruct].String)
                {
                    // Skipped entirely: jumping to endStruct makes the loop condition fail on the
                    // next check, so no entry is added.
                    case "MovieScene2DTransformSection":
                        reader.BaseStream.Position = endStruct;
                        continue;
                    case "Vector2D":
                        // Object initializer members run in source order, so each ReadSingle takes
                        // the next four bytes; reordering these assignments changes which field
                        // gets which float. "R" is the round-trip format, so the text parses back
                        // to the same value.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = reader.ReadSingle().ToString("R"),
                            Value2 = reader.ReadSingle().ToString("R")
                        });
                        index++;
                        continue;
                    case "Color":
                        // Four single bytes per entry, each kept as decimal text in Value through
                        // Value4.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = Convert.ToString(reader.ReadByte()),
                            Value2 = Convert.ToString(reader.ReadByte()),
                            Value3 = Convert.ToString(reader.ReadByte()),
                            Value4 = Convert.ToString(reader.ReadByte()),
                        });
                        index++;
                        continue;
                    case "Box":
                        // Takes the whole budget, clamped by Available, as uppercase hex with the
                        // dashes removed; for example, bytes 0A FF become "0AFF". Because this is
                        // the first read of the struct, the position lands on endStruct and the
                        // loop ends after one entry.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = BitConverter.ToString(reader.ReadBytes(Available(reader, thelength))).Replace("-", string.Empty),
                        });
                        index++;
                        continue;
                    case "VectorMaterialInput":
                        // Same opaque hex capture of the whole budget as Box.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = BitConverter.ToString(reader.ReadBytes(Available(reader, thelength))).Replace("-", string.Empty),
                        });
                        index++;
                        continue;
                    case "ScalarMaterialInput":
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = BitConverter.ToString(reader.ReadBytes(Available(reader, thelength))).Replace("-", string.Empty),
                        });
                        index++;
                        continue;
                    case "ColorMaterialInput":
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = BitConverter.ToString(reader.ReadBytes(Available(reader, thelength))).Replace("-", string.Empty),
                        });
                        index++;
                        continue;
                    case "Guid":
                        // Also captured as one hex string of the whole budget, not split into
                        // fields.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = BitConverter.ToString(reader.ReadBytes(Available(reader, thelength))).Replace("-", string.Empty),
                        });
                        index++;
                        continue;
                    case "IntPoint":
                        // Two 32-bit integers, 8 bytes per entry, in Value and Value2.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = reader.ReadInt32().ToString(),
                            Value2 = reader.ReadInt32().ToString(),
                        });
                        index++;
                        continue;
                    case "ItemsBitArray":
                        // Opaque hex capture of the whole budget, like Box.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = BitConverter.ToString(reader.ReadBytes(Available(reader, thelength))).Replace("-", string.Empty),
                        });
                        index++;
                        continue;
                    case "Vector":
                        // Three floats (12 bytes) in separate fields, unlike Vector4, which packs
                        // its floats into one string.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = reader.ReadSingle().ToString("R"),
                            Value2 = reader.ReadSingle().ToString("R"),
                            Value3 = reader.ReadSingle().ToString("R")
                        });
                        index++;
                        continue;
                    case "Vector4":
                        // Four floats joined into Value with " = " separators. Concatenation
                        // evaluates left to right, so the text lists them in stream order, such as
                        // "1 = 0 = 0 = 1".
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R")
                        });
                        index++;
                        continue;
                    case "RichCurveKey":
                        // Reads 27 bytes per entry, in initializer order: 3 bytes as hex into
                        // Value4, two floats into Value and Value2, then four floats joined into
                        // Value3. These floats use the default format rather than "R".
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value4 = BitConverter.ToString(reader.ReadBytes(3)).Replace("-", string.Empty),
                            Value = reader.ReadSingle().ToString(),
                            Value2 = reader.ReadSingle().ToString(),
                            Value3 = reader.ReadSingle().ToString() + " = " + reader.ReadSingle().ToString() + " = " + reader.ReadSingle().ToString() + " = " + reader.ReadSingle().ToString()
                        });
                        index++;
                        continue;
                    case "Rotator":
                        // Laid out like Vector: three floats in separate fields.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = reader.ReadSingle().ToString("R"),
                            Value2 = reader.ReadSingle().ToString("R"),
                            Value3 = reader.ReadSingle().ToString("R")
                        });
                        index++;
                        continue;
                    case "Rotation":
                        // Four floats in one string, as in Vector4.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R")
                        });
                        index++;
                        continue;
                    case "LinearColor":

                        // Four floats, 16 bytes, in Value through Value4.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = reader.ReadSingle().ToString("R"),
                            Value2 = reader.ReadSingle().ToString("R"),
                            Value3 = reader.ReadSingle().ToString("R"),
                            Value4 = reader.ReadSingle().ToString("R")
                        });
                        index++;
                        continue;
                    case "Quat":
                        // Four floats joined into one string, as in Vector4.
                        TheStats.Add(new()
                        {
                            Index = index,
                            PropertyName = SubStruct,
                            PropertyType = SubStruct,
                            Value = reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R") + " = " + reader.ReadSingle().ToString("R")
                        });
                        index++;
                        continue;
                    case "GameplayTagContainer":
                        // With a length of 4 or less, only the leading int32 is present; it is
                        // consumed and an empty entry is recorded. Otherwise that int32 is the tag
                        // count, and each tag adds an entry from two int32 values, all sharing the
                        // same index. Example: thelength 20 with count 2 reads 4 + 2 × 8 = 20
                        // bytes.
                        if (thelength > 4)
                        {
                            var gTags = reader.ReadInt32();
                            for (var tag = 0; tag < gTags; tag++)
                            {
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = this.SubStruct,
                                    PropertyType = this.SubStruct,
                                    Value = reader.ReadInt32().ToString(),
                                    Value3 = Convert.ToString(reader.ReadInt32()),
                                });
                            }
                        }
                        else
                        {
                            reader.ReadInt32();
                            TheStats.Add(new()
                            {
                                Index = index,
                                PropertyName = this.SubStruct,
                                PropertyType = this.SubStruct,
                            });
                        }

                        index++;
                        continue;
                }

                // Tagged-property path: every property starts with an int32 index into the header
                // list that names it.
                var arrayStat = reader.ReadInt32();

                // In counted mode, meeting the first recorded name again means the next record has
                // begun. The loop stops, and the four name bytes are put back so the caller's next
                // read sees them.
                if (statCount > -1 && lastArrayName == arrayStat)
                {
                    arrayMeetsMax = true;
                    reader.BaseStream.Position -= 4;
                }
                else
                {
                    // The first name read in counted mode becomes the marker for that check.
                    if (statCount > -1 && lastArrayName == 0)
                    {
                        lastArrayName = arrayStat;
                    }

                    // A name of "None" ends the property list. Four more bytes are skipped; if
                    // exactly 4 bytes then remain before endStruct, they are consumed too and
                    // Trail is set, so the stream finishes on the struct boundary.
                    if (headers[arrayStat].String == "None")
                    {
                        Terminate = true;
                        reader.ReadBytes(4);
                        if (endStruct - reader.BaseStream.Position == 4L)
                        {
                            Trail = true;
                            reader.ReadBytes(4);
                        }

                        index++;
                        arrayMeetsMax = true;
                    }
                    else
                    {
                        // Common tag header after the name: arrayRand (kept only for object and
                        // interface references), the type index, and one skipped int32. The type's
                        // header name then picks the payload layout.
                        var arrayRand = reader.ReadInt32();
                        var arrayType = reader.ReadInt32();
                        reader.ReadInt32();
                        switch (headers[arrayType].String)
                        {
                            case "ArrayProperty":
                                // Reads the byte size, skips an int32, takes the element type
                                // index, skips 5 bytes and reads the element count. The entry's
                                // Value is the element type index as text.
                                arrayLength = reader.ReadInt32();
                                reader.ReadInt32();
                                var elementType = reader.ReadInt32();
                                reader.ReadBytes(5);
                                var elementCount = reader.ReadInt32();
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = elementType.ToString(),
                                });

                                // The child's budget is arrayLength minus 4, the size of the count
                                // int32 just read.
                                TheSubs.Add(new ArrayItem(index, reader, arrayLength - 4, arrayStat, elementType, elementCount));
                                break;
                            case "AssetObjectProperty":
                                reader.ReadBytes(4);
                                var TheType2 = reader.ReadInt32();
                                reader.ReadByte();
                                // arrayLength counts the characters plus one terminator byte.
                                // Length 5 reads 4 characters into Value and then skips the
                                // terminator; a length of 0 or less reads no text and no
                                // terminator.
                                arrayLength = reader.ReadInt32();
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = arrayLength > 0 ? new string(reader.ReadChars(Available(reader, arrayLength - 1))) : "",
                                    TheType = TheType2,
                                });
                                if (arrayLength > 0)
                                {
                                    reader.ReadByte();
                                }

                                break;
                            case "BoolProperty":
                                // The value byte sits after 8 skipped bytes and is followed by one
                                // more skipped byte. Value is that raw byte as decimal, such as
                                // "1".
                                reader.ReadBytes(8);
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = Convert.ToString(reader.ReadByte()),
                                });
                                reader.ReadByte();
                                break;
                            case "ByteProperty":
                                arrayLength = reader.ReadInt32();
                                reader.ReadInt32();
                                var TheType = reader.ReadInt32();
                                reader.ReadBytes(5);
                                // Reads arrayLength bytes (clamped). Resizing to 8 pads with zeros
                                // or drops bytes past the eighth, so BitConverter.ToInt64 can read
                                // them in the machine's byte order. On a little-endian machine,
                                // the single byte 07 gives 7 and the bytes 34 12 give 4660.
                                var bytes = reader.ReadBytes(Available(reader, arrayLength));
                                Array.Resize(ref bytes, 8);
                                if (arrayLength == 1)
                                {
                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                        Value = Convert.ToString(BitConverter.ToInt64(bytes, 0)),
                                        TheType = TheType,
                                    });
                                }
                                else
                                {
                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                        Value = BitConverter.ToInt64(bytes, 0).ToString(),
                                        TheType = TheType,
                                    });
                                }

                                break;
                            case "EnumProperty":
                                // After the size, it skips 4 bytes, reads the enum type index and
                                // skips 5 more bytes. It then reads an int32 value and skips the 4
                                // bytes after it.
                                arrayLength = reader.ReadInt32();
                                reader.ReadBytes(4);
                                var TheType1 = reader.ReadInt32();
                                reader.ReadBytes(5);
                                var value = reader.ReadInt32();
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = value.ToString(),
                                    TheType = TheType1,
                                });
                                reader.ReadBytes(4);
                                break;
                            case "FloatProperty":
                                // Skips 4 bytes, stores the next int32 as TheType, skips one byte,
                                // then reads the float in "R" format.
                                reader.ReadBytes(4);
                                var TheType3 = reader.ReadInt32();
                                reader.ReadByte();
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = reader.ReadSingle().ToString("R"),
                                    TheType = TheType3,
                                });
                                break;
                            case "IntProperty":
                                // Reads the size, skips 5 bytes, then reads the int32 value.
                                arrayLength = reader.ReadInt32();
                                reader.ReadBytes(5);
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = reader.ReadInt32().ToString(),
                                });
                                break;
                            case "InterfaceProperty":
                                // After 9 skipped bytes, an int32 reference is the value, and the
                                // tag's arrayRand is kept in RandomNum.
                                reader.ReadBytes(9);
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = reader.ReadInt32().ToString(),
                                    RandomNum = arrayRand,
                                });
                                break;
                            case "MapProperty":
                                // After the size and one skipped int32, keyType decides the
                                // layout. A positive key type index goes to MapItem, which reads
                                // its own value type and entry count. Otherwise one byte is
                                // skipped and the entry count is read here for OldMapItem. The
                                // map's own entry carries no Value.
                                arrayLength = reader.ReadInt32();
                                reader.ReadInt32();
                                var keyType = reader.ReadInt32();
                                if (keyType > 0)
                                {
                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                    });
                                    TheSubs.Add(new MapItem(index, reader, arrayLength, arrayStat, keyType));
                                }
                                else
                                {
                                    reader.ReadByte();
                                    var entryCount = reader.ReadInt32();
                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                    });
                                    TheSubs.Add(new OldMapItem(index, reader, arrayLength, arrayStat, entryCount));
                                }

                                break;
                            case "NameProperty":
                                // Reads two int32 values after 5 skipped bytes: the first goes to
                                // Value and the second to TheType, because initializers run top to
                                // bottom.
                                arrayLength = reader.ReadInt32();
                                reader.ReadBytes(5);
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = reader.ReadInt32().ToString(),
                                    TheType = reader.ReadInt32(),
                                });
                                break;
                            case "ObjectProperty":
                                reader.ReadBytes(9);
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = reader.ReadInt32().ToString(),
                                    RandomNum = arrayRand,
                                });
                                break;
                            case "SoftObjectProperty":
                                // Three int32 values follow 5 skipped bytes, kept as text in Value
                                // through Value3.
                                arrayLength = reader.ReadInt32();
                                reader.ReadBytes(5);
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = reader.ReadInt32().ToString(),
                                    Value2 = reader.ReadInt32().ToString(),
                                    Value3 = reader.ReadInt32().ToString(),
                                });
                                break;
                            case "StrProperty":
                                reader.ReadBytes(9);
                                arrayLength = reader.ReadInt32();
                                // A negative length marks UTF-16 text: -n means n code units
                                // including a 2-byte terminator, so -3 reads 4 bytes as two
                                // characters and then skips 2. A positive length reads length - 1
                                // characters and skips one terminator byte. A length of 0 gives an
                                // empty string and reads nothing more.
                                if (arrayLength < 0)
                                {
                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                        Value = Encoding.Unicode.GetString(reader.ReadBytes(Available(reader, (arrayLength * -2) - 2))),
                                    });
                                    reader.ReadBytes(2);
                                }
                                else
                                {
                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                        Value = arrayLength > 0 ? new string(reader.ReadChars(Available(reader, arrayLength - 1))) : "",
                                    });
                                }

                                if (arrayLength > 0)
                                {
                                    reader.ReadByte();
                                }

                                break;
                            case "StructProperty":
                                // Reads the struct's byte size, an int32 kept as TheType and the
                                // struct name index, then skips 21 bytes. The nested StructItem,
                                // built recursively with that size and name, consumes the struct's
                                // payload before this loop continues.
                                arrayLength = reader.ReadInt32();
                                var V2 = reader.ReadInt32();
                                var structName = reader.ReadInt32();
                                reader.ReadBytes(21);
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    TheType = V2,
                                    Value = structName.ToString(),
                                });
                                TheSubs.Add(new StructItem(index, reader, arrayLength, arrayStat, structName));
                                break;
                            case "TextProperty":
                                reader.ReadBytes(9);
                                var TheType4 = reader.ReadInt32();
                                // V4 selects the layout. A value of 255 means nothing further is
                                // stored. A value of 11 means an int32 (kept in Value4), 4 skipped
                                // bytes and one length-prefixed string. Any other value means two
                                // length-prefixed strings, then a length and text encoded as in
                                // StrProperty. TheType is recorded only in that last case.
                                var V4 = reader.ReadByte();

                                if (V4 == 255)
                                {
                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                    });
                                }
                                else if (V4 == 11)
                                {
                                    var V5 = reader.ReadInt32();
                                    reader.ReadBytes(4);
                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                        Value = reader.ReadLengthPrefixedString(),
                                        Value4 = Convert.ToString(V5),
                                    });
                                }
                                else
                                {
                                    var Value2 = reader.ReadLengthPrefixedString();
                                    var Value3 = reader.ReadLengthPrefixedString();
                                    arrayLength = reader.ReadInt32();
                                    string Value = "";
                                    if (arrayLength > 0)
                                    {
                                        Value = new string(reader.ReadChars(Available(reader, arrayLength - 1)));
                                        reader.ReadByte();
                                    }
                                    else if (arrayLength < 0)
                                    {
                                        Value = Encoding.Unicode.GetString(reader.ReadBytes(Available(reader, (arrayLength * -2) - 2)));
                                        reader.ReadBytes(2);
                                    }

                                    TheStats.Add(new()
                                    {
                                        Index = index,
                                        PropertyName = arrayStat,
                                        PropertyType = arrayType,
                                        Value = Value,
                                        Value2 = Value2,
                                        Value3 = Value3,
                                        TheType = TheType4,
                                    });
                                }

                                break;
                            case "UInt32Property":
                                reader.ReadBytes(4);
                                // The first uint32 goes to Value2 and the second to Value, with
                                // one skipped byte between them.
                                var V3 = reader.ReadUInt32();
                                reader.ReadByte();
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = Convert.ToString(reader.ReadUInt32()),
                                    Value2 = Convert.ToString(V3),
                                });
                                break;
                            case "UInt64Property":
                                // An eight-byte unsigned value after 9 skipped bytes.
                                reader.ReadBytes(9);
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = Convert.ToString(reader.ReadUInt64()),
                                });
                                break;
                            default:
                                // An unrecognised type cannot be sized. The entry is marked with
                                // error text and TheType 999, the rest of the struct is skipped by
                                // jumping to endStruct, and the shared ReadFile.StructErrCount is
                                // incremented. The loop then ends on its byte check.
                                TheStats.Add(new()
                                {
                                    Index = index,
                                    PropertyName = arrayStat,
                                    PropertyType = arrayType,
                                    Value = "INCOMPLETE ERROR",
                                    Value3 = "INCOMPLETE ERROR",
                                    TheType = 999,
                                });
                                reader.BaseStream.Position = endStruct;
                                ReadFile.StructErrCount++;
                                break;
                        }

                        // index numbers the entries and is what the statCount limit counts.
                        index++;
                    }
                }
            }

            // When exactly 4 bytes remain in the whole stream after this struct, a marker entry
            // holding only that text is appended.
            if (reader.BaseStream.Position == reader.BaseStream.Length - 4L)
            {
                TheStats.Add(new()
                {
                    Value = "IGNORE NULLSPACE MARKER IGNORE",
                });
            }
        }

        /// <summary>
        /// Clamps a read count to the bytes left in the stream. Count 16 with 10 left gives 10, and
        /// a position at or past the end gives 0. A count within range, including a negative one,
        /// is returned unchanged.
        /// </summary>
        private static int Available(BinaryReader reader, int count)
        {
            var remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            return count > remaining ? (int)Math.Max(0L, remaining) : count;
        }
    }

    /// <summary>
    /// Map payload whose key and value types are both given as header indices.
    /// </summary>
    public class MapItem : CoreItem
    {
        public MapItem(int i, BinaryReader reader, int thelength, int tabname, int keyType)
          : base(i, tabname)
        {
            List<HeaderItem> headers = ReadFile.HeadArray;
            // PropertyType is set to the position of the first header whose String is
            // "MapProperty".
            PropertyType = headers.IndexOf(headers.Where(x => x.String == "MapProperty").FirstOrDefault());
            // Skips an int32, reads the value type index, skips 9 bytes, then reads the entry
            // count.
            reader.ReadInt32();
            var valueType = reader.ReadInt32();
            reader.ReadBytes(9);
            var length = reader.ReadInt32();
            // Each entry is handed to ArraySolve.ArrayType twice on the same reader, key type
            // first and value type second, so the two calls must keep this order. thelength is
            // passed unchanged to both.
            for (var entry = 0; entry < length; ++entry)
            {
                ArraySolve.ArrayType(entry, reader, tabname, keyType, this, thelength);
                ArraySolve.ArrayType(entry, reader, tabname, valueType, this, thelength);
            }
        }
    }

    public class OldMapItem : CoreItem
    {
        /// <summary>
        /// Each of tabCount entries starts with a name index and a skipped int32, followed by a
        /// nested StructItem whose layout is tabname. Every child receives the whole thelength as
        /// its budget, so a "None" terminator or that budget ends it.
        /// </summary>
        public OldMapItem(int i, BinaryReader reader, int thelength, int tabname, int tabCount)
          : base(i, tabname)
        {
            List<HeaderItem> headers = ReadFile.HeadArray;
            var index = 0;
            PropertyType = headers.IndexOf(headers.Where(x => x.String == "MapProperty").FirstOrDefault());

            for (var j = 0; j < tabCount; ++j)
            {
                var arraySub = reader.ReadInt32();
                reader.ReadInt32();
                TheStats.Add(new()
                {
                    Index = index,
                    PropertyName = arraySub,
                    PropertyType = tabname,
                    Value = tabname.ToString(),
                });
                TheSubs.Add(new StructItem(index, reader, thelength, arraySub, tabname));
                index++;
            }
        }
    }

    /// <summary>
    /// Reads a table header named by the first int32 and then its rows. TableType records
    /// "Composite" or "Single" and stays null in the other cases.
    /// </summary>
    public class TableItem : CoreItem
    {
        public TableItem(int i, BinaryReader reader, int thelength, int tabname)
          : base(i, tabname)
        {
            List<HeaderItem> headers = ReadFile.HeadArray;
            var tableIndex = reader.ReadInt32();
            switch (headers[tableIndex].String)
            {
                case "ParentTables":
                    TableType = "Composite";
                    // ParentTables: the name is put back so a StructItem with statCount 1 reads
                    // just that one property. "None" serves as both its name and its layout index,
                    // so no fixed layout matches. The table that follows is then parsed by a
                    // recursive TableItem from where that read stopped.
                    reader.BaseStream.Position -= 4;
                    TheSubs.Add(new StructItem(0, reader, thelength, ReadFile.HeadArray.FindIndex(x => x.String == "None"), ReadFile.HeadArray.FindIndex(x => x.String == "None"), 1));
                    TheSubs.Add(new TableItem(0, reader, thelength, tabname));
                    break;
                case "RowStruct":
                    TableType = "Single";
                    reader.ReadBytes(21);
                    // Negative indices point into ReadFile.LinkArray counted from -1 (-1 uses
                    // LinkArray[0], -3 uses LinkArray[2]), and that entry's Connection is stored.
                    // Non-negative values are used as they are. RowStruct gets the same mapping
                    // into SubStruct.
                    PropertyName = tabname < 0 ? ReadFile.LinkArray[-tabname - 1].Connection : tabname;
                    RowStruct = reader.ReadInt32();
                    SubStruct = RowStruct < 0 ? ReadFile.LinkArray[-RowStruct - 1].Connection : RowStruct;
                    reader.ReadBytes(12);
                    // indexTRec is the per-row property count being tried, starting at 110. j
                    // counts rows parsed in the current attempt. start and position are where an
                    // early failure resumes.
                    int rowCount = reader.ReadInt32(), j = 0, indexTRec = 110, start = -1;
                    var position = reader.BaseStream.Position;
                    for (var row = 0; row < rowCount; ++row)
                    {
                        // Once indexTRec falls below 0, no count is left to try and the row loop
                        // stops.
                        if (indexTRec >= 0)
                        {
                            // Each row begins with a name index and an int32 stored as text in
                            // Value.
                            var tabNameIndex = reader.ReadInt32();
                            var Z = reader.ReadInt32();
                            TheStats.Add(new()
                            {
                                Index = j,
                                PropertyName = tabNameIndex,
                                Value = Convert.ToString(Z),
                            });
                            int indexTRec2 = indexTRec;
                            // This loop always exits after one pass, so each row gets a single
                            // parse attempt with the current count.
                            while (indexTRec2 >= 0)
                            {
                                var position3 = reader.BaseStream.Position;
                                try
                                {
                                    // A row is a StructItem with tabname as its layout, limited to
                                    // indexTRec2 properties. An exception from that nested parse
                                    // lands in the catch below.
                                    TheSubs.Add(new StructItem(j, reader, thelength, tabNameIndex, tabname, indexTRec2));
                                    if (j == 0)
                                    {
                                        indexTRec = indexTRec2;
                                    }
                                }
                                catch
                                {
                                    // A failure before row 10 of an attempt is treated as a wrong
                                    // count. indexTRec drops by one, and the last j + 3 stats and
                                    // j + 2 subs are removed (a failure at j = 4 removes 7 and 6).
                                    // The stream returns to position, and row = start makes the
                                    // for increment resume at start + 1, which is row 0 on the
                                    // first attempt. After the break, j++ leaves j at 1.
                                    if (j < 10)
                                    {
                                        row = start;
                                        --indexTRec;
                                        TheStats = new ObservableCollection<SaveObject>(TheStats.Take(TheStats.Count - (j + 3)));
                                        TheSubs = new List<CoreItem>(TheSubs.Take(TheSubs.Count - (j + 2)));
                                        j = 0;
                                        reader.BaseStream.Position = position;
                                        break;
                                    }
                                    // At row 10 or later, row is decremented so the for increment
                                    // revisits it. start and position record this row and the
                                    // offset before its failed parse as the point a later early
                                    // failure returns to, and indexTRec goes back to 110. The
                                    // stream itself is not moved here.
                                    --row;
                                    j = 0;
                                    start = row;
                                    indexTRec = 110;
                                    position = position3;
                                    break;
                                }

                                break;
                            }

                            j++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    break;
                case "None":
                    // Skips 8 bytes and records one length-prefixed string. It then reads a row
                    // count, stores two strings per row in Value2 and Value3, and skips 4 trailing
                    // bytes. These entries carry no index or name.
                    reader.ReadBytes(8);
                    TheStats.Add(new()
                    {
                        Value2 = reader.ReadLengthPrefixedString(),
                    });
                    int rows = reader.ReadInt32();
                    for (var rowIndex = 0; rowIndex < rows; rowIndex++)
                    {
                        TheStats.Add(new()
                        {
                            Value2 = reader.ReadLengthPrefixedString(),
                            Value3 = reader.ReadLengthPrefixedString(),
                        });
                    }

                    reader.ReadBytes(4);
                    break;
                default:
                    // Any other first name leaves the table with no entries, only PropertyName set
                    // to the index of the "None" header.
                    PropertyName = ReadFile.HeadArray.FindIndex(x => x.String == "None");
                    break;
            }
        }

        public string TableType { get; set; }

        /// <summary>
        /// Raw index read in the RowStruct case; SubStruct holds its LinkArray-resolved form.
        /// </summary>
        public int RowStruct { get; set; }
    }
}
