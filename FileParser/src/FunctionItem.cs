/*
 * Turns a function's binary body into TheStats rows, one or more per instruction. The constructor
 * first reads a header whose layout depends on ReadFile.VType, and from it derives FinalPos, the
 * offset where the instruction stream ends. It then reads one opcode byte at a time and lets the
 * switch consume that opcode's operands. Each row is tagged with the opcode's offset and a running
 * index cou. Names come from the shared ReadFile.HeadArray and ReadFile.CatArray, and many ints
 * pass through Utils.GetConst. An unrecognised opcode stops decoding and increments the shared
 * ReadFile.FunErrCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FileParser
{
	public class FunctionItem : CoreItem
	{



		#region Constructors

		public FunctionItem(int i, BinaryReader reader, int thelength, int arrayname) : base (i, arrayname)
		{
			// Every row carries this index as both PropertyName and PropertyType; List.FindIndex
			// yields -1 when no header entry reads "None".
			int ThisArrayName = ReadFile.HeadArray.FindIndex(u => u.String == "None");

			int FinalPos = 0;
			int cou = 0;

			// When VType is above 2, the header is 16 skipped bytes, then a count, that many ints,
			// a length and one more int.
			if (ReadFile.VType > 2)
			{
				reader.ReadBytes(16);
				int j, theinttmp;
				j = reader.ReadInt32();
				theinttmp = 0;
				// Each int is a 1-based index into CatArray, so 1 maps to CatArray[0], whose Pos2
				// in turn indexes HeadArray for the row's Value3 text. A count of 0 adds no rows
				// here.
				for (int r = 0; r < j; r++)
				{
					theinttmp = reader.ReadInt32();
					// Value4 is evaluated after the ReadInt32 above it, so it records the offset
					// just past that int rather than the int's start.
					TheStats.Add(new SaveObject() { Index = cou, PropertyName = ThisArrayName, 
						PropertyType = ThisArrayName, 
						Value = Convert.ToString(theinttmp), 
						Value3 = ReadFile.HeadArray[ReadFile.CatArray[theinttmp - 1].Pos2].String,
						Value4 = Convert.ToString((int) reader.BaseStream.Position)
					});
					cou++;
				}
				int thelen;
				thelen = reader.ReadInt32();
				// FinalPos is counted from just after the length field, so the int read next lies
				// inside that length. With the position at 100 and thelen 50, FinalPos is 150 and
				// opcodes start at 104.
				FinalPos = (int) reader.BaseStream.Position + thelen;
				reader.ReadInt32();
			}
			else
			{
				// For VType 2 or lower, the header is 12 skipped bytes followed by fields that are
				// each kept as a row. Index = cou++ stores the current count and then advances it.
				reader.ReadBytes(12);
				TheStats.Add(new SaveObject() { Index = cou++, PropertyName = ThisArrayName, PropertyType = ThisArrayName, 
					Value = Convert.ToString(reader.ReadInt32()) });
				TheStats.Add(new SaveObject()
				{
					Index = cou++,
					PropertyName = ThisArrayName,
					PropertyType = ThisArrayName,
					Value = Convert.ToString(reader.ReadInt32())
				});
				TheStats.Add(new SaveObject()
				{
					Index = cou++,
					PropertyName = ThisArrayName,
					PropertyType = ThisArrayName,
					Value = Convert.ToString(reader.ReadInt32())
				});
				TheStats.Add(new SaveObject()
				{
					Index = cou++,
					PropertyName = ThisArrayName,
					PropertyType = ThisArrayName,
					Value = Convert.ToString(reader.ReadInt32())
				});
				int thelen;
				// thelen is both kept as a row and used later to compute FinalPos.
				thelen = reader.ReadInt32();
				TheStats.Add(new SaveObject()
				{
					Index = cou++,
					PropertyName = ThisArrayName,
					PropertyType = ThisArrayName,
					Value = Convert.ToString(thelen)
				});
				// Two Int16 fields follow, and the second one, thelen2, also decides whether an
				// extra byte is read.
				TheStats.Add(new SaveObject() {Index = cou++, PropertyName = ThisArrayName, PropertyType = ThisArrayName, 
					Value = Convert.ToString(reader.ReadInt16()) });
				int thelen2;
				thelen2 = reader.ReadInt16();
				TheStats.Add(new SaveObject()
				{
					Index = cou++,
					PropertyName = ThisArrayName,
					PropertyType = ThisArrayName,
					Value = Convert.ToString(thelen2)
				});
				TheStats.Add(new SaveObject() {Index = cou++, PropertyName = ThisArrayName, PropertyType = ThisArrayName, 
					Value = Convert.ToString(reader.ReadByte()) });
				// The extra byte is present only when the second Int16 is positive.
				if (thelen2 > 0)
				{
					TheStats.Add(new SaveObject()
					{
						Index = cou++,
						PropertyName = ThisArrayName,
						PropertyType = ThisArrayName,
						Value = Convert.ToString(reader.ReadByte())
					});
				}

				// Here FinalPos is measured after every header field, so thelen covers only the
				// bytes that follow them.
				FinalPos = (int)reader.BaseStream.Position + thelen;
			}

			// These locals live outside the loop, so a value left by one instruction is still
			// present when the next instruction starts.
			string tmpconvertstr = "";
			int myInt;			
			int opcodeOffset = 0;
			int opcode = 0;
			int myoper = 0;
			byte meByte;

			// Stops at FinalPos or when fewer than nine bytes remain in the stream. The check runs
			// only before each opcode, so an instruction that starts before FinalPos reads all of
			// its operands even if they run past it.
			while (reader.BaseStream.Position < FinalPos && reader.BaseStream.Position < reader.BaseStream.Length - 8)
			{
				// opcodeOffset is the file offset of the opcode byte itself. It is stored as Value4 on
				// every row so that each row can be traced back to its place in the file.
				opcodeOffset = (int)reader.BaseStream.Position;
				opcode = reader.ReadByte();
				// Each case must consume exactly its operand bytes; reading one byte too many or
				// too few shifts every later opcode.
				switch (opcode)
				{

				case 0: // true / list

					{

						// One four-byte operand, shown as text through Utils.GetConst.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
						});
					}
					break;

				case 1: // variable

					{

						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
                            Value3 = "*Variable*",
                            Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
						});
					}
					break;

				case 4: // finish object

					{
						// The six operand bytes are kept as hyphen-separated hex pairs produced by
						// BitConverter.ToString.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = "*~*Fin*~*",
                            Value3 = BitConverter.ToString(reader.ReadBytes(6)),
                            Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
                    }
					break;

				case 6: // jump forward if true

					{
						// The jump operand is kept as the raw int, not passed through
						// Utils.GetConst.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadInt32()),
							Value3 = "*Go To True (If above statement)*",
							Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 7: // jump forward if false

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadInt32()),
							Value3 = "*Go To False (If below statement)*",
							Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 12: // unknown skip

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
                            Value3 = "*UNKNOWN SKIP*",
                            Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 15: // set variable

					{
						// myInt is kept twice: in Value through Utils.GetConst and in Value2 as
						// the plain number.
						myInt = reader.ReadInt32();

						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(myInt),
							Value2 = Convert.ToString(myInt),
							Value3 = "*Set Variable*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode 
						});

						// The byte after the int is checked for an inline operand of kind 0 or 1.
						// Those rows show offset opcodeOffset + 5, which is the opcode byte plus the
						// 4-byte int.
						myoper = reader.ReadByte();
                        // An operand row shares the Set Variable row's Index. It takes TheType 0
                        // or 1 from the operand kind rather than from the opcode.
                        if (myoper == 0)
                        {
                            TheStats.Add(new SaveObject()
                            {
                                Index = cou,
                                PropertyName = ThisArrayName,
                                PropertyType = ThisArrayName,
                                Value = Utils.GetConst(reader.ReadInt32()),
								Value3 = "*Function Value*",
								Value4 = Convert.ToString(opcodeOffset + 5),
                                TheType = 0
                            });
                        }
                        else if (myoper == 1)
                        {
                            TheStats.Add(new SaveObject()
                            {
                                Index = cou,
                                PropertyName = ThisArrayName,
                                PropertyType = ThisArrayName,
                                Value = Utils.GetConst(reader.ReadInt32()),
								Value3 = "*Custom Value*",
								Value4 = Convert.ToString(opcodeOffset + 5),
                                TheType = 1
                            });
                        }
                        else
                        {
                            // Any other byte is not an operand, so stepping back one byte lets the
                            // next iteration read it as an opcode.
                            reader.BaseStream.Position = reader.BaseStream.Position - 1;
                        }
					}
					break;

				case 20: // Do nothing == null pass

					{
						// No operand follows: only the opcode byte is consumed, and its number is
						// kept in Value2.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 22: // no more statements, object END 

					{
						// Only the opcode byte is consumed. Reaching it does not stop the loop,
						// which runs on until FinalPos or the stream limit.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value2 = "*~*End*~*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 23:

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 25:

					{
						// The byte after the opcode picks the operand layout, and every row of
						// this case shows the same opcode offset. After the opcode, the bytes 25,
						// 25, X yield five rows (triple, byte, triple, byte, triple) with X in
						// each Value3. The bytes 25, Y, with Y not 25, yield three rows showing Y.
						myoper = reader.ReadByte();

						if (myoper == 25)
						{
							// If this next byte is also 25, one more byte is read and a triple row
							// plus a byte row come first. Either way, myoper ends up as the last
							// byte read.
							myoper = reader.ReadByte();
							if (myoper == 25)
							{
								myoper = reader.ReadByte();
								// Object initializers run in written order, so Value, Value2 and
								// Value3 take the three ints in stream order. Swapping them would
								// change which int lands in which field.
								TheStats.Add(new SaveObject()
								{
									Index = cou,
									PropertyName = ThisArrayName,
									PropertyType = ThisArrayName,
                                    Value = Utils.GetConst(reader.ReadInt32()),
                                    Value2 = Convert.ToString(reader.ReadInt32()),
									Value3 = Utils.GetConst(reader.ReadInt32()) + " - " + myoper.ToString(),
                                    Value4 = Convert.ToString(opcodeOffset),
                                    TheType = opcode
                                });
								// cou is advanced inside this case so that each of its rows gets
								// its own Index; the last row takes the increment after the
								// switch.
								cou++;
								TheStats.Add(new SaveObject()
								{
									Index = cou,
									PropertyName = ThisArrayName,
									PropertyType = ThisArrayName,
									Value2 = Convert.ToString(reader.ReadByte()),
									Value4 = Convert.ToString(opcodeOffset),
									TheType = opcode
								});
								cou++;
							}
                            TheStats.Add(new SaveObject()
                            {
                                Index = cou,
                                PropertyName = ThisArrayName,
                                PropertyType = ThisArrayName,
                                Value = Utils.GetConst(reader.ReadInt32()),
                                Value2 = Convert.ToString(reader.ReadInt32()),
								Value3 = Utils.GetConst(reader.ReadInt32()) + " - " + myoper.ToString(),
								Value4 = Convert.ToString(opcodeOffset),
                                TheType = opcode
                            });
							cou++;
							TheStats.Add(new SaveObject()
							{
								Index = cou,
								PropertyName = ThisArrayName,
								PropertyType = ThisArrayName,
								Value2 = Convert.ToString(reader.ReadByte()),
								Value4 = Convert.ToString(opcodeOffset),
								TheType = opcode
							});
							cou++;

							TheStats.Add(new SaveObject()
                            {
                                Index = cou,
                                PropertyName = ThisArrayName,
                                PropertyType = ThisArrayName,
                                Value = Utils.GetConst(reader.ReadInt32()),
                                Value2 = Convert.ToString(reader.ReadInt32()),
								Value3 = Utils.GetConst(reader.ReadInt32()) + " - " + myoper.ToString(),
								Value4 = Convert.ToString(opcodeOffset),
                                TheType = opcode
                            });
						}
						else if (myoper == 23)
						{
							// Sub-byte 23 reads two ints only, with no middle Value2 int.
							TheStats.Add(new SaveObject()
							{
								Index = cou,
								PropertyName = ThisArrayName,
								PropertyType = ThisArrayName,
								Value = Utils.GetConst(reader.ReadInt32()),
								Value3 = Utils.GetConst(reader.ReadInt32()) + " - " + myoper.ToString(),
								Value4 = Convert.ToString(opcodeOffset),
								TheType = opcode
							});
						}
						else if (myoper == 105)
						{
							// Sub-byte 105 reads two raw bytes and marks the row with TheType 105
							// instead of the opcode.
							TheStats.Add(new SaveObject()
							{
								Index = cou,
								PropertyName = ThisArrayName,
								PropertyType = ThisArrayName,
								Value2 = Convert.ToString(myoper),
								Value3 = BitConverter.ToString(reader.ReadBytes(2)),
                                Value4 = Convert.ToString(opcodeOffset),
								TheType = 105
							});
						}
                        else
                        {

                            // Any other sub-byte is followed by the same three-int layout, with
                            // that byte appended to Value3.
                            TheStats.Add(new SaveObject()
                            {
                                Index = cou,
                                PropertyName = ThisArrayName,
                                PropertyType = ThisArrayName,
                                Value = Utils.GetConst(reader.ReadInt32()),
                                Value2 = Convert.ToString(reader.ReadInt32()),
                                Value3 = Utils.GetConst(reader.ReadInt32()) + " - " + myoper.ToString(),
                                Value4 = Convert.ToString(opcodeOffset),
                                TheType = opcode
                            });
                        }

					}
					break;

				case 27: // global text

					{
						// The first int indexes HeadArray directly, counting from 0, and the
						// second int is appended to Value3 as a number.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = ReadFile.HeadArray[reader.ReadInt32()].String,
                            Value3 = "*Name from Header* - " + Convert.ToString(reader.ReadInt32()),
                            Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 28: // variable link to variable

					{
						// Only one int is read, and unlike case 15 it is not kept as a plain
						// number.
						myInt = reader.ReadInt32();
                        TheStats.Add(new SaveObject()
                        {
                            Index = cou,
                            PropertyName = ThisArrayName,
                            PropertyType = ThisArrayName,
                            Value = Utils.GetConst(myInt),
                            Value3 = "*Name from Link*",
                            Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 29: // INT

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadInt32()),
							Value3 = "*Int*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 30: // FLOAT

					{
						// ReadSingle takes four bytes. Convert.ToString formats the float with the
						// current culture, so the decimal separator can differ between machines.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadSingle()),
							Value3 = "*Float*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 31:

					{
						// Reads a zero-terminated string with one char per byte, so each byte maps
						// to the code point of the same value. The terminating zero is consumed
						// but not stored, and a leading zero gives an empty Value.
						meByte = reader.ReadByte();
						var theString = new List<char>();

						while (meByte != 0)
						{
							theString.Add((char)meByte);
							meByte = reader.ReadByte();
						}

						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value = String.Join("", theString),
                            Value3 = "*String*",
                            Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 32:

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value = Utils.GetConst(reader.ReadInt32()),
                            Value3 = "*NameProperty*",
                            Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 33: // names

					{
						// Same two-int layout as opcode 27: a HeadArray index, then a number
						// appended to Value3.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value = ReadFile.HeadArray[reader.ReadInt32()].String,
                            Value3 = "*Name from Header* - " + Convert.ToString(reader.ReadInt32()),
                            Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 34: // Rotation

					{
						// Three floats, twelve bytes in all, joined with " - " in read order.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadSingle()) + " - " + Convert.ToString(reader.ReadSingle()) + " - " + Convert.ToString(reader.ReadSingle()),
							Value3 = "*Rotation*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 35: // Vector

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadSingle()) + " - " + Convert.ToString(reader.ReadSingle()) + " - " + Convert.ToString(reader.ReadSingle()),
							Value3 = "*Vector*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 36:

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadByte()),
							Value3 = "*Byte*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 39: // boolean

					{
						// No operand bytes follow; the opcode itself decides the Yes or No text.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = "Yes",
							Value3 = "*Boolean Yes*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 40: // boolean

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = "No",
							Value3 = "*Boolean No*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;
					

				case 41: // string?

					{
						// Only the byte values 0, 1 and 2 set tmpconvertstr. For any other byte,
						// the row repeats the label left by an earlier case 41 row, or the empty
						// string if there was none.
						meByte = reader.ReadByte();
						if (meByte == 0) {
							tmpconvertstr = "Empty string";
						}
						if (meByte == 1) {
							tmpconvertstr = "Localised string";
						}
						if (meByte == 2) {
							tmpconvertstr = "Non-Localised string";
						}

						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(meByte),
							Value3 = tmpconvertstr,
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
						});
					}
					break;

				case 42: // NONE parameter

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value3 = "Empty?",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 46: // Class reference

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value3 = "*Class Reference*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 47: // Object reference

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value2 = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 48: // object reference 0

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 49: // variable?

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 50: // jump forward (casting?)

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 55:

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value2 = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
                            TheType = opcode
                        });
					}
					break;

				case 56: // end function

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 63: // ERR

					{
						// Seven operand bytes are kept as hex text, so the instruction spans eight
						// bytes including its opcode.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value2 = Convert.ToString(opcode),
							Value3 = BitConverter.ToString(reader.ReadBytes(7)),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}


					break;

				case 65: // something to do with variables

					{
						// One float operand, formatted with the current culture as in case 30.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadSingle()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 66: // also variable?

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;
				case 69: // blueprint spawner

					{
						// Two raw ints become two rows that share one Index, because cou only
						// advances after the switch.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
						});
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
						});
					}
					break;

				case 70: // unknown value variable

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 71: // breaks out of loops

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 72: // constant

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 76: // NAMESPACE

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Convert.ToString(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 77: // Loop with list

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value2 = Convert.ToString(opcode),
							Value3 = "*Line Terminates*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;
       
				case 78: // Object start

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value2 = "*~*Start*~*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
						});
					}
					break;

				case 79: // Obj to o (pointer)

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 91: // local / var in function var

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 92: // config sorta

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 95: // Variable from copy? Flow access?

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;
				case 97: // Bool set (v2)

					{
						// One sub-byte is followed by three ints. Unlike the triples of case 25,
						// the third int is shown as a plain number rather than through
						// Utils.GetConst.
						myoper = reader.ReadByte();
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value2 = Convert.ToString(reader.ReadInt32()),
							Value3 = Convert.ToString(reader.ReadInt32()) + " - " + myoper.ToString(),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 98: // Exits out of loops

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
                            Value2 = Convert.ToString(opcode),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 99: // set variable by name
				{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 100: // set variable by link
				{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;

				case 104: // Another link to name via objectvalue

					{
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value = Utils.GetConst(reader.ReadInt32()),
							Value3 = "*Name from Link*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
					}
					break;
					
				case 105: // escaping (data)

					{
						// This row marks the start of a skipped region; none of the skipped bytes
						// are kept in any row.
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value2 = Convert.ToString(opcode),
							Value3 = "*Escaping*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = opcode
                        });
						// Bytes after 105 are discarded up to and including the first byte equal
						// to 22, wherever it falls. The scan ignores FinalPos, and ReadByte throws
						// EndOfStreamException if the stream ends first.
						meByte = reader.ReadByte();
						while (meByte != 22)  // Escaping - Garbage functions between 105 and 22
						{
							meByte = reader.ReadByte();
						}
						// The closing row gets its own Index and TheType 22. It keeps the 105
						// opcode's offset, because the position of the 22 byte is not recorded.
						cou++;
						TheStats.Add(new SaveObject()
						{
							Index = cou,
							PropertyName = ThisArrayName,
							PropertyType = ThisArrayName,
							Value3 = "*End*",
							Value4 = Convert.ToString(opcodeOffset),
							TheType = 22
                        });
					}
					break;

				default:
					// TheType 999 marks the row as undecoded; no opcode byte can equal it, since a
					// byte ranges from 0 to 255.
					TheStats.Add(new SaveObject() { Index = cou, PropertyName = ThisArrayName, PropertyType = ThisArrayName, 
						Value = "INCOMPLETE ERROR", Value3 = "INCOMPLETE ERROR", Value4 = Convert.ToString(opcodeOffset), 
						TheType = 999 }); // INCOMPLETE ERROR
					// Without a known operand size the following bytes cannot be aligned, so the
					// reader jumps to FinalPos and the loop ends at its next check.
					// ReadFile.FunErrCount is shared, so it totals these stops over every
					// FunctionItem built.
					reader.BaseStream.Position = FinalPos; // We can't determine the actual value
					ReadFile.FunErrCount++;
					break;
				}
				// cou advances once per instruction, after all of its rows, so rows added within
				// one case share an Index unless that case advanced cou itself.
				cou++;
			}
		}

		#endregion

		#region Methods



		#endregion

	}
}
