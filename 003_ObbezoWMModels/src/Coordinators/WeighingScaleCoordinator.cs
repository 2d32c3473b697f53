using CommunityToolkit.Mvvm.Messaging;
using Obbezo.WM.Models.Classes.Messaging;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obbezo.WM.Models.Coordinators
{
    /// <summary>
    /// Assembles scale output that can arrive in fragments and publishes a positive weight once a
    /// gross, net or wt. line is found. It runs in Manual or Continuous mode.
    /// </summary>
    public class WeighingScaleCoordinator
    {

        public decimal WeightedQuantity = decimal.Zero;

        public StringBuilder StringBuilder = new StringBuilder();
        public bool QuantitySet = false;
        public Stopwatch Stopwatch = new Stopwatch();
        public string ContinuousManual = "";
        public string ContinuousReadInteval = "";

        public string Mask = "Gross Wt * kg";
        public string[] WeighingMatchPhrases = new string[] { "gross", "net", "wt." };

        public void ResolveReceivedData(byte[] data)
        {
            //if the stopwatch has gone on too long then reset the stringbuilder
            if (ContinuousManual == "Manual" && Stopwatch.ElapsedMilliseconds >= 2000)
            {
                StringBuilder = new StringBuilder();
                Stopwatch.Reset();
                Stopwatch.Start();
            }

            int ByteLimit;
            // A ContinuousReadInteval that is not a number falls back to a 200 character limit on
            // the buffer.
            if (!int.TryParse(ContinuousReadInteval, out ByteLimit))
            {
                ByteLimit = 200;
            }

            //if the stringbuilder has grown too long then reset it
            if (ContinuousManual == "Continuous" && StringBuilder.Length > ByteLimit && QuantitySet == true)
            {
                StringBuilder = new StringBuilder();
            }

            //Add the incomming bytes to the byte builder for processing
            string encoding = System.Text.Encoding.UTF8.GetString(data);
            WeakReferenceMessenger.Default.Send(new QuantityWeighedRawData(encoding));
            StringBuilder.Append(encoding);

            // CRLF is removed before matching, so a keyword split across two chunks is still
            // found.
            if (WeighingMatchPhrases.Any(a => (StringBuilder.ToString().Replace("\r\n", "").ToLower()).Contains(a)))
            {
                //find the newest complete line with gross/net in it (the text after the last CRLF is still arriving)
                var Segment = StringBuilder.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None).SkipLast(1).Where(w => WeighingMatchPhrases.Any(a => w.ToLower().Contains(a))).LastOrDefault();

                // This runs only when no complete line holds a keyword. The mask's * becomes .*, so
                // "Gross Wt * kg" matches from gross wt to kg in the flattened buffer.
                if (!string.IsNullOrEmpty(Mask)&&string.IsNullOrEmpty(Segment))
                {
                    var source = StringBuilder.ToString().Replace("\r\n", "").ToLower();
                    // The pattern is built from the stored mask on each call; the mask itself is left as set.
                    var pattern = Mask.Replace("*", ".*").ToLower();
                    Segment = Regex.Match(Regex.Match(source, pattern).Value, @"-?[0-9]+(\.[0-9][0-9][0-9]?)?").Value;
                }

                //find the weight, regardless of order
                decimal parsedWeight;
                // This takes the first number, with its sign and up to three decimals, in the segment.
                // For "Net 12.345 kg" that gives 12.345, and for "Net -1.5 kg" -1.5, whatever the
                // app's culture: the scale's decimal point is a dot.
                if (!string.IsNullOrEmpty(Segment) && decimal.TryParse(Regex.Match(Segment, @"-?[0-9]+(\.[0-9][0-9][0-9]?)?").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out parsedWeight))
                {
                    if (parsedWeight > decimal.Zero)
                    {
                        if (ContinuousManual == "Manual")
                        {
                            // Manual mode sends every positive reading and restarts the timer when
                            // the value changes. The buffer is cleared after 2 seconds of no
                            // change.
                            if (WeightedQuantity != parsedWeight)
                            {
                                QuantitySet = false;
                                WeightedQuantity = parsedWeight;
                                Stopwatch.Reset();
                                Stopwatch.Start();
                            }
                            WeakReferenceMessenger.Default.Send(new QuantityWeighed(parsedWeight));
                        }
                        else
                        {
                            //only reset the weight and the stopwatch when the weight changes too
                            if (WeightedQuantity != parsedWeight && StringBuilder.Length > ByteLimit)
                            {
                                QuantitySet = false;
                                WeightedQuantity = parsedWeight;
                                Stopwatch.Reset();
                                Stopwatch.Start();
                            }

                            //before the result is persisted we keep sending the weighted quantity
                            if (QuantitySet == false)
                            {
                                //if the stopwatch hasn't run for 2 seconds yet then send the weight instead of the destructive messages
                                if (Stopwatch.ElapsedMilliseconds < 2000)
                                {
                                    WeakReferenceMessenger.Default.Send(new QuantityWeighed(parsedWeight));
                                }
                                else
                                {
                                    QuantitySet = true;
                                    StringBuilder = new StringBuilder();
                                    Stopwatch.Reset();
                                    Stopwatch.Start();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Zero or a negative reading marks the quantity as set, which lets the
                        // Continuous buffer reset once it grows past the limit.
                        QuantitySet = true;
                    }


                }
            }
        }
    }
}
