/*
 * Runs the Hawkeye program built beside the tests through the add-in's TaskManager and
 * ProcessHelper, and checks the groups and hits it returns. The constructor points
 * HAWKEYE_DATA_DIR into a fresh temporary root, so each test's groups.json stays its own, and
 * Dispose deletes that root. Tests write files, store groups with GenerateGroups, and then query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Hawkeye_VS_Addin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hawkeye_VS_Addin.Tests
{
    /// <summary>
    /// The add-in's jobs that run hawkeye.exe, with the stand-in in stubs/Hawkeye run as the add-in runs it.
    /// </summary>
    public class HawkeyeJobsTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "hawkeye-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string m_hawkeye = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "Hawkeye.exe" : "Hawkeye");

        public HawkeyeJobsTests()
        {
            Environment.SetEnvironmentVariable("HAWKEYE_DATA_DIR", Path.Combine(m_root, "data"));
        }

        public void Dispose()
        {
            if (Directory.Exists(m_root))
            {
                Directory.Delete(m_root, true);
            }
        }

        private string WriteFile(string relativePath, string text)
        {
            string path = Path.Combine(m_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static ProjNodeJson Project(string name, string path, params string[] include)
        {
            return new ProjNodeJson
            {
                Name = name,
                TopNode = true,
                Locations = new List<ProjNodeLocation> { new ProjNodeLocation { Path = path, Include = include.ToList() } }
            };
        }

        // As ProjectSelectionWindow.btn_generate_Click sends the projects and waits for them to be stored.
        private void GenerateGroups(params ProjNodeJson[] projects)
        {
            // The project list is serialized first and added as a string value, so Projects holds
            // a JSON string that the program parses a second time.
            string data = JsonConvert.SerializeObject(projects.ToList());
            JObject joData = new JObject();
            joData.Add("Projects", data);
            string arguments = string.Format("--setupgroups {0}", joData.ToString(Formatting.None));
            using (Process process = ProcessHelper.StartProcessWithParameters(m_hawkeye, arguments, true))
            {
                process.StandardOutput.Close();
                // Waiting for exit makes sure groups.json is written before the test goes on to
                // query it.
                process.WaitForExit();
            }
        }

        // As Hawkeye_Viewer.Search and OpenFilesWindow.Search build the arguments.
        private Task<HawkeyeMessage_Search> SearchAsync(string text, int filesOnly, string groups)
        {
            // A casesens value of 2 turns case sensitivity off, so lowercase queries match
            // capitalized text. groups is a JSON array of masks, such as [1] for the first
            // generated project.
            string arguments = string.Format("--search \"{0}\" --limit {1} --casesens {2} --files {3} --groups {4}",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), 63, 2, filesOnly, groups);
            return new TaskManager().SearchHawkeyeAsync(CancellationToken.None, m_hawkeye, arguments);
        }

        [Fact]
        public async Task GeneratedGroupsAreListed()
        {
            // The spaces in a name and in a path must survive the command line; the folders need
            // not exist to be listed.
            GenerateGroups(Project("My Proj", Path.Combine(m_root, "a b"), ".cs"), Project("Other", Path.Combine(m_root, "other"), ".*"));

            HawkeyeMessage_Group groups = await new TaskManager().GetGroupsAsync(CancellationToken.None, m_hawkeye, "--getgroups");

            Assert.Equal(new[] { "My Proj", "Other" }, groups.Groups.Select(group => group.Name));
            // Masks are 1, 2 and so on, in the order the projects were sent.
            Assert.Equal(new[] { 1, 2 }, groups.Groups.Select(group => group.Mask));
            Assert.Equal(string.Empty, groups.Message);
        }

        [Fact]
        public async Task SearchFindsLinesOnlyInTheGroupsAskedFor()
        {
            string main = WriteFile("app/src/Main.cs", "class Main\n{\n    void Start() { Needle(); }\n}\n");
            WriteFile("app/notes.txt", "Needle in a text file\n");
            WriteFile("lib/Lib.cs", "void Needle() { }\n");
            GenerateGroups(Project("App", Path.Combine(m_root, "app"), ".cs"), Project("Lib", Path.Combine(m_root, "lib"), ".cs"));

            HawkeyeMessage_Search result = await SearchAsync("needle", 0, "[1]");

            FileInfo_Json hit = Assert.Single(result.FoundHits);
            Assert.Equal(main, hit.File);
            // Lines count from 1, and the hit text loses its indent. Files counts the one file
            // searched.
            Assert.Equal(3, hit.Line);
            Assert.Equal("void Start() { Needle(); }", hit.Result);
            Assert.Equal(1, result.Files);
        }

        // As StartSearch marks the query's words in a hit; a word that its quotes and parentheses leave empty marks nothing.
        [Fact]
        public void HighlightMarksTheQueryWordsInAHit()
        {
            // highlight is private, so it is reached by reflection. Running it in a task with a
            // five-second wait makes a hang fail the test instead of blocking it.
            MethodInfo highlight = typeof(TaskManager).GetMethod("highlight", BindingFlags.NonPublic | BindingFlags.Instance);
            Task<object> run = Task.Run(() => highlight.Invoke(new TaskManager(), new object[] { "3: Needle(hay)", new[] { "needle", "(\"\")" } }));

            Assert.True(run.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal("3: |~S~|Needle|~E~|(hay)", run.Result);
        }

        [Fact]
        public async Task FilesOnlySearchGivesOneHitPerMatchingFile()
        {
            string widget = WriteFile("app/Widget.cs", "widget widget widget\n");
            string header = WriteFile("app/ui/WidgetView.cs", "class WidgetView { }\n");
            WriteFile("app/Other.cs", "widget\n");
            GenerateGroups(Project("App", Path.Combine(m_root, "app"), ".*"));

            // With files set to 1, the query is matched against each file's path rather than its
            // lines.
            HawkeyeMessage_Search result = await SearchAsync("widget", 1, "[1]");

            // Widget.cs gives one hit despite three matches in its text, and Other.cs gives none.
            // Paths sort ordinally, so Widget.cs comes before ui; all three files count in Files.
            Assert.Equal(new[] { widget, header }, result.FoundHits.Select(hit => hit.File));
            Assert.Equal(3, result.Files);
        }
    }
}
