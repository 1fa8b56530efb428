/*
 * Lists the image data sources to include, and the list starts null until it is assigned.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Field.Service {
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class Photos {
        public List<BuildImageDataSourceEnum> BuildImageDataSources { get; set; }
    }
}
