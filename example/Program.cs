using System;
using System.Collections.Generic;
using System.Globalization;
using IPETRONIK.IPEmotion.Acquisition.MalApi;

namespace IpetronikDemo.Example
{
    /// <summary>
    /// Plays the host's part: creates the module node, imports the CSV file given on the command
    /// line and prints each channel with its values and display range.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE.csv");
                return 1;
            }

            MalNode module = CreateModule();
            string result = ((IpetronikDemoModulePeriodic)module.Extension).ImportCsv(args[0]);
            if (result.Length > 0)
                Console.WriteLine(result);

            foreach (MalNode channel in module.Children)
            {
                string values = string.Join(" ", Array.ConvertAll(ReadValues(channel), v => v.ToString(CultureInfo.InvariantCulture)));
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1} [{2} .. {3}]",
                    channel.Name, values, channel.DisplayMin, channel.DisplayMax));
            }
            return 0;
        }

        public static MalNode CreateModule()
        {
            Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
            componentTypes.Add("File", typeof(IpetronikDemoPacketFile));
            return new MalNode(new IpetronikDemoModulePeriodic(), componentTypes);
        }

        /// <summary>
        /// Decodes the channel's dataString parameter (Base64 of 8-byte doubles); a channel
        /// without one has no values.
        /// </summary>
        public static double[] ReadValues(MalNode channel)
        {
            if (!channel.Parameters.TryGetValue("dataString", out string dataString))
                return new double[0];

            byte[] bytes = Convert.FromBase64String(dataString);
            double[] values = new double[bytes.Length / 8];
            for (int i = 0; i < values.Length; i++)
                values[i] = BitConverter.ToDouble(bytes, i * 8);
            return values;
        }
    }
}
