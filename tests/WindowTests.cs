/*
 * Checks two parts of the tool's window logic without a device. One test checks that a profile of
 * commands survives an XmlSerializer round trip field by field. The other checks that the index,
 * temperature and resistance validators together accept or reject rows of a program file.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace EWD100.Tests
{
    public class WindowTests
    {
        [Fact]
        public void ProfileSavedAndOpenedAsTheMenuDoes()
        {
            EWD100Profile profile = new EWD100Profile();
            // The commands mix positive, negative and pause data, with descriptions holding Ω, °,
            // comma and point. The round trip must therefore keep signs and non-ASCII text.
            profile.Commands.Add(new EwdCommand(0x10, 4700, "Widerstand(4700 Ω)"));
            profile.Commands.Add(new EwdCommand(0x20, -1950, "Pt 100 (-195 °C)"));
            profile.Commands.Add(new EwdCommand(0x21, 250, "Pt 500 (25 °C)"));
            profile.Commands.Add(new EwdCommand(0x22, 8500, "Pt 1000 (850 °C)"));
            profile.Commands.Add(new EwdCommand(0xFF, 3, "Pause (3 s)"));
            profile.Commands.Add(new EwdCommand(0x30, 225, "NTC 10K (22,5 °C)"));
            profile.Commands.Add(new EwdCommand(0x31, -123, "NTC 100K (-12.3 °C)"));
            XmlSerializer ser = new XmlSerializer(typeof(EWD100Profile));
            StringWriter textWriter = new StringWriter();
            ser.Serialize(textWriter, profile);

            // The profile is read back with DTDs prohibited and no resolver, so the serializer's
            // own output must parse under these settings.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            EWD100Profile opened = (EWD100Profile)ser.Deserialize(XmlReader.Create(new StringReader(textWriter.ToString()), readerSettings));

            // The counts are compared first, so the loop cannot index past the end of the opened
            // list.
            Assert.Equal(profile.Commands.Count, opened.Commands.Count);
            for (int i = 0; i < profile.Commands.Count; i++)
            {
                Assert.Equal(profile.Commands[i].Opcode, opened.Commands[i].Opcode);
                Assert.Equal(profile.Commands[i].Data, opened.Commands[i].Data);
                Assert.Equal(profile.Commands[i].Description, opened.Commands[i].Description);
            }
        }

        /// <summary>
        /// A row of a program file passes the import when all three checks take it, as
        /// MenuOpenProgramm_Click joins them.
        /// </summary>
        [Theory]
        [InlineData(0, "-12,5", "4700", true)]
        [InlineData(399, "3276.7", "8388607", true)]
        [InlineData(400, "20", "4700", false)]
        [InlineData(-1, "20", "4700", false)]
        [InlineData(5, "21.34", "4700", false)]
        [InlineData(5, "20,", "4700", false)]
        [InlineData(5, "-3276.9", "4700", false)]
        [InlineData(5, "20", "0", false)]
        [InlineData(5, "20", "8388608", false)]
        [InlineData(5, "20", "4,7k", false)]
        public void ProgrammImportChecksEachField(int index, string temperature, string resistance, bool valid)
        {
            // The rows keep the index within 0 through 399. Temperatures have at most one decimal
            // after a point or comma, so "21.34", "20," and -3276.9 fail while 3276.7 passes.
            // Resistance must be a whole number from 1 to 8388607. Each false row breaks one field
            // and keeps the other two valid.
            Assert.Equal(valid, IndexExpression.IsValidIndex(index) &&
                ProgrammDegreeExpression.IsValidDegreeValue(temperature) &&
                ResistanceExpression.IsValidResistanceValue(resistance));
        }
    }
}
