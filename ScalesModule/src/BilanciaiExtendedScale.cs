using AuroraPlugin;
using System;
using System.Diagnostics;
using System.Globalization;

namespace ScalesModule
{
    public class BilanciaiExtendedScale : BaseScale
    {
        public override Guid Id => Guid.Parse("C6D4FE29-16DB-49A5-8182-278AB14059FB");

        public BilanciaiExtendedScale(IHostInterface host) : base(host)
        {
            this.Name = "Bilanciai Extended";
            this.Description = "Bilanciai Extended Format.";
            this.HasAdvancedConfiguration = false;
        }

        protected override void ProcessFrame(string data)
        {
            try
            {
                // Status byte is at index 25, so at least 26 chars are required.
                if (data.Length < 26) return;

                Units = "lb";

                // 1. Weight: Indices 2-10 (9 chars)
                decimal weight = decimal.Parse(data.Substring(2, 9).Trim(), CultureInfo.InvariantCulture);
                
                // 2. Tare: Indices 13-20 (8 chars)
                decimal tare = decimal.Parse(data.Substring(13, 8).Trim(), CultureInfo.InvariantCulture);

                // Calculate Gross
                // Extended mode sends Net as primary weight (Index 2). 
                // We need to calculate Gross = Net + Tare.
                Gross = weight + tare;
                Tare = tare;

                Status = ScaleState.OK; // default

                // Status is at index 25
                byte statusBits = (byte)data[25];
                if ((statusBits & 0x04) == 0x04) Status = ScaleState.Overload;
                
                // Motion: Active LOW (0=Motion, 1=Stable/Normal)
                Motion = (statusBits & 0x02) != 0x02;
                IsStable = !Motion;

                if ((statusBits & 0x04) == 0x04) Status = ScaleState.Error;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("BilanciaiExtendedScale.ProcessFrame: " + ex.Message);
            }
        }
    }
}
