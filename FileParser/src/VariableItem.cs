/*
 * Decodes thelength bytes as a run of int tokens, one TheStats row each with a running Index.
 * Non-negative tokens name ReadFile.HeadArray entries, and negative ones select ReadFile.LinkArray
 * entries. Some tokens consume extra bytes before the next token is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FileParser
{
	public class VariableItem : CoreItem
	{
		#region Constructors

		public VariableItem(int i, System.IO.BinaryReader reader, int thelength, int arrayname) : base(i, arrayname)
		{
			List<HeaderItem> myarray = ReadFile.HeadArray;
                int totalnum = 0;
			int FinalPos = (int)reader.BaseStream.Position + thelength;
			// Continues only while at least four bytes remain before the stream's end, as well as
			// before FinalPos.
			while (reader.BaseStream.Position < FinalPos && reader.BaseStream.Position < reader.BaseStream.Length - 3)
			{
				int myint = reader.ReadInt32();
				if (myint < ReadFile.HeadArray.Count && myint >= 0)
				{
					if (myarray[myint].String == "None")
					{
						reader.ReadInt32();
						TheStats.Add(new SaveObject() { Index = totalnum, PropertyName = myint, PropertyType = myint });
					}
					else if (myint == 0)
					{
						// Reached only when HeadArray[0] is not "None"; token 0 is then recorded
						// with PropertyName -1.
						TheStats.Add(new SaveObject() { Index = totalnum, PropertyName = -1, PropertyType = -1 });
					}
					else
					{
						TheStats.Add(new SaveObject() { Index = totalnum, PropertyName = myint, PropertyType = myint });
						switch (myarray[myint].String)
						{
						case "ObjectProperty":
							var tmpobj = TheStats.Last();
							// An ObjectProperty token consumes 17 more bytes: a skipped int, an
							// int kept as Value4, five skipped bytes and an int kept as Value.
							reader.ReadInt32();
							tmpobj.Value4 = Convert.ToString(reader.ReadInt32());
							reader.ReadBytes(5);
							tmpobj.Value = Convert.ToString(reader.ReadInt32());
							break;
						}
					}
				}
				else if (myint < 0 && myint >= -ReadFile.LinkArray.Count)
				{
					// A token of -n maps to LinkArray[n - 1], so -3 selects LinkArray[2].
					TheStats.Add(new SaveObject() { Index = totalnum, PropertyName = ReadFile.LinkArray[myint * -1 - 1].Connection,
						PropertyType = ReadFile.LinkArray[myint * -1 - 1].Connection, Value = "NEGATIVE" });
				}
				else if (myint == 524292)
				{
					reader.ReadInt32();
					TheStats.Add(new SaveObject() { Index = totalnum, PropertyName = -4,
						PropertyType = -4, Value2 = "4 8 4" });
				}
				else
				{
					// Rereads the upper two bytes of the int just read, which hold its high half
					// in little-endian order, so the position ends after that int again. An int at
					// bytes 10 to 13 yields the Int16 from bytes 12 and 13.
					reader.BaseStream.Position = reader.BaseStream.Position - 2;
					myint = reader.ReadInt16();
					TheStats.Add(new SaveObject() { Index = totalnum, PropertyName = -3,
						PropertyType = -3, Value2 = Convert.ToString(myint) });
					
				}
				totalnum++;
			}
		}
		#endregion

		#region Methods

		#endregion
	}
}
