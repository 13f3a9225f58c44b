/*
 * Formats dates into short text codes and, from the current UTC time, both a byte array and a
 * display string. The two string formatters produce a yymmdd-style stamp followed by three
 * hyphens. They differ in the year: one parses the year through a number, which drops a leading
 * zero, while the other keeps the two digits as text. The byte variant hands its digit string to
 * the IDTechSDK Common helper.
 */
using System;
using IDTechSDK;

namespace SelnoLor
{
    public class Utility
    {
       public Utility()
        {}

        public static String getStringTimeStamp(DateTime utcdate)
        {
            string year = utcdate.Year.ToString();
            string separator1 = "-";
            string separator2 = "-";
            string separator3 = "-";
            string newyear = "";

            // The two-digit year goes through short.Parse, so a leading zero is lost: 2005-03-07
            // yields "50307---", while 2024-03-07 yields "240307---".
            newyear = short.Parse((year.Substring(2, year.Length - 2))).ToString();

            string month = short.Parse((utcdate.Month.ToString())).ToString();
            string day = short.Parse((utcdate.Day.ToString())).ToString();
            // Month and day are padded to two digits so the day field stays in a fixed position.
            if (month.Length == 1)
            {
                month = "0" + month;
            }
            if (day.Length == 1)
            {
                day = "0" + day;
            }

            return (newyear + month + day + separator1 + separator2 + separator3);
        }


        /// <summary>
        /// Reads UtcNow once, so the bytes and the returned text describe the same instant; the
        /// caller's array is replaced through ref.
        /// </summary>
        public static String getUTCDate(ref byte[] _utcdate)
        {
            DateTime date = DateTime.UtcNow;

            string utcyear = date.Year.ToString();
            short value = short.Parse((date.Hour.ToString()));
            var rethour = value.ToString("00");
            value = short.Parse((date.Minute.ToString()));
            string retminute = value.ToString("00");


            var mdate = date.Year;
            string yearText = mdate.ToString();

            string year = "";
            value = short.Parse((utcyear.Substring(2, utcyear.Length - 2)));
            year = value.ToString("00");
            // The first two year digits are the century, so the full four-digit year appears as
            // yearText followed by year.
            value = short.Parse((utcyear.Substring(0, 2)));
            yearText = value.ToString("00");
            mdate = date.Month;


            value = short.Parse((mdate.ToString()));
            string utcmon = value.ToString("00");

            mdate = date.Day;

            value = short.Parse((mdate.ToString()));
            string utcday = value.ToString("00");

            // Layout is HHmm then yyyy then MMdd; 14:05 on 2024-03-07 gives "140520240307".
            string ret = rethour + retminute + yearText + year + utcmon + utcday;
            _utcdate = Common.getByteArray(ret);

            // DateTime.ToString uses the current culture, so the returned text format depends on
            // the machine.
            return date.ToString();
        }


        public static String getStringDate_NGA(DateTime mydate)
        {
            string year = mydate.Year.ToString();
            string separator1 = "-";
            string separator2 = "-";
            string separator3 = "-";
            string newyear = "";

            // The year is kept as text, so 2005 gives "05" and the result always starts with six
            // digits, e.g. "050307---".
            newyear = year.Substring(2, year.Length - 2).ToString();

            string month = mydate.Month.ToString();
            if (int.Parse(month) < 10)
            {
                month = "0" + month;
            }
            string day = mydate.Day.ToString();
            if (int.Parse(day) < 10)
            {
                day = "0" + day;
            }



            return (newyear + month + day + separator1 + separator2 + separator3);
        }
    }
}
