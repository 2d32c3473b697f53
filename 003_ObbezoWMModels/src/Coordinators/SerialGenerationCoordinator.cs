/*
 * Lists the serials lying strictly between two serials that have the same length and layout. Both
 * serials are split into chunks at separators and at letter/digit changes, and only numeric chunks
 * may differ. Only the last differing chunk is counted through; every other character is copied
 * from the first serial. The method is an iterator, so its validation exceptions appear only when
 * enumeration starts, not when it is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obbezo.WM.Models.Coordinators
{
    public static class SerialGenerationCoordinator
    {
        public static IEnumerable<string> CalculateBetweenFirstAndLastSerials(string serial1, string serial2)
        {
            if (serial1.Length != serial2.Length)
            {
                throw new InvalidGenerationParametersException("Serials are different lengths.");
            }

            // Split on one of: a hyphen, a change from alphabetical to numeric, a change from numeric to alphabetical, or non-alphanumeric
            var serial1Chunks = Regex.Split(serial1, @"(-)|([^A-Za-z0-9]+)|(?<=[A-Za-z])(?=[0-9])|(?<=[0-9])(?=[A-Za-z])");
            // Captured hyphens and other separators stay in the chunk arrays, so chunk positions line up with character
            // offsets in the serial.
            var serial2Chunks = Regex.Split(serial2, @"(-)|([^A-Za-z0-9]+)|(?<=[A-Za-z])(?=[0-9])|(?<=[0-9])(?=[A-Za-z])");

            // Equal lengths do not guarantee matching layouts: "A1B2" splits into four chunks but
            // "A123" into two.
            if (serial1Chunks.Length != serial2Chunks.Length)
            {
                throw new InvalidGenerationParametersException("Serials are in a different format.");
            }

            var subStringList = new List<SubStringDefinition>();

            var position = 0;

            for (var ii = 0; ii < serial1Chunks.Length; ii++)
            {
                var generate = false;
                if (serial1Chunks[ii] != serial2Chunks[ii])
                {
                    // Only the first character is checked, so a differing chunk counts as numeric
                    // when it starts with a digit.
                    if (!char.IsDigit(serial1Chunks[ii][0]))
                    {
                        throw new InvalidGenerationParametersException($"Cannot generate differing sections '{serial1Chunks[ii]}' and '{serial2Chunks[ii]}'");
                    }
                    generate = true;
                }
                subStringList.Add(new SubStringDefinition(position, serial1Chunks[ii].Length, generate));
                position += serial1Chunks[ii].Length;
            }

            var subStringToProcess = subStringList.Where(c => c.Generate);

            if (subStringToProcess.Count() <= 0)
            {
                throw new InvalidGenerationParametersException("Serials are identitical");
            }

            // Earlier differing chunks are taken from serial1. For example, "A01-05" and "A02-09"
            // both differ in two chunks, but only 05 to 09 is counted, giving "A01-06", "A01-07"
            // and "A01-08".
            var subString = subStringToProcess.Last();

            var from = serial1.Substring(subString.Start, subString.Length);
            var to = serial2.Substring(subString.Start, subString.Length);

            // A chunk too large for an int, such as ten digits above 2147483647, fails to parse
            // here.
            if (!int.TryParse(from, out var fromNumber))
            {
                throw new InvalidGenerationParametersException("Can't autogenerate from section " + from);
            }
            if (!int.TryParse(to, out var toNumber))
            {
                throw new InvalidGenerationParametersException("Can't autogenerate to section " + to);
            }

            // Counting always starts from the smaller number, so swapping the two inputs gives the
            // same ascending list. Neighbouring serials such as 05 and 06 yield nothing.
            var numberOfSerials = System.Math.Abs(fromNumber - toNumber);

            var serialsBetween = Enumerable.Range(System.Math.Min(fromNumber, toNumber) + 1, numberOfSerials - 1);

            foreach (var serial in serialsBetween)
            {
                // Each number is zero-padded to the chunk width, so 7 in a two-character chunk
                // becomes "07".
                yield return serial1.Remove(subString.Start, subString.Length).Insert(subString.Start, serial.ToString().PadLeft(subString.Length, '0'));
            }
        }

        /// <summary>
        /// Records a chunk's offset and length in the serial, and whether the two serials differ in
        /// it.
        /// </summary>
        private class SubStringDefinition
        {
            public SubStringDefinition(int start, int length, bool generate)
            {
                Start = start;
                Length = length;
                Generate = generate;
            }

            public int Start { get; set; }
            public int Length { get; set; }
            public bool Generate { get; set; }
        }

        /// <summary>
        /// Thrown for every rejected pair of serials, with a message giving the reason.
        /// </summary>
        public class InvalidGenerationParametersException : System.Exception
        {
            public InvalidGenerationParametersException(string message) : base(message)
            {
            }
        }
    }
}
