using System.Collections.Generic;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// One hit that hawkeye.exe reports: the file, the line and the text of that line.
    /// </summary>
    public class FileInfo_Json
    {
        public string File { get; set; }
        public int Line { get; set; }
        public string Result { get; set; }
    }

    /// <summary>
    /// What hawkeye.exe prints for --search.
    /// </summary>
    public class HawkeyeMessage_Search
    {
        public int Files { get; set; }
        public List<FileInfo_Json> FoundHits { get; set; } = new List<FileInfo_Json>();
        public string Message { get; set; } = string.Empty;
    }

    /// <summary>
    /// One group of hawkeye.exe: its name and the bit that selects it in --groups.
    /// </summary>
    public class GroupInfo_Json
    {
        public string Name { get; set; }
        public int Mask { get; set; }
    }

    /// <summary>
    /// What hawkeye.exe prints for --getgroups.
    /// </summary>
    public class HawkeyeMessage_Group
    {
        public List<GroupInfo_Json> Groups { get; set; } = new List<GroupInfo_Json>();
        public string Message { get; set; } = string.Empty;
    }
}
