/*
 * Parses a UTF-8 text stream of "title;code" lines into a list of immutable country entries, each
 * holding a trimmed title and code. The entry's string form is its title.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.Runtime;
using Java.Lang;

namespace JalroTo.MG.Helpers
{
    public class CountryModel : Java.Lang.Object
    {

        public static List<CountryModel> CreateCountryListFromStream(Stream stream)
        {
            var result = new List<CountryModel>();

            // Disposing the StreamReader also disposes the passed stream, so the caller cannot
            // reuse it afterwards.
            using (var sr = new StreamReader(stream, Encoding.UTF8))
            {
                while (!sr.EndOfStream)
                {
                    string readLine = sr.ReadLine();
                    var countryData = readLine.Split(new char[] { ';' });

                    // Reading stops at the first line that does not split into exactly two parts,
                    // such as a blank line or "A;B;C". Later lines are dropped, but the entries
                    // read so far are still returned.
                    if (countryData.Length != 2)
                    {
                        break;
                    }

                    result.Add(new CountryModel(countryData[0].Trim(), countryData[1].Trim()));
                }
            }

            return result;
        }

        private readonly string _title;
        private readonly string _code;

        public CountryModel(string title, string code)
        {
            _title = title;
            _code = code;
        }

        public string Title
        {
            get { return _title; }
        }

        public string Code
        {
            get { return _code; }
        }

        public override string ToString()
        {
            return _title;
        }
    }
}
