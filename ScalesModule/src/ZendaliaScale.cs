using AuroraPlugin;
using System;
using System.Diagnostics;
using System.Globalization;

namespace ScalesModule
{
    public sealed class ZendaliaScale : BaseScale
    {
        public override Guid Id { get; } = Guid.Parse("01234567-89AB-CDEF-0123-456789ABCDEF");

        public ZendaliaScale(IHostInterface host) : base(host)
        {
            this.Name = "B-TEK";
            this.Description = "B-TEK Standard Format.";
        }

        protected override void ProcessFrame(string data)
        {
            try
            {
                if (data.Length < 12) return;

                // Offsets:
                // 0: ID, 1: Sign, 2-8: Weight (7), 9: Unit, 10: GS/NS, 11: Motion

                char signChar = data[1]; 
                char unitChar = data[9];
                char gsChar = data[10];
                char motionChar = data[11];
                string weightStr = data.Substring(2, 7);

                // Valid signs: Space or '-'
                if (signChar != ' ' && signChar != '-') return;

                // Valid units: L (lb), K (kg)
                if (unitChar != 'L' && unitChar != 'K') return;

                // Valid GS/NS: G, N
                if (gsChar != 'G' && gsChar != 'N') return;

                // Valid Motion: Space (Stable), Z (Zero/Stable), M (Motion), U (Under), O (Over)
                if (motionChar != ' ' && motionChar != 'Z' && motionChar != 'M' && motionChar != 'U' && motionChar != 'O') return;

                // Parse Weight first, so a frame that fails it changes nothing
                decimal parsedWeight = decimal.Parse(weightStr.Trim(), CultureInfo.InvariantCulture);
                
                if (signChar == '-') parsedWeight = -parsedWeight;

                // Parse Status
                ScaleState mappedState;
                switch (motionChar)
                {
                    case 'O': mappedState = ScaleState.Overload; break;
                    case 'U': mappedState = ScaleState.Underload; break;
                    default:  mappedState = ScaleState.OK; break;
                }
                Status = mappedState;

                Motion = (motionChar == 'M');
                IsStable = !Motion;

                Units = (unitChar == 'L') ? "lb" : "kg";

                Gross = parsedWeight;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ZendaliaScale.ProcessFrame: " + ex.Message);
            }
        }
    }
}
