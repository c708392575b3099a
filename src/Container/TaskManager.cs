/*
 * Runs an external Hawkeye executable and turns its JSON output into WPF results. A search or
 * group request starts the process on a worker task, joins its standard output into one string and
 * deserializes it. The caller then rebuilds a bound collection or a toolbar on the calling thread.
 * Each request type keeps its own list of cancellation sources, so a new request cancels the older
 * ones of its kind. Result text gets start and end marker tokens around query terms, and the
 * highlight list tracks those marked spans while one string is processed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;

using Newtonsoft.Json;

namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// A span marked in the string being highlighted: IndexStart is where the start marker was
    /// inserted, and IndexEnd is the index just past the end marker.
    /// </summary>
    public class highlightPart_t
    {
        public int IndexStart { get; set; }
        public int IndexEnd { get; set; }
    }

    public class TaskManager
    {
        /// <summary>
        /// Cancellation sources for search requests that are still running; StartSearch adds one
        /// per call and removes it when it finishes.
        /// </summary>
        public List<CancellationTokenSource> ctsSearch = new List<CancellationTokenSource>();
        /// <summary>
        /// Same role as ctsSearch, but for group requests made through StartGroupSearch.
        /// </summary>
        public List<CancellationTokenSource> ctsGroup = new List<CancellationTokenSource>();
        /// <summary>
        /// Scratch state for highlight; it is cleared at the start of every call, so it only
        /// describes the string currently being marked.
        /// </summary>
        public List<highlightPart_t> highlights = new List<highlightPart_t>();

        /// <summary>
        /// Cancels every source in the list and then empties it, so a newer request supersedes all
        /// older ones of the same kind.
        /// </summary>
        public void ClearCancellationTokenList(List<CancellationTokenSource> clearList)
        {
            if (clearList.Count == 0) { return; }
            foreach (var cts in clearList)
            {
                cts.Cancel();
            }
            clearList.Clear();
        }

        /// <summary>
        /// Output lines are joined with no separator, which drops the newlines, before the whole
        /// text is parsed as one JSON document. If reading throws, the exception is caught and
        /// parsing runs on whatever text was read so far. The token only stops Task.Run from
        /// starting the delegate; once the process is running, the token does not stop it.
        /// </summary>
        internal Task<HawkeyeMessage_Search> SearchHawkeyeAsync(CancellationToken ct, string hawkeyePath, string arguments)
        {
            return Task.Run(() =>
            {
                Process p = ProcessHelper.StartProcessWithParameters(hawkeyePath, arguments, true);
                string full = string.Empty;
                try
                {
                    while (!p.StandardOutput.EndOfStream)
                    {
                        full += p.StandardOutput.ReadLine();
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
                // Stdout is closed before the process handle so both are released even when
                // reading ended early.
                p.StandardOutput.Close();
                p.Close();

                var searchResult = JsonConvert.DeserializeObject<HawkeyeMessage_Search>(full);
                return searchResult;
            }, ct);
        }

        /// <summary>
        /// Fills dataViewInterface.SearchItems with rows for the search result and returns that
        /// result. When there is no result or no hits, a single placeholder row is shown instead.
        /// Otherwise either one row per file is shown, or file header rows are followed by their
        /// highlighted hit lines. The longest texts are measured to set the column widths.
        /// </summary>
        public async Task<HawkeyeMessage_Search> StartSearch(string query, string hawkeyePath, string arguments, Result_Data_View_Interface dataViewInterface, bool filesOnly)
        {
            HawkeyeMessage_Search searchResult = new HawkeyeMessage_Search();
            if (!IDEHelp.ValidateProcess(hawkeyePath, true))
            {
                return searchResult;
            }
            // Cancels any search still in flight before registering this one; if an earlier
            // search's task is cancelled before it starts, its await throws.
            ClearCancellationTokenList(ctsSearch);
            CancellationTokenSource latest = new CancellationTokenSource();
            bool fallback = false;
            ctsSearch.Add(latest);
            searchResult = await SearchHawkeyeAsync(latest.Token, hawkeyePath, arguments);

            // A null deserialization result and an empty hit list both lead to the placeholder
            // message row below.
            if (searchResult == null)
            {
                searchResult = new HawkeyeMessage_Search();
                fallback = true;
            }
            else if (searchResult.FoundHits.Count == 0)
            {
                fallback = true;
            }

            if (fallback)
            {
                FileInfo_Json f = new FileInfo_Json();
                f.File = string.Empty;
                f.Line = -1;
                f.Result = "No results was found for this query";
                searchResult.FoundHits.Add(f);
            }
            ObservableCollection<FileInfo_Json> results = dataViewInterface.SearchItems;
            results.Clear();
            // Query words split on spaces with empty entries removed; they become the terms passed
            // to highlight.
            var splits = query.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Records which files already have a header row; only the keys are looked up.
                Dictionary<string, List<string>> resultsPerFile = new Dictionary<string, List<string>>();
                
                List<string> usedLinesPerFile;
            try
            {
                dataViewInterface.TotalFilesLoaded = searchResult.Files;
                // In fallback the first hit is the placeholder added above, or the first of the
                // original hits if the result had some.
                if (fallback && searchResult.FoundHits.Count > 0)
                {
                    
                    results.Add(new FileInfo_Json() { Line = searchResult.FoundHits[0].Line, File = searchResult.FoundHits[0].File, Result = searchResult.FoundHits[0].Result});
                    dataViewInterface.UpdateHeader();
                }
                

                
                if (!fallback)
                {
                    string longestLength_file = string.Empty;
                    string longestLength_hit = string.Empty;
                    int longestStringGlobal_file = -1;
                    int longestStringGlobal_result = -1;
                    // Files-only mode: each hit becomes a row showing only the file name, with the
                    // full path stored in Result.
                    if (filesOnly)
                    {
                        foreach (FileInfo_Json info in searchResult.FoundHits)
                        {
                            info.Result = info.File;
                            string file = Path.GetFileName(info.File);
                            results.Add(new FileInfo_Json() { Line = 1, File = file, Result = info.Result});
                            if (longestStringGlobal_file < file.Length)
                            {
                                longestLength_file = file;
                                longestStringGlobal_file = file.Length;
                            }

                            if (longestStringGlobal_result < info.Result.Length)
                            {
                                longestLength_hit = info.Result;
                                longestStringGlobal_result = info.Result.Length;
                            }
                        }
                        // Width comes from the longest text measured in the query box font, plus
                        // 40 device-independent units of padding.
                        dataViewInterface.LongestCharSizeResults = GuiHelpers.MeasureString(longestLength_hit, dataViewInterface.QueryBox).Width+40;
                        dataViewInterface.LongestCharSizeFile = GuiHelpers.MeasureString(longestLength_file, dataViewInterface.QueryBox).Width + 40;
                    }
                    else
                    {
                        // Set after a hit line is added, so a blank separator row goes in before
                        // the next file's header; a file whose hits had no text gets no separator
                        // after it.
                        bool canAddEmpty = false;
                        foreach (FileInfo_Json info in searchResult.FoundHits)
                        {
                            // The first hit from a file adds a highlighted header row with its
                            // path. A file that shows up again later gets no second header, so its
                            // hits follow whatever rows come before them.
                            if (!resultsPerFile.TryGetValue(info.File, out usedLinesPerFile))
                            {
                                if (canAddEmpty)
                                {
                                    canAddEmpty = false;
                                    results.Add(new FileInfo_Json() { Line = -1, File = string.Empty, Result = string.Empty });
                                }

                                if (longestStringGlobal_result < info.File.Length)
                                {
                                    longestLength_hit = info.File;
                                    longestStringGlobal_result = info.File.Length;
                                }
                                usedLinesPerFile = new List<string>();
                                resultsPerFile.Add(info.File, usedLinesPerFile);

                                results.Add(new FileInfo_Json() { Line = 1, File = info.File, Result = highlight(info.File, splits) });
                            }

                            // A hit with no text is not added as a row, so that file shows only
                            // its header.
                            if (info.Result == null)
                            {
                                info.Result = info.File;
                                canAddEmpty = false;
                            }
                            else
                            {
                                info.Result = info.Result.Insert(0, info.Line.ToString() + ": ");
                                if (longestStringGlobal_result < info.Result.Length)
                                {
                                    longestLength_hit = info.Result;
                                    longestStringGlobal_result = info.Result.Length;
                                }
                                info.Result = highlight(info.Result, splits);
                                results.Add(info);
                                canAddEmpty = true;
                            }

                            
                        }
                        dataViewInterface.LongestCharSizeResults = GuiHelpers.MeasureString(longestLength_hit, dataViewInterface.QueryBox).Width + 40;
                    }

                    dataViewInterface.RunResize();
                    dataViewInterface.UpdateHeader();
                }
                
            }
            catch (ArgumentException e)
            {
                _ = e.Message;
                
            }

            if (searchResult.Message != null && searchResult.Message.Length > 0)
            {
                MessageBox.Show(searchResult.Message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // Only in-flight searches stay in the list, so a finished one is not cancelled by the
            // next call.
            ctsSearch.Remove(latest);
            return searchResult;
        }

        /// <summary>
        /// Starts the executable without waiting for it or reading its output. Rescan takes
        /// priority over reload, and reload over a search. When none applies, the process still
        /// starts with empty arguments. Returns false only when the executable fails validation.
        /// </summary>
        public bool TriggerAction(bool rescan, bool reload, string searchText, string hawkeyePath)
        {
            if (!IDEHelp.ValidateProcess(hawkeyePath, true))
            {
                return false;
            }
            string arguments = "";
            if (rescan)
            {
                arguments = "--action rescan";
            }
            else if (reload)
            {
                arguments = "--action reload";
            }
            else if (searchText.Length > 0)
            {
                // The search text is Base64-encoded and quoted, so spaces and quotes in it cannot
                // break the argument string.
                arguments = $"--guisearch \"{Hawkeye_Viewer.Base64Encode(searchText)}\"";
            }

            ProcessHelper.StartProcessWithParameters(hawkeyePath, arguments, true);
            
            return true;
        }



        /// <summary>
        /// Same read-then-parse pattern as SearchHawkeyeAsync, deserialized into a group message.
        /// </summary>
        internal Task<HawkeyeMessage_Group> GetGroupsAsync(CancellationToken ct, string hawkeyePath, string arguments)
        {
            return Task.Run(() =>
            {
                Process p = ProcessHelper.StartProcessWithParameters(hawkeyePath, arguments, true);
                string full = string.Empty;
                try
                {
                    while (!p.StandardOutput.EndOfStream)
                    {
                        full += p.StandardOutput.ReadLine();
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
                p.StandardOutput.Close();
                p.Close();

                var groups = JsonConvert.DeserializeObject<HawkeyeMessage_Group>(full);
                return groups;
            }, ct);
        }

        /// <summary>
        /// Replaces the toolbar contents with one checked toggle button per returned group. Each
        /// button carries the group's mask in Tag and forwards toggling to the viewer. If
        /// deserialization yields null, that null is returned and the toolbar is left unchanged.
        /// </summary>
        public async Task<HawkeyeMessage_Group> StartGroupSearch(string hawkeyePath, string arguments, ToolBar toolbar, Hawkeye_Viewer viewer)
        {
            HawkeyeMessage_Group obj = new HawkeyeMessage_Group();
            if (!IDEHelp.ValidateProcess(hawkeyePath, true))
            {
                return obj;
            }
            ClearCancellationTokenList(ctsGroup);
            CancellationTokenSource latest = new CancellationTokenSource();
            ctsGroup.Add(latest);
            obj = await GetGroupsAsync(latest.Token, hawkeyePath, arguments);

            if (obj == null)
            {
                return obj;
            }

            try
            {
                toolbar.Items.Clear();
                foreach (GroupInfo_Json info in obj.Groups)
                {
                    ToggleButton b = new ToggleButton();
                    toolbar.Items.Add(b);
                    // IsChecked is set before the handlers are attached, so the initial check does
                    // not call viewer.Groups_Checked.
                    b.IsChecked = true;
                    b.Margin = new Thickness(0);
                    // The group name is padded with two spaces on each side to widen the button.
                    b.Content = "  " + info.Name + "  ";
                    b.Checked += viewer.Groups_Checked;
                    b.Unchecked += viewer.Groups_Unchecked;
                    b.UpdateLayout();
                    b.Tag = info.Mask;
                }
                toolbar.UpdateLayout();
            }
            catch (ArgumentException e)
            {
                _ = e.Message;
            }

            if (obj.Message.Length > 0)
            {
                MessageBox.Show(obj.Message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            ctsGroup.Remove(latest);
            return obj;
        }

        /// <summary>
        /// Wraps every case-insensitive match of each query term in "|~S~|" and "|~E~|" markers,
        /// and returns the changed string. Terms shorter than 3 characters are skipped. Surrounding
        /// parentheses and double quotes are stripped from each term before it is searched.
        /// </summary>
        private string highlight(string result, string[] splits)
        {
            highlights.Clear();
            int query_length = result.Length;
            foreach (String split in splits)
            {
                if (split.Length >= 3)
                {
                    var split_fixed = split;
                    if (split_fixed[0] == '(')
                    {
                        if (split_fixed[split_fixed.Length - 1] == ')')
                        {
                            // For example "(abc)" becomes "abc", while "(abc" with no closing
                            // parenthesis becomes "abc".
                            split_fixed = split_fixed.Substring(1, split_fixed.Length - 2);
                        }
                        else
                        {
                            split_fixed = split_fixed.Substring(1, split_fixed.Length - 1);
                        }
                    }
                    if (split_fixed.Length > 0 && split_fixed[0] == '"')
                    {
                        if (split_fixed[split_fixed.Length - 1] == '"')
                        {
                            split_fixed = split_fixed.Substring(1, split_fixed.Length - 2);
                        }
                        else if (split_fixed[split_fixed.Length - 1] == ')')
                        {
                            // Covers a quoted term that ended with a parenthesis, such as "abc")
                            // of length 6: Substring(1, 3) gives abc, dropping both the closing
                            // quote and the parenthesis.
                            split_fixed = split_fixed.Substring(1, split_fixed.Length - 3);
                        }
                        else
                        {
                            split_fixed = split_fixed.Substring(1, split_fixed.Length - 1);
                        }
                    }
                    // It makes no sense to highlight short strings.It can even lag the gui because we add unnecessary chars
                    
                    int start_new_split = 0;
                    // query_length follows the string's growing length, so the scan covers
                    // inserted markers as well.
                    while (split_fixed.Length > 0 && start_new_split < query_length)
                    {
                        int current_index = result.IndexOf(split_fixed, start_new_split, StringComparison.CurrentCultureIgnoreCase);
                        if (current_index == -1)
                        {
                            start_new_split = query_length;
                        }
                        else
                        {
                            bool allow_highlight = true;
                            foreach (highlightPart_t part in highlights)
                            {
                                // A match that lies strictly inside a span already marked for an
                                // earlier term is not marked again, which keeps markers from
                                // nesting.
                                if (current_index > part.IndexStart && current_index + split_fixed.Length < part.IndexEnd)
                                {
                                    allow_highlight = false;
                                    break;
                                }
                            }
                            if (allow_highlight)
                            {
                                // The end marker goes in first, so current_index still points at
                                // the match when the start marker is inserted.
                                result = result.Insert(current_index + split_fixed.Length, "|~E~|");
                                result = result.Insert(current_index, "|~S~|");

                                // Each marker is 5 characters, so the string grows by 10 per
                                // match. For "12: foo bar" and the term foo, the match is at 4,
                                // the result becomes "12: |~S~|foo|~E~| bar", the scan resumes at
                                // 3+10+4=17, and the span is recorded as 4 to 17.
                                query_length += 10;
                                start_new_split = (split_fixed.Length + 10 + current_index);
                                highlights.Add(new highlightPart_t() { IndexStart = current_index, IndexEnd = start_new_split });
                            }
                            else
                            {
                                // Skips past the unmarked match so the loop keeps moving forward.
                                start_new_split = (split_fixed.Length + current_index);
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
    
}
