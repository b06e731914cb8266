using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;

namespace FileParser
{
    public class Utils
    {
        // Shows a message box with the given value when a bug is found, provided the code is running in the debug configuration.
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Bug<T>(T check)
        {
            MessageBox.Show(Convert.ToString(check));
        }

        // Writes a new line to the log provided the code is running in the debug configuration.
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Log<T>(T log)
        {
            File.AppendAllText("Log.txt", Convert.ToString(log) + "\n");
        }

        // Writes the log to a file provided the code is running in the debug configuration.
        [System.Diagnostics.Conditional("DEBUG")]
        public static void SaveLog()
        {
            File.AppendAllLines("Log.txt", LogList);
        }

        // Stores the strings to write to the log.
        public static List<string> LogList { get; set; }

        /// <summary>
        /// A string with any character above 127 cannot go through the ASCII encoding, so the whole
        /// string is written as UTF-16 instead.
        /// </summary>
        public static bool ContainsUnicodeCharacter(string input)
        {
            return input.Any(c => c > 127); 
        }

        public static int LogSize = 0;
        public static bool HitSize = false;
        public static bool feedback;

        // A quick function to convert the value of the int back into it's corresponding Catalogue entry's in text form.
        public static string GetConst(int i)
        {
            try
            {
                // Zero points to no entry. A negative value is a String Link, so -3 reads
                // LinkArray[2].
                if (i == 0) 
                    return "BLANK!"; // For error checking.
                else if (i < 0) // If it's negative, it's a String Link
                    return ReadFile.HeadArray[ReadFile.LinkArray[(i * -1) - 1].Connection].String; // Get the string from the String Link entry.
                
                // Pos3 is stored one higher than the array index, so Pos3 = 2 gives "Name_1".
                if (ReadFile.CatArray[i - 1].Pos3 != 0) // If Pos3 is not 0
                    return ReadFile.HeadArray[ReadFile.CatArray[i - 1].Pos2].String + "_" + (ReadFile.CatArray[i - 1].Pos3 - 1).ToString(); // It's an array, so merge Pos2 and a modified Pos3.
                else
                    return ReadFile.HeadArray[ReadFile.CatArray[i - 1].Pos2].String; // If Pos3 is 0, return the entry normally.
                
            }
            catch
            {
                // Any index outside the arrays ends up here instead of throwing.
                return i.ToString() + " (nope)"; // Error checking.
            }
        }

        // A little command to convert a string to a bytearray.
        public static byte[] StringToByte(string word)
        {
            int size = word.Length;

            // Empty text is a zero length prefix with no characters, four zero bytes in all.
            if (size == 0)
                return new byte[4];

            byte[] InfoByte, ByteWord, ByteSize;

            if (Utils.ContainsUnicodeCharacter(word))
            {
                // The prefix counts the terminating null and is negative for UTF-16. "hé" gives -3
                // and 10 bytes, the last two left zero as the terminator.
                InfoByte = new byte[size * 2 + 4 + 2]; 
                ByteSize = BitConverter.GetBytes(-size - 1); // Get the byte array for the size and make it negative.
                ByteWord = Encoding.Unicode.GetBytes(word); // Convert the string to a Byte Array
            }
            else
            {
                // "abc" gives prefix 4 and 8 bytes, the last one the zero terminator.
                InfoByte = new byte[size + 4 + 1]; 
                ByteSize = BitConverter.GetBytes(size + 1);
                ByteWord = Encoding.ASCII.GetBytes(word); // Convert the string to a Byte Array
            }
            Buffer.BlockCopy(ByteSize, 0, InfoByte, 0, 4); // Add ByteSize to the first 4 bytes of InfoByte.
            Buffer.BlockCopy(ByteWord, 0, InfoByte, 4, ByteWord.Length); // Add ByteWord to InfoByte right after the 4 bytes of ByteSize.

            return InfoByte;
        }

        public static byte[] HexToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            // Two hex digits make one byte, so the input needs an even length.
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        // zlib's Adler-32 checksum of a block.
        public static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte value in data)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        // The number in a pasted cell, or the fallback where the cell holds none.
        public static int ParseInt(string text, int fallback)
        {
            return int.TryParse(text?.Trim(), out int value) ? value : fallback;
        }

        public static uint ParseUInt(string text, uint fallback)
        {
            return uint.TryParse(text?.Trim(), out uint value) ? value : fallback;
        }
    }

    public static class BinaryIOExtensions
    {
        public static char[] ReadCharArray(this BinaryReader reader)
        {
            var length = reader.ReadInt32();
            if (length >= 0)
                return reader.ReadChars(length);

            // A negative prefix counts UTF-16 characters at two bytes each.
            var bytes = reader.ReadBytes(length * -2);
            return Encoding.Unicode.GetChars(bytes);
        }

        public static string ReadLengthPrefixedString(this BinaryReader reader)
        {
            // The prefix includes the terminating null, which is trimmed here.
            return new string(ReadCharArray(reader)).TrimEnd('\0');
        }
    }
}
