using Newtonsoft.Json;
using Galvetix.Base.Utils;
using System;
using System.Collections.Generic;

namespace Galvetix.Telerik.Extensions.DataObjects
{
    public class RadDocumentMediaTagHelper
    {
        public RadDocumentMediaTagHelper()
        {
            
        }
        public RadDocumentMediaTagHelper(string guid, string type = "i", bool isThumb = false)
        {
            this.Guid = guid;
            this.Type = type;
            this.IsThumbnail = isThumb;
        }
        /// <summary>
        /// GUID of file
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// Type of file
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Is file thumb
        /// </summary>
        public bool IsThumbnail { get; set; }
        /// <summary>
        /// File name
        /// </summary>
        public string FileName()
        {
            // Thumbnails reuse the file Guid with "_thmb" appended, so Guid "abc" gives
            // "abc_thmb"; otherwise the Guid alone is the name.
            if (IsThumbnail) return $"{Guid}_thmb";
            else return Guid;
        }
        /// <summary>
        /// Converts class to string representiation
        /// </summary>
        /// <returns>String representation of object</returns>
        public override string ToString()
        {
            return ToString(this);
        }
        /// <summary>
        /// Converts media tag helper to string
        /// </summary>
        /// <param name="dto">Object</param>
        /// <returns>String representation of object</returns>
        public static string ToString(RadDocumentMediaTagHelper dto)
        {
            try
            {
                var res = JsonUtils.JsonSerializer(dto, null, '\'');
                // ToDto strips this "{}" prefix before parsing, so both methods must keep the same
                // prefix.
                res = "{}" + res;
                return res;
            }
            catch
            {
                // Any failure returns null rather than throwing, so callers must check the result.
                return null;
            }
        }
        /// <summary>
        /// Converts string to media tag helper
        /// </summary>
        /// <param name="str">String representation of media tag helper</param>
        public static RadDocumentMediaTagHelper ToDto(string str)
        {
            try
            {
                // Unprefixed input is parsed as it is; a null string throws here and ends as null
                // through the catch.
                if (str.StartsWith("{}")) str = str.Remove(0,2);
                return JsonUtils.JsonDeserialize<RadDocumentMediaTagHelper>(str, null);
            }
            catch
            {
                return null;
            }
        }
    }
}
