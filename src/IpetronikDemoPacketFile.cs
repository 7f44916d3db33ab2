/*
 * Collects up to 10000 numeric values for one channel during import and then stores them on the
 * node. AddValue is called once per data row and tracks the minimum and maximum; ConvertValues is
 * called once afterwards to pack the list into a base64 parameter and set the channel's display
 * range. InitAfterUserCreate must run first, because it creates the list and seeds the bounds.
 */
using System;
using System.Text;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using System.Collections.Generic;

using IpetronikDemo.Configuration.Properties;

namespace IpetronikDemo
{
    public class IpetronikDemoPacketFile : IMalNodeExtension
    {
        #region MAL

        #region IMalNodeExtension

        public void InitAfterUserCreate()
        {
            doubleValueList = new List<double>(maxDoubleValue * 10);

            // Min and max start at the widest bounds, so the first value sets both.
            doubleValueMin = Double.MaxValue;
            doubleValueMax = Double.MinValue;
        }

        public void InitAfterLoad()
        {
        }

        public void CleanupBeforeUserDelete()
        {
        }

        public IMalNode MalNode
        {
            get { return malNode; }
            set { malNode = value; }
        }

        #endregion IMalNodeExtension

        #endregion MAL

        #region CsvImport

        public void AddValue(double doubleValue)
        {
            // Values beyond the cap are silently dropped.
            if (doubleValueList.Count >= maxDoubleValue)
                return;

            if (Double.IsNaN(doubleValue))
            {
                // NaNs before the first real value are dropped and later ones kept as gaps: NaN,
                // 2, NaN, 5 gives [2, NaN, 5] with min 2 and max 5.
                if (doubleValueList.Count > 0)
                    doubleValueList.Add(doubleValue);
            }
            else
            {
                doubleValueList.Add(doubleValue);
                doubleValueMin = Math.Min(doubleValueMin, doubleValue);
                doubleValueMax = Math.Max(doubleValueMax, doubleValue);
            }
        }

        public void ConvertValues()
        {
            try
            {
                // Each double takes 8 bytes, so three values give a 24-byte buffer filled in list
                // order using the machine's byte order from BitConverter.
                byte[] bytes = new byte[doubleValueList.Count * 8];
                int index = 0;

                foreach (double value in doubleValueList)
                {
                    foreach (byte b in BitConverter.GetBytes(value))
                        bytes[index++] = b;
                }
                // The whole series is stored as one base64 string in the "dataString" parameter.
                malNode.SetParameter("dataString", Convert.ToBase64String(bytes));
                // Without values the channel keeps its display range.
                if (doubleValueList.Count > 0)
                {
                    ((IMalChannel)malNode).DisplayMin = doubleValueMin;
                    ((IMalChannel)malNode).DisplayMax = doubleValueMax;
                }
            }
            catch (Exception e)
            {
                // Failures are only traced, so the import still reports success for this channel.
                malNode.TraceInformation("Import csv - ConvertValues: " + e.ToString());
            }
        }

        #endregion CsvImport

        /// <summary>
        /// Maximum number of values kept per channel.
        /// </summary>
        private const int maxDoubleValue = 10000;

        private IMalNode malNode;
        private List<double> doubleValueList;
        private double doubleValueMin;
        private double doubleValueMax;
    }
}
