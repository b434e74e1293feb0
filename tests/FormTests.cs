/*
 * Opens three Form1 windows on the Ui thread over a temporary folder of law files, then drives
 * them as a user would: type a question, click a button, and wait until that button is enabled
 * again before checking titles, list items, answer text and the message-box texts that Ui
 * collects. Windows is shared by every fact in FormTests, so the facts reuse the same forms, cache
 * and server. Any fact that stops the server or changes its model restarts it with "mistral" in a
 * finally block, so later facts find it serving.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LegalAIAssistant.My;
using Ollama;
using Xunit;

namespace LegalAIAssistant.Tests
{
    // The windows are all opened first: the form's HttpClient takes its timeout on Load, which
    // can only be set before the first request.
    public sealed class Windows : IDisposable
    {
        private readonly string root;
        public readonly string LawsFolder;
        public readonly string OtherFolder;
        public Form1 Main;
        public Form1 NoLaws;
        public Form1 Browsed;
        public OllamaServer Server;

        public Windows()
        {
            // A GUID in "N" format gives each run its own folder; Dispose deletes the whole tree.
            root = Path.Combine(Path.GetTempPath(), "LegalAIAssistant.Tests." + Guid.NewGuid().ToString("N"));
            LawsFolder = Directory.CreateDirectory(Path.Combine(root, "laws")).FullName;
            OtherFolder = Directory.CreateDirectory(Path.Combine(root, "other")).FullName;
            string emptyFolder = Directory.CreateDirectory(Path.Combine(root, "empty")).FullName;
            // "landlord" and "deposit" appear only in this file, so its second sentence is the
            // answer SendToAIAnswersFromTheMatchingLaw expects; OtherFolder gets one file so that
            // browsing to it reports "1 laws loaded".
            File.WriteAllText(Path.Combine(LawsFolder, "deposit.txt"), "A tenant must pay the deposit. The landlord returns the deposit within 30 days.");
            File.WriteAllText(Path.Combine(LawsFolder, "employment.txt"), "An employer gives notice before dismissal.");
            File.WriteAllText(Path.Combine(OtherFolder, "traffic.txt"), "Drivers stop at red lights.");

            // The forms are created inside Ui.Run so they belong to Ui's STA thread, whose message
            // pumping runs them.
            Ui.Run(() =>
            {
                Main = Open(LawsFolder);
                NoLaws = Open(emptyFolder);
                Browsed = Open(LawsFolder);
            });
            Serve("mistral");
        }

        // Starts the Ollama stand-in anew, serving the given model.
        public void Serve(string model)
        {
            // Closing the old listener frees the address that the new listener takes.
            Server?.Dispose();
            Server = new OllamaServer(new[] { model });
            Server.Start();
        }

        private static Form1 Open(string folder)
        {
            // The shared setting is written just before each Form1 is created and shown, so each
            // window starts with its own folder: NoLaws gets the empty one.
            MySettingsProperty.Settings.LawsFolder = folder;
            var form = new Form1();
            form.Show();
            return form;
        }

        public void Dispose()
        {
            // The server stops first, then the forms close on their own thread, before the folder
            // they read from is deleted.
            Server.Dispose();
            Ui.Run(() =>
            {
                Main.Close();
                NoLaws.Close();
                Browsed.Close();
            });
            Directory.Delete(root, true);
        }
    }

    /// <summary>
    /// xUnit builds one Windows for this class and disposes it after the last fact.
    /// </summary>
    public sealed class FormTests : IClassFixture<Windows>
    {
        private readonly Windows windows;

        public FormTests(Windows windows)
        {
            this.windows = windows;
        }

        /// <summary>
        /// A refused question leaves the button enabled, so WaitUntil returns at once; a message
        /// box the click opens is closed by Ui's timer during its own modal loop.
        /// </summary>
        private static void Ask(Form1 form, string question)
        {
            form.Txt_Question.Text = question;
            form.Btn_AskAI.PerformClick();
            Ui.WaitUntil(() => form.Btn_AskAI.Enabled);
        }

        private static void Send(Form1 form, int choice)
        {
            form.Lst_Interpretations.SelectedIndex = choice;
            form.Btn_ConfirmInterpretation.PerformClick();
            Ui.WaitUntil(() => form.Btn_ConfirmInterpretation.Enabled);
        }

        [Fact]
        public void StartLoadsTheLawsOfTheSavedFolder()
        {
            Ui.Run(() =>
            {
                Assert.Equal("Legal AI Assistant (2 laws loaded)", windows.Main.Text);
                Assert.Equal(windows.LawsFolder, windows.Main.Txt_LawsPath.Text);
            });
        }

        [Fact]
        public void BrowseFolderSavesTheFolderAndReloadsTheLaws()
        {
            Ui.Run(() =>
            {
                // Set before the click, because Ui's timer reads it as soon as the dialog appears;
                // Browsed is used so Main keeps its two laws.
                Ui.FolderToPick = windows.OtherFolder;
                windows.Browsed.Btn_BrowseFolder.PerformClick();

                Assert.Equal("Folder updated!\r\n1 laws loaded.", Ui.Messages.Last());
                Assert.Equal("Legal AI Assistant (1 laws loaded)", windows.Browsed.Text);
                // A fresh MySettings loads from the settings store instead of sharing the
                // synchronized instance, so it sees only the value that was saved.
                Assert.Equal(windows.OtherFolder, new MySettings().LawsFolder);
            });
        }

        [Fact]
        public void AskAIListsThreeInterpretationsWithoutTheirNumbers()
        {
            Ui.Run(() =>
            {
                Ask(windows.Main, "Can my landlord keep the deposit?");

                // The server answers "Can my landlord keep the deposit?" with lines such as "1.
                // The rights a person holds as to landlord keep deposit" and "2) The duties ...",
                // so items starting with "The " show that both "1." and "2)" prefixes were
                // stripped.
                var items = windows.Main.Lst_Interpretations.Items.Cast<string>().ToList();
                Assert.Equal(3, items.Distinct().Count());
                Assert.All(items, item => Assert.StartsWith("The ", item));
                Assert.True(windows.Main.Btn_ConfirmInterpretation.Visible);
            });
        }

        [Fact]
        public void SendToAIAnswersFromTheMatchingLaw()
        {
            Ui.Run(() =>
            {
                Ask(windows.Main, "Must the landlord return the deposit?");
                Send(windows.Main, 1);

                Assert.Contains("The landlord returns the deposit within 30 days.", windows.Main.Txt_Answer.Text);
                Assert.DoesNotContain("employer", windows.Main.Txt_Answer.Text);
            });
        }

        [Fact]
        public void CtrlRClearsTheAnswerCache()
        {
            Ui.Run(() =>
            {
                Form1 form = windows.Main;
                // The first ask fills the form's cache while the server runs; with the server
                // gone, the second ask can only get its three items from that cache, and after
                // Ctrl+R the third must fail.
                Ask(form, "Who owns the garden fence?");
                windows.Server.Dispose();
                try
                {
                    Ask(form, "Who owns the garden fence?");
                    Assert.Equal(3, form.Lst_Interpretations.Items.Count);

                    // SendKeys goes to the active window, so the form must be active and the
                    // question box focused before "^r" (Ctrl+R) is sent.
                    form.Activate();
                    Ui.WaitUntil(() => Form.ActiveForm == form);
                    form.Txt_Question.Focus();
                    SendKeys.SendWait("^r");
                    Ui.WaitUntil(() => Ui.Messages.Last().StartsWith("Cache cleared!"));

                    Ask(form, "Who owns the garden fence?");
                    Assert.Empty(form.Lst_Interpretations.Items);
                    Assert.StartsWith("Error: ", Ui.Messages.Last());
                }
                finally
                {
                    windows.Serve("mistral");
                }
            });
        }

        [Fact]
        public void AskAIRefusesAnEmptyQuestionAndAMissingLawIndex()
        {
            Ui.Run(() =>
            {
                Ask(windows.Main, "   ");
                Assert.Equal("Please enter a question", Ui.Messages.Last());

                Assert.Equal("Legal AI Assistant (No laws found)", windows.NoLaws.Text);
                Ask(windows.NoLaws, "Is theft a crime?");
                Assert.Equal("No laws loaded. Please select a folder with law files.", Ui.Messages.Last());
                Assert.Empty(windows.NoLaws.Lst_Interpretations.Items);
            });
        }

        [Fact]
        public void SendToAIReportsWhenNoLawMatches()
        {
            Ui.Run(() =>
            {
                Ask(windows.Main, "Is jaywalking punished?");
                Send(windows.Main, 0);

                Assert.StartsWith("No relevant law found.", windows.Main.Txt_Answer.Text);
                Assert.Contains("jaywalking", windows.Main.Txt_Answer.Text);
            });
        }

        [Fact]
        public void SendToAIShowsTheServersErrorForAMissingModel()
        {
            Ui.Run(() =>
            {
                Ask(windows.Main, "Can a tenant sublet the flat?");
                windows.Serve("llama3");
                try
                {
                    Send(windows.Main, 0);
                    Assert.StartsWith("Error: ", windows.Main.Txt_Answer.Text);
                    // The server serializes the message model "mistral" not found to JSON, which
                    // escapes the quotes as \"; this text is the escaped form, so the form shows
                    // the response body as it was received.
                    Assert.Contains("model \\\"mistral\\\" not found", windows.Main.Txt_Answer.Text);
                }
                finally
                {
                    windows.Serve("mistral");
                }
            });
        }
    }
}
