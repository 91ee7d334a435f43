/*
 * Produces nine-digit interchange control numbers from the local clock (three-digit day of year
 * followed by HHmmss), kept strictly increasing within the process by remembering the last value
 * issued.
 */
using System;

namespace IxreNix.DaldeLio.Helpers
{
    public static class TimeBasedControlNumberGenerator
    {
        private static readonly object LockObject = new object();

        private static string PreviousICN = string.Empty; 

        public static string GenerateInterchangeControlNumber()
        {
            lock (LockObject)
            {
                var correctControlNumber = GenerateTimeBasedControlNumber();
                
                // Both values are nine-digit strings, so string order matches numeric order. For
                // example, two calls in the same second on day 045 at 13:05:09 give "045130509"
                // and then "045130510".
                if (!string.IsNullOrEmpty(PreviousICN) && string.Compare(correctControlNumber, PreviousICN) <= 0)
                {
                    correctControlNumber = IncrementControlNumber(PreviousICN);
                }
                
                PreviousICN = correctControlNumber;
                return correctControlNumber.PadLeft(9, '0');
            }
        }
        
        private static string GenerateTimeBasedControlNumber()
        {
            // When the year rolls over, the day number drops, so values keep incrementing from the
            // previous one while the process lives.
            var dayOfYear = DateTime.Now.DayOfYear.ToString("000");
            var time = DateTime.Now.ToString("HHmmss");
            return  (dayOfYear + time).PadLeft(9,'0'); 
        }
        
        private static string IncrementControlNumber(string controlNumber)
        {
            var incrementedNumber = (long.Parse(controlNumber) + 1).ToString();
            return incrementedNumber.PadLeft(9,'0');
        }
    }
}
