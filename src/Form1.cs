/*
 * Loads every .txt file in a chosen folder into memory and answers questions about them in two
 * rounds against a local Ollama generate endpoint. Clicking Ask sends the question to the model,
 * then shows up to three cleaned-up interpretations in a list. Clicking Confirm sends the chosen
 * interpretation back for keywords, scores the loaded files by keyword hits, and asks the model to
 * answer from the top two. lawIndex and aiCache are shared across these steps, and every model
 * request goes through CallAI. Load must fill lawIndex before Ask can proceed, and Confirm works
 * only after Ask has filled the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace LegalAIAssistant
{
    public partial class Form1 : Form
    {
        // API Configuration for Ollama
        private const string AI_URL = "http://localhost:11434/api/generate";
        /// <summary>
        /// Sent as the model field of each request and used as the prefix of each cache key.
        /// </summary>
        private const string FAST_MODEL = "mistral";
        private const string SMART_MODEL = "mistral";

        // Performance settings
        private const int LAW_LIMIT = 1500;

        // Storage
        private string lawsFolder = @"Data\Laws"; // Default path
        /// <summary>
        /// Maps each lowercased file name, extension included, to that file's full text;
        /// LoadLawIndex fills it and FindRelevantLaw scores it.
        /// </summary>
        private Dictionary<string, string> lawIndex = new Dictionary<string, string>();
        /// <summary>
        /// Maps "model::prompt hash" to the trimmed reply text, so a repeated prompt skips the HTTP
        /// call.
        /// </summary>
        private Dictionary<string, string> aiCache = new Dictionary<string, string>();
        /// <summary>
        /// Once the cache holds this many entries, CallAI removes whichever key the dictionary
        /// enumerates first before adding a new one.
        /// </summary>
        private const int MAX_CACHE = 50;

        // HTTP Client for API calls
        private static readonly HttpClient httpClient = new HttpClient();

        public Form1()
        {
            // Attach event handlers
            this.Load += Form1_Load;
            // Together with KeyPreview, this lets the form see Ctrl+R even while a text box has
            // focus.
            this.KeyDown += Form1_KeyDown;
            this.KeyPreview = true;

            // Initialize with default folder
            lawsFolder = @"Data\Laws";
            lawIndex = new Dictionary<string, string>();
            aiCache = new Dictionary<string, string>();

            // Creates the controls; Load fires later, so Form1_Load can safely touch them.
            InitializeComponent();
        }

        /// <summary>
        /// HttpClient accepts a Timeout change only before it sends its first request; Load runs
        /// before any button can be clicked, so the two-minute limit applies to the CallAI
        /// requests.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Initialize UI
            this.Text = "Legal AI Assistant";

            // Setup HTTP client
            httpClient.Timeout = TimeSpan.FromMinutes(2);

            // Load saved folder path from application settings
            lawsFolder = My.MySettingsProperty.Settings.LawsFolder;
            
            // Validate folder path
            if (string.IsNullOrEmpty(lawsFolder))
            {
                // A relative path, so it is resolved against the process's current directory.
                lawsFolder = @"Data\Laws";
            }

            // Display current laws folder
            Txt_LawsPath.Text = lawsFolder;

            // Load law index
            LoadLawIndex();

            // Hide interpretation section initially
            lblSelectMeaning.Visible = false;
            // Stays hidden until Ask has put interpretations into the list.
            Lst_Interpretations.Visible = false;
            Btn_ConfirmInterpretation.Visible = false;
        }

        // Browse for laws folder using FolderBrowserDialog
        private void Btn_BrowseFolder_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog once it closes.
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "Select the folder containing your law files (.txt)";
                folderDialog.SelectedPath = lawsFolder; // Start at current folder
                folderDialog.ShowNewFolderButton = true;

                // Cancel leaves the folder, the settings and the loaded laws unchanged.
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    // Update the path
                    lawsFolder = folderDialog.SelectedPath;
                    Txt_LawsPath.Text = lawsFolder;

                    // Save to application settings
                    My.MySettingsProperty.Settings.LawsFolder = lawsFolder;
                    // Persists the path so that the next Form1_Load reads it back.
                    My.MySettingsProperty.Settings.Save();

                    // Reload laws from new folder
                    lawIndex.Clear();
                    // LoadLawIndex only adds or overwrites keys, so without the Clear, files from
                    // the previous folder would stay searchable.
                    LoadLawIndex();

                    MessageBox.Show($"Folder updated!\r\n{lawIndex.Count} laws loaded.", 
                        "Folder Changed", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Reads the top-level .txt files of lawsFolder into lawIndex and shows progress and the
        /// final count in the window title.
        /// </summary>
        private void LoadLawIndex()
        {
            try
            {
                // Check if directory exists, create if not
                if (!Directory.Exists(lawsFolder))
                {
                    // A missing folder is created and left empty, so nothing is loaded and
                    // lawIndex keeps whatever it held.
                    Directory.CreateDirectory(lawsFolder);
                    this.Text = "Legal AI Assistant (0 laws loaded)";
                    return;
                }

                // Get all TXT files in the folder
                var lawFiles = Directory.GetFiles(lawsFolder, "*.txt");
                // Counts only the files that were read without an exception.
                int laws_loaded = 0;

                // Show loading message for large collections
                if (lawFiles.Length > 10)
                {
                    this.Text = "Loading laws...";
                    // Runs pending UI messages so the new title paints while the loop blocks the
                    // UI thread.
                    Application.DoEvents();
                }

                foreach (string lawPath in lawFiles)
                {
                    try
                    {
                        // Keys are lowercased so FindRelevantLaw can match them against lowercase
                        // keywords.
                        string lawName = Path.GetFileName(lawPath).ToLower();
                        lawIndex[lawName] = File.ReadAllText(lawPath, Encoding.UTF8);
                        laws_loaded++;

                        // Update title every 10 files for large collections
                        if (laws_loaded % 10 == 0 && lawFiles.Length > 10)
                        {
                            // With 25 files, for example, the title updates after files 10 and 20,
                            // then shows the final count.
                            this.Text = $"Loading laws... {laws_loaded}/{lawFiles.Length}";
                            Application.DoEvents();
                        }
                    }
                    catch
                    {
                        // Skip files that can't be read
                    }
                }

                // Update title
                if (laws_loaded > 0)
                {
                    this.Text = $"Legal AI Assistant ({laws_loaded} laws loaded)";
                }
                else
                {
                    // Also reached when files exist but every read failed, since laws_loaded
                    // counts only successes.
                    this.Text = $"Legal AI Assistant (No laws found)";
                    MessageBox.Show($"No .txt files found in:\r\n{lawsFolder}\r\n\r\n" +
                        $"Please add law files or select a different folder.",
                        "No Laws Found", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Errors from creating or listing the folder end up here, and files loaded before
                // the failure stay in lawIndex.
                MessageBox.Show($"Warning: {ex.Message}", 
                    "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Step one of two; exceptions are caught here because an async void handler cannot pass
        /// them to a caller.
        /// </summary>
        private async void Btn_AskAI_Click(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty.
            if (Txt_Question.Text.Trim() == "")
            {
                MessageBox.Show("Please enter a question", "Input Required", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Check if laws are loaded
            if (lawIndex.Count == 0)
            {
                // Without laws, the later keyword search could never find a match, so the model
                // call is skipped.
                MessageBox.Show("No laws loaded. Please select a folder with law files.", 
                    "No Laws Available", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // UI updates
            Btn_AskAI.Enabled = false;
            Btn_AskAI.Text = "Analyzing...";
            Txt_Answer.Clear();
            Lst_Interpretations.Items.Clear();
            // Repaints the disabled button and the cleared boxes before the model call starts.
            Application.DoEvents();

            try
            {
                // Get 3 interpretations using AI
                var interpretations = await GetInterpretations(Txt_Question.Text);

                // The list is empty when every reply line was three characters or fewer after
                // cleanup.
                if (interpretations.Count == 0)
                {
                    MessageBox.Show("Could not generate interpretations. Please try again.", 
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The finally block still re-enables the button.
                    return;
                }

                // Display options
                foreach (string interp in interpretations)
                {
                    Lst_Interpretations.Items.Add(interp);
                }

                // Preselecting the first item gives Confirm a selection without an extra click.
                if (Lst_Interpretations.Items.Count > 0)
                    Lst_Interpretations.SelectedIndex = 0; // Selects the first item

                // Show interpretation section
                lblSelectMeaning.Visible = true;
                Lst_Interpretations.Visible = true;
                Btn_ConfirmInterpretation.Visible = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.Message}", 
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on success, error and early return alike.
                Btn_AskAI.Text = "Analyze Question";
                Btn_AskAI.Enabled = true;
            }
        }

        /// <summary>
        /// Step two: keywords, local law search, then an answer grounded in the matched text.
        /// </summary>
        private async void Btn_ConfirmInterpretation_Click(object sender, EventArgs e)
        {
            if (Lst_Interpretations.SelectedItem == null)
            {
                MessageBox.Show("Please select an interpretation", "Selection Required", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The interpretation text, not the original question, drives both the keyword
            // extraction and the final prompt.
            string selected = Lst_Interpretations.SelectedItem.ToString();

            // UI updates
            Btn_ConfirmInterpretation.Enabled = false;
            Btn_ConfirmInterpretation.Text = "Processing...";
            // A status placeholder that is replaced by the answer, a message, or the error text.
            Txt_Answer.Text = "Extracting legal keywords and searching laws...";
            Application.DoEvents();

            try
            {
                // Extract keywords
                var keywords = await ExtractKeywords(selected);

                // Empty when the reply held no token longer than two characters.
                if (keywords.Count == 0)
                {
                    Txt_Answer.Text = "Could not identify legal concepts. Please rephrase.";
                    return;
                }

                // Find relevant law
                string lawText = FindRelevantLaw(keywords);

                // FindRelevantLaw returns an empty string when no file scores above zero.
                if (string.IsNullOrEmpty(lawText))
                {
                    // Lists up to ten file names in dictionary order, so the user can see what the
                    // keywords failed to match.
                    Txt_Answer.Text = $"No relevant law found.\r\n\r\n" +
                                     $"Searched for keywords: {string.Join(", ", keywords)}\r\n\r\n" +
                                     $"Available laws (top 10): {string.Join(", ", lawIndex.Keys.Take(10))}";
                    return;
                }

                // Build explanation prompt
                string explanationPrompt = BuildExplanationPrompt(lawText, selected);

                // Get explanation (use FAST_MODEL for speed)
                Txt_Answer.Text = await CallAI(explanationPrompt, FAST_MODEL);

                // Hide interpretation section after confirmation
                lblSelectMeaning.Visible = false;
                // The list keeps its items while hidden; Ask must run again to show it.
                Lst_Interpretations.Visible = false;
                Btn_ConfirmInterpretation.Visible = false;
            }
            catch (Exception ex)
            {
                // The error appears both in the answer box and in a dialog.
                Txt_Answer.Text = $"Error: {ex.Message}";
                MessageBox.Show($"Error: {ex.Message}", 
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Restores the button whether the call succeeded, failed or returned early.
                Btn_ConfirmInterpretation.Text = "Confirm Interpretation";
                Btn_ConfirmInterpretation.Enabled = true;
            }
        }

        /// <summary>
        /// The question is pasted into the prompt as is, and the reply is split into lines.
        /// </summary>
        private async Task<List<string>> GetInterpretations(string q)
        {
            string prompt = "You are a legal analyst. Analyze the following question and provide exactly 3 distinct legal interpretations.\r\n" +
                            "Question: " + q + "\r\n" +
                            "Return ONLY the 3 interpretations, one per line. No introduction, no numbers.";

            string result = await CallAI(prompt, FAST_MODEL);

            // Split by new lines and clean up
            var lines = result.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Strip leading numbers and bullets, skip short lines
            var cleaned = new List<string>();
            foreach (string line in lines)
            {
                // Strips a leading run of digits, dots, hyphens, asterisks or closing parentheses
                // plus the spaces after it, so "1. Breach of lease" becomes "Breach of lease" and
                // "2) x" becomes "x".
                string clean = Regex.Replace(line.Trim(), @"^[\d\.\-\*\)]+\s*", "");
                // Drops fragments such as "---" or "ok" that remain after stripping.
                if (clean.Length > 3)
                    cleaned.Add(clean);
            }

            // Keeps the model's order and may return fewer than three.
            return cleaned.Take(3).ToList();
        }

        /// <summary>
        /// Splits the reply on commas and line breaks and lowercases each token, so "Contract,
        /// Breach\nDamages, of" gives contract, breach and damages ("of" is too short).
        /// </summary>
        private async Task<List<string>> ExtractKeywords(string text)
        {
            string prompt = "Extract 5-7 important legal keywords from this text as a comma-separated list:\r\n" + text;

            string response = await CallAI(prompt, FAST_MODEL);

            // Split and clean
            var keywords = response.Split(new[] { ",", "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                                  .Select(x => x.Trim().ToLower())
                                  .Where(x => x.Length > 2)
                                  .Distinct()
                                  .Take(10)
                                  .ToList();

            // Holds at most ten distinct lowercase tokens, each longer than two characters.
            return keywords;
        }

        /// <summary>
        /// Each keyword adds 10 when it occurs in the file name and 1 when it occurs in the text,
        /// using substring matching, so "lease" also hits "release". Example: keywords contract and
        /// breach with contract_act.txt holding both give 10+1+1 = 12.
        /// </summary>
        private string FindRelevantLaw(List<string> keywords)
        {
            // Guards direct calls, although Ask already refuses to run with an empty index.
            if (lawIndex.Count == 0)
                return "";

            // Each entry holds the original key, the original text and the score.
            var scores = new List<Tuple<string, string, int>>();

            foreach (var kvp in lawIndex)
            {
                string lawName = kvp.Key.ToLower();
                // Lowercases every file's full text on each search, so the cost grows with the
                // total size of the laws.
                string lawText = kvp.Value.ToLower();
                int score = 0;

                // Score title matches heavily
                foreach (string kw in keywords)
                {
                    if (lawName.Contains(kw))
                        score += 10;
                }

                // Score text content
                foreach (string kw in keywords)
                {
                    if (lawText.Contains(kw))
                        score += 1;
                }

                // Files with no hit at all are never candidates.
                if (score > 0)
                {
                    scores.Add(new Tuple<string, string, int>(kvp.Key, kvp.Value, score));
                }
            }

            // Sort by score descending
            scores = scores.OrderByDescending(r => r.Item3).ToList();

            // Build result from top 2 matches
            var sb = new StringBuilder();
            // OrderByDescending is stable, so tied scores keep dictionary order; at most two files
            // are combined.
            foreach (var match in scores.Take(2))
            {
                // Removes every occurrence of ".txt" from the name shown in the header.
                sb.AppendLine($"SOURCE: {match.Item1.Replace(".txt", "")} (Relevance: {match.Item3})");
                sb.AppendLine(match.Item2);
                sb.AppendLine("----------------------------------");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Truncates the combined SOURCE text to LAW_LIMIT characters, headers included, so 4000
        /// characters become the first 1500 plus "..." and the second source is often cut off.
        /// </summary>
        private string BuildExplanationPrompt(string law, string q)
        {
            // Truncate for very long files
            string truncLaw = law.Length > LAW_LIMIT ? law.Substring(0, LAW_LIMIT) + "..." : law;

            // Here q is the selected interpretation, not the text typed into the question box.
            return "You are a legal assistant. Answer this question using ONLY the law text provided below.\r\n\r\n" +
                   "LAW TEXT:\r\n" + truncLaw + "\r\n\r\n" +
                   "QUESTION: " + q + "\r\n\r\n" +
                   "Provide a clear, helpful answer based solely on the law text above:";
        }

        /// <summary>
        /// Posts one non-streaming request and returns the trimmed "response" field, reusing cached
        /// replies.
        /// </summary>
        private async Task<string> CallAI(string prompt, string model)
        {
            // Keys on the prompt's hash code, not the prompt text, so the prompt itself is never
            // stored.
            string cacheKey = model + "::" + prompt.GetHashCode();

            // Check cache
            if (aiCache.ContainsKey(cacheKey))
                return aiCache[cacheKey];

            // With stream set to false, Ollama returns a single JSON object; num_predict caps
            // generated tokens at 400, and temperature 0.3 with top_k and top_p keeps output
            // fairly focused.
            var requestData = new
            {
                model = model,
                prompt = prompt,
                stream = false,
                options = new
                {
                    temperature = 0.3,
                    num_predict = 400,
                    top_k = 20,
                    top_p = 0.9
                }
            };

            string jsonPayload = JsonConvert.SerializeObject(requestData);
            var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            // A timeout surfaces as an exception, which the button handlers catch and show.
            var response = await httpClient.PostAsync(AI_URL, content);

            // The server's error body becomes the exception message that callers display.
            if (!response.IsSuccessStatusCode)
            {
                string errorContent = await response.Content.ReadAsStringAsync();
                throw new Exception(errorContent);
            }

            string responseContent = await response.Content.ReadAsStringAsync();
            var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseContent);

            // Any JSON without a "response" key is rejected instead of yielding an empty answer.
            if (!jsonObject.ContainsKey("response"))
                throw new Exception("Invalid AI response");

            string result = jsonObject["response"].ToString().Trim();

            // Cache result
            if (aiCache.Count >= MAX_CACHE)
                aiCache.Remove(aiCache.Keys.First());
            // Only successful replies reach the cache, since every failure throws before this
            // point.
            aiCache[cacheKey] = result;

            return result;
        }

        // Clear cache on Ctrl+R
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // Clears only the model cache; the loaded laws stay in memory, and their count is
            // shown.
            if (e.Control && e.KeyCode == Keys.R)
            {
                aiCache.Clear();
                MessageBox.Show($"Cache cleared!\r\n{lawIndex.Count} laws loaded.", 
                    "Cache Cleared", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
