/*
 * Holds lookup rows as string-to-string dictionaries, tagged with the lookup kind passed to the
 * constructor.
 */
using System.Collections.Generic;

using DravaRo.Client.Models.Local;

namespace DravaRo.Client.Models.Responses
{
    public class LookupDataResponse
    {
        public LookupDataResponse(LookupDataType type)
        {
            Type = type;
        }

        /// <summary>
        /// Stays null until assigned, since the constructor sets only Type.
        /// </summary>
        public List<Dictionary<string, string>> Data { get; set; }

        public LookupDataType Type { get; set; }
    }
}
