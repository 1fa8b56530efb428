/*
 * Parses scanned QR text of the form id|name|date into a drawing ID, name and last-modified
 * string.
 */
using System;

namespace Field.Views
{
    public class ScanQRResult
    {
        public int DrawingID;
        public string DrawingName;
        public string LastModifiedDate;

        /// <summary>
        /// "12|Plan|x" gives ID 12. Null text, fewer than three parts or a non-integer ID returns
        /// false with a null result. Extra parts are ignored.
        /// </summary>
        public static bool TryParse(string qrText, out ScanQRResult result)
        {
            try
            {
                var split = qrText.Split(new char[] { '|' });
                result = new ScanQRResult
                {
                    DrawingID = int.Parse(split[0]),
                    DrawingName = split[1],
                    LastModifiedDate = split[2],
                };
            }
            catch (Exception)
            {
                result = null;
                return false;
            }

            return true;
        }
    }
}
