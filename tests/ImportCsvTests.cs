/*
 * Tests the module's CSV import from the outside. Each test writes windows-1252 text into its own
 * temporary folder, calls ImportCsv on a module built by Program.CreateModule, and then checks the
 * returned message, the child channels, their decoded values and their display ranges. The folder
 * is created when the test class is constructed and deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IpetronikDemo.Configuration.Properties;
using IpetronikDemo.Example;
using Xunit;

namespace IpetronikDemo.Tests
{
    public class ImportCsvTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Import(MalNode module, string text)
        {
            string fileName = Path.Combine(folder, "table.csv");
            // A null text writes no file, so the import is run on a path that does not exist.
            if (text != null)
                File.WriteAllBytes(fileName, Encoding.GetEncoding("windows-1252").GetBytes(text));
            return ((IpetronikDemoModulePeriodic)module.Extension).ImportCsv(fileName);
        }

        [Fact]
        public void ImportCreatesOneChannelPerNamedColumn()
        {
            MalNode module = Program.CreateModule();

            // The layout is a title, a \Data: line, a names row, a blank line, a units row, then
            // rows with decimal commas. The empty name and Time.X get no channel, "abc" becomes
            // NaN, and the blank line ends the data, so the row starting with 7 is not read.
            string result = Import(module, "Title\r\n\\Data:\r\n\"Temp \u00b0C\";\"Time.X\";;\"Speed\"\r\n\r\nC;s;;km/h\r\n"
                + "1,5;0;;2\r\n2,25;1;;abc\r\n-3;2;;4\r\n\r\n7;3;;8\r\n");

            Assert.Equal("", result);
            Assert.Equal(new[] { "Temp \u00b0C", "Speed" }, module.Children.Select(c => c.Name));
            MalNode temp = module.Children[0], speed = module.Children[1];
            Assert.Equal(new[] { 1.5, 2.25, -3 }, Program.ReadValues(temp));
            Assert.Equal(new[] { 2, double.NaN, 4 }, Program.ReadValues(speed));
            Assert.Equal((-3, 2.25), (temp.DisplayMin, temp.DisplayMax));
            // Speed's range of 2 to 4 shows that the NaN value is left out of min and max.
            Assert.Equal((2, 4), (speed.DisplayMin, speed.DisplayMax));
            // Opening the file with FileShare.None succeeds only if the import has closed it.
            File.Open(Path.Combine(folder, "table.csv"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void RowWithFewerCellsThanNamesFailsAndTraces()
        {
            MalNode module = Program.CreateModule();
            StringWriter trace = new StringWriter();
            TextWriter error = Console.Error;
            // Traces go to standard error, so redirecting it captures the exception name.
            Console.SetError(trace);
            try
            {
                // The data row "1" has one cell for two names.
                Assert.Equal(Resources.IMPORT_FAILED, Import(module, "\\Data:\r\nA;B\r\n\r\nu;u\r\n1\r\n"));
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.False(string.IsNullOrEmpty(Resources.IMPORT_FAILED));
            Assert.Contains("IndexOutOfRangeException", trace.ToString());
        }

        /// <summary>
        /// The three cases are a missing file, text without a \Data: line, and text without the
        /// blank line after the names.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("A;B\r\n\r\nu;u\r\n1;2\r\n")]
        [InlineData("\\Data:\r\nA;B\r\nu;u\r\n1;2\r\n")]
        public void FileWithoutUsableHeaderAddsNoChannel(string text)
        {
            MalNode module = Program.CreateModule();

            Assert.Equal("", Import(module, text));
            Assert.Empty(module.Children);
        }

        [Fact]
        public void ChannelSkipsLeadingNaNAndKeepsAtMost10000Values()
        {
            MalNode module = Program.CreateModule();
            // The two leading x values are skipped, but the later x is kept as NaN. That gives 1,
            // NaN, then 2 to 9999, which is exactly 10000 values, so 99999 is dropped.
            StringBuilder text = new StringBuilder("\\Data:\r\nV\r\n\r\nu\r\nx\r\nx\r\n1\r\nx\r\n");
            for (int i = 2; i <= 9999; i++)
                text.Append(i).Append("\r\n");
            text.Append("99999\r\n");

            Assert.Equal("", Import(module, text.ToString()));
            double[] values = Program.ReadValues(module.Children[0]);
            Assert.Equal(10000, values.Length);
            Assert.Equal(new[] { 1, double.NaN, 2 }, values.Take(3));
            Assert.Equal(9999, values[9999]);
            Assert.Equal((1, 9999), (module.Children[0].DisplayMin, module.Children[0].DisplayMax));
        }
    }
}
