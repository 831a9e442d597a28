using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace EWD100.Tests
{
    [Collection("Device")]
    public class FirmwareUpdaterTests
    {
        private DeviceFixture fixture;

        public FirmwareUpdaterTests(DeviceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task FileArrivesWholeInBlocks()
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllBytes(fileName, new byte[200]);

            string result = await Update(fileName);

            Assert.Equal("Das Firmwareupdate wurde erfolgreich durchgeführt.", result);
            Assert.True(this.fixture.DevicePrints("0xF4 200"));
            File.Delete(fileName);
        }

        [Fact]
        public async Task MissingFileIsTheResult()
        {
            // The updater reports a missing file as its completion message instead of throwing.
            // StartsWith allows more text to follow the fixed sentence.
            string result = await Update("/nicht/da.enc");

            Assert.StartsWith("Die Firmware-Datei konnte nicht gelesen werden.", result);
        }

        private Task<string> Update(string fileName)
        {
            TaskCompletionSource<string> result = new TaskCompletionSource<string>();
            FirmwareUpdater updater = new FirmwareUpdater();
            // The handler is attached before Start, so even a fast completion still sets the task.
            // Its result is read as text.
            updater.RunWorkerCompleted += (sender, e) => result.SetResult(e.Result.ToString());
            updater.Start(this.fixture.PortName, fileName);
            return result.Task;
        }
    }
}
