/*
 * Runs the command-line tool with parameters and checks both what it prints and whether the device
 * reported a command, through a fixture shared by the Device collection. The fixture gives the
 * port's name and counts the device's printed lines, so a refused parameter is shown to send
 * nothing when that count stays the same.
 */
using Xunit;

namespace EWD100.Tests
{
    /// <summary>
    /// xUnit shares one DeviceFixture across the classes in this collection and does not run them
    /// in parallel.
    /// </summary>
    [Collection("Device")]
    public class CommandLineToolTests
    {
        private DeviceFixture fixture;

        public CommandLineToolTests(DeviceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Temperatures reach the device in tenths, so pt100=25 is printed as 250; ntc100k also
        /// takes a comma, -12,3 giving -123.
        /// </summary>
        [Theory]
        [InlineData("resistance=4700", "0x10 4700")]
        [InlineData("pt100=25", "0x20 250")]
        [InlineData("pt500=-195", "0x21 -1950")]
        [InlineData("pt1000=850", "0x22 8500")]
        [InlineData("ntc10k=22.5", "0x30 225")]
        [InlineData("ntc100k=-12,3", "0x31 -123")]
        public void SetsValueOfEachKind(string parameter, string deviceLine)
        {
            string output = this.fixture.RunTool("portname=" + this.fixture.PortName, parameter);

            Assert.Equal("", output);
            Assert.True(this.fixture.DevicePrints(deviceLine));
        }

        [Fact]
        public void VersionPrintsBothVersions()
        {
            string output = this.fixture.RunTool("portname=" + this.fixture.PortName, "version");

            // 1.0.300 and 2.1.1000 come from the device's version bytes, the builds as high and
            // low byte: 0x01, 0x2C is 300 and 0x03, 0xE8 is 1000.
            Assert.Equal("Bootloader Version: 1.0.300\r\nApplication Version: 2.1.1000\n", output);
        }

        [Fact]
        public void VersionWithoutAnswerSaysSo()
        {
            string output = this.fixture.RunTool("portname=/dev/ttyNoDevice", "version");

            Assert.EndsWith("Die Version konnte nicht gelesen werden\n", output);
        }

        [Fact]
        public void HelpPrintsParameters()
        {
            string output = this.fixture.RunTool("help");

            Assert.StartsWith("Parameter:\nportname ", output);
            Assert.Contains("version     Zeigt", output);
            Assert.DoesNotContain("Ungültiger Parameter!", output);
        }

        [Fact]
        public void FindsPortByDescription()
        {
            // Without portname the tool finds the device's port itself and names it in its output.
            string output = this.fixture.RunTool("pt100=-40");

            Assert.Equal("Es wurde das Gerät an COM-Port " + this.fixture.PortName + " konfiguriert.\n", output);
            Assert.True(this.fixture.DevicePrints("0x20 -400"));
        }

        /// <summary>
        /// Each case fails a rule: 0 is below 1 ohm, 12 isn't divisible by 5, 130 is above 125.0,
        /// temperature isn't a parameter, and portname plus two values exceed two.
        /// </summary>
        [Theory]
        [InlineData("resistance=0", "Widerstand liegt nicht im Wertebereich von 1 bis 8 388 607")]
        [InlineData("pt100=12", "Der Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein")]
        [InlineData("ntc10k=130", "Der NTC Temperaturwert muss zwischen -40.0 und 125.0 liegen und maximal eine Nachkommastelle haben")]
        [InlineData("temperature=20", "Ungültiger Parameter!")]
        [InlineData("pt100=25 pt500=25", "Zu viele Parameter! Es ist maximal möglich 2 Parameter mitzugeben.")]
        public void RefusesParametersWithoutSending(string parameters, string message)
        {
            int deviceLines = this.fixture.DeviceLineCount;

            string output = this.fixture.RunTool(("portname=" + this.fixture.PortName + " " + parameters).Split(' '));

            Assert.StartsWith(message + "\n", output);
            Assert.Equal(deviceLines, this.fixture.DeviceLineCount);
        }

        [Theory]
        [InlineData("pt100=abc")]
        [InlineData("pt500=abc")]
        [InlineData("pt1000=abc")]
        [InlineData("ntc10k=abc")]
        [InlineData("ntc100k=abc")]
        public void RefusesValuesThatAreNoNumbersWithoutSending(string parameter)
        {
            int deviceLines = this.fixture.DeviceLineCount;

            string output = this.fixture.RunTool("portname=" + this.fixture.PortName, parameter);

            Assert.StartsWith("Gültigen Zahlenwert angeben! ", output);
            Assert.Equal(deviceLines, this.fixture.DeviceLineCount);
        }
    }
}
