/*
 * Turns one binary block into rows of TheStats, all with Index 0. It counts the leading zero ints
 * into theSpace and keeps the following run of non-zero ints. It then keeps a counted list of int
 * triples, one four-byte group and one int. Every remaining whole int before thelength becomes a
 * row as well.
 */
using System;

namespace FileParser
{
	public class BlueprintItem : CoreItem
	{
		public int theSpace;

		#region Constructors

		public BlueprintItem(int i, System.IO.BinaryReader reader, int thelength, int arrayname) : base (i, arrayname)
		{

			while (reader.ReadInt32() == 0)
			{
				theSpace++;
			}

			// The first loop ends by consuming the first non-zero int, so the reader steps back 4
			// bytes to read that int again as the first row.
			reader.BaseStream.Position = reader.BaseStream.Position - 4;
			TheStats.Add(new SaveObject() { Index = 0, Value = Convert.ToString(reader.ReadInt32()) });
    
			// This loop stops at a zero int. Each non-zero int is stepped back over and stored as a
			// row value.
			while (reader.ReadInt32() != 0)
			{
				reader.BaseStream.Position = reader.BaseStream.Position - 4;
				TheStats.Add(new SaveObject() { Index = 0, Value = Convert.ToString(reader.ReadInt32()) });
			}
    
			int howmanyV;
			howmanyV = reader.ReadInt32();
			for (int p = 0; p < howmanyV; p++)
			{
      
				TheStats.Add(new SaveObject() { Index = 0, Value = Convert.ToString(reader.ReadInt32()),
					Value2 = Convert.ToString(reader.ReadInt32()), Value3 = Convert.ToString(reader.ReadInt32())});
			}

			TheStats.Add(new SaveObject() { Index = 0, Value = Convert.ToString(reader.ReadByte()), Value2 = Convert.ToString(reader.ReadByte()),
				Value3 = Convert.ToString(reader.ReadByte()), Value4 = Convert.ToString(reader.ReadByte()) });
    
			TheStats.Add(new SaveObject() { Index = 0, Value = Convert.ToString(reader.ReadInt32()) });
    
			int howmanyL;
			// thelength is compared with the absolute stream position, so it acts as the block's
			// end offset. At position 180 with thelength 200, howmanyL is 5, and one to three
			// trailing bytes would be left unread by the division.
			howmanyL = (thelength - (int)reader.BaseStream.Position) / 4; // (Not the number!)
			for (int p = 0; p < howmanyL; p++)
			{
      
				TheStats.Add(new SaveObject() { Index = 0, Value = Convert.ToString(reader.ReadInt32())});
			}

		}

		#endregion

		#region Methods

		#endregion
	}
}
