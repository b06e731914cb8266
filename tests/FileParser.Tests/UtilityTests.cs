using System.IO;
using System.Text;
using Xunit;

namespace FileParser.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void NameHashesAreThoseARealPackageStores()
        {
            Assert.Equal(0x0DC503F4u, CRCGenerator.GenerateHash("None"));
            Assert.Equal(0x69E3B049u, CRCGenerator.GenerateHash("ArrayProperty"));
            Assert.Equal(0xFC9C0030u, CRCGenerator.GenerateHash("StructProperty"));
            Assert.Equal(0xCD028C93u, CRCGenerator.GenerateHash("RichCurveKey"));
            Assert.Equal(0x49854086u, CRCGenerator.GenerateHash("/Script/Engine"));
            Assert.Equal(0xE5A1F860u, CRCGenerator.GenerateHash("/Game/Items/ResourceProgressCurve"));
        }

        [Fact]
        public void LengthPrefixedStringsReadBack()
        {
            foreach (string text in new[] { "abc", "hé", "" })
            {
                byte[] bytes = Utils.StringToByte(text);
                var reader = new BinaryReader(new MemoryStream(bytes));
                Assert.Equal(text, reader.ReadLengthPrefixedString());
                Assert.Equal(bytes.Length, reader.BaseStream.Position);
            }
        }

        [Fact]
        public void PakBlockChecksumIsAdler32()
        {
            Assert.Equal(0x11E60398u, Utils.Adler32(Encoding.ASCII.GetBytes("Wikipedia")));
        }
    }
}
