// Stand-in for hawkeye.exe, the separate Hawkeye program that the add-in runs and that can't be had here.
// It does, on real files, what the add-in asks of it and prints the JSON the add-in reads:
//   (no arguments)                    keeps running until stopped (the add-in checks that a process named Hawkeye runs)
//   --setupgroups JSON                stores one group per project, masks 1, 2, 4, ..., with its locations
//   --getgroups                       prints the stored groups
//   --search BASE64 --limit N --casesens 0|1|2 --files 0|1 --groups [masks]
//                                     searches the files of those groups' locations
//   --action reload|rescan, --guisearch BASE64
//                                     accepted (the real program re-reads its index, or shows the query in its window)
// The groups are kept in the folder that the environment variable HAWKEYE_DATA_DIR names,
// else in Hawkeye under the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hawkeye
{
    public class Location
    {
        public string Path { get; set; }
        public List<string> Include { get; set; }
    }

    public class Group
    {
        public string Name { get; set; }
        public int Mask { get; set; }
        public List<Location> Locations { get; set; }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Thread.Sleep(Timeout.Infinite);
            }

            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--"))
                {
                    options[args[i].Substring(2)] = i + 1 < args.Length ? args[i + 1] : string.Empty;
                }
            }

            if (options.TryGetValue("setupgroups", out string setup))
            {
                SetupGroups(setup);
            }
            else if (options.ContainsKey("getgroups"))
            {
                Print(new { Groups = LoadGroups().Select(group => new { group.Name, group.Mask }), Message = string.Empty });
            }
            else if (options.TryGetValue("search", out string query))
            {
                Print(Search(Encoding.UTF8.GetString(Convert.FromBase64String(query)), int.Parse(options["limit"]),
                    int.Parse(options["casesens"]), options["files"] == "1", JArray.Parse(options["groups"]).Select(mask => (int)mask).ToList()));
            }
            else if (!options.ContainsKey("action") && !options.ContainsKey("guisearch"))
            {
                Console.Error.WriteLine("Hawkeye: unknown arguments: " + string.Join(" ", args));
                return 1;
            }
            return 0;
        }

        static string GroupsFile
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("HAWKEYE_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Hawkeye");
                }
                return Path.Combine(folder, "groups.json");
            }
        }

        static List<Group> LoadGroups()
        {
            return File.Exists(GroupsFile) ? JsonConvert.DeserializeObject<List<Group>>(File.ReadAllText(GroupsFile)) : new List<Group>();
        }

        static void Print(object message)
        {
            Console.WriteLine(JsonConvert.SerializeObject(message));
        }

        // {"Projects": [{"Name", "TopNode", "Locations": [{"Path", "Include"}]}]}; the list may also come as a JSON string.
        static void SetupGroups(string setup)
        {
            JToken projects = JObject.Parse(setup)["Projects"];
            if (projects.Type == JTokenType.String)
            {
                projects = JArray.Parse((string)projects);
            }

            List<Group> groups = projects.Select((project, index) => new Group
            {
                Name = (string)project["Name"],
                Mask = 1 << index,
                Locations = project["Locations"].ToObject<List<Location>>()
            }).ToList();
            Directory.CreateDirectory(Path.GetDirectoryName(GroupsFile));
            File.WriteAllText(GroupsFile, JsonConvert.SerializeObject(groups));
        }

        static object Search(string query, int limit, int caseMode, bool filesOnly, List<int> masks)
        {
            var terms = new List<string>();
            var excluded = new List<string>();
            var extensions = new List<string>();
            foreach (Match match in Regex.Matches(query, "(-?)\"([^\"]*)\"?|(\\S+)"))
            {
                string term = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[1].Value + match.Groups[2].Value;
                if (term.Length > 1 && term[0] == '-')
                {
                    excluded.Add(term.Substring(1));
                }
                else if (term.Length > 1 && term[0] == '.' && match.Groups[3].Success)
                {
                    extensions.Add(term);
                }
                else if (term.Length > 0)
                {
                    terms.Add(term);
                }
            }

            // 0 auto: case sensitive only when the query has a capital letter; 1 on; 2 off.
            bool caseSensitive = caseMode == 1 || (caseMode == 0 && query.Any(char.IsUpper));
            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            Func<string, bool> matches = text => terms.All(term => text.IndexOf(term, comparison) >= 0)
                && !excluded.Any(term => text.IndexOf(term, comparison) >= 0);

            List<string> files = LoadGroups().Where(group => masks.Contains(group.Mask))
                .SelectMany(group => group.Locations)
                .Where(location => Directory.Exists(location.Path))
                .SelectMany(location => Directory.EnumerateFiles(location.Path, "*", SearchOption.AllDirectories)
                    .Where(file => location.Include.Contains(".*") || location.Include.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)))
                .Where(file => extensions.Count == 0 || extensions.Any(extension => file.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
                .Distinct().OrderBy(file => file, StringComparer.Ordinal).ToList();

            var hits = new List<object>();
            foreach (string file in files)
            {
                if (filesOnly)
                {
                    if (hits.Count < limit && matches(file))
                    {
                        hits.Add(new { File = file, Line = 1, Result = file });
                    }
                    continue;
                }

                int line = 0;
                foreach (string text in File.ReadLines(file))
                {
                    line++;
                    if (hits.Count >= limit)
                    {
                        break;
                    }
                    if (matches(text))
                    {
                        hits.Add(new { File = file, Line = line, Result = text.Trim() });
                    }
                }
            }
            return new { Files = files.Count, FoundHits = hits, Message = string.Empty };
        }
    }
}
