using System.Collections.Generic;
using System.IO;

namespace NorbeVel.Util
{
    /// <summary>
    /// Fills a template file: each {{Key}} is replaced by its value.
    /// </summary>
    public class InputParser
    {
        private readonly string _path;

        public InputParser(string path)
        {
            _path = path;
        }

        public string Parse(Dictionary<string, string> values)
        {
            string text = File.ReadAllText(_path);
            foreach (KeyValuePair<string, string> pair in values)
            {
                text = text.Replace("{{" + pair.Key + "}}", pair.Value);
            }
            return text;
        }
    }
}
