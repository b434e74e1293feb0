namespace LegalAIAssistant
{
    public partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        internal System.Windows.Forms.TextBox Txt_Question;
        internal System.Windows.Forms.Button Btn_AskAI;
        internal System.Windows.Forms.RichTextBox Txt_Answer;
        internal System.Windows.Forms.Label lblSelectMeaning;
        internal System.Windows.Forms.ListBox Lst_Interpretations;
        internal System.Windows.Forms.Button Btn_ConfirmInterpretation;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.TextBox Txt_LawsPath;
        internal System.Windows.Forms.Button Btn_BrowseFolder;
        internal System.Windows.Forms.Label Label2;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void InitializeComponent()
        {
            this.Txt_Question = new System.Windows.Forms.TextBox();
            this.Btn_AskAI = new System.Windows.Forms.Button();
            this.Txt_Answer = new System.Windows.Forms.RichTextBox();
            this.lblSelectMeaning = new System.Windows.Forms.Label();
            this.Lst_Interpretations = new System.Windows.Forms.ListBox();
            this.Btn_ConfirmInterpretation = new System.Windows.Forms.Button();
            this.Label1 = new System.Windows.Forms.Label();
            this.Txt_LawsPath = new System.Windows.Forms.TextBox();
            this.Btn_BrowseFolder = new System.Windows.Forms.Button();
            this.Label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Txt_Question
            // 
            this.Txt_Question.Location = new System.Drawing.Point(28, 80);
            this.Txt_Question.Name = "Txt_Question";
            this.Txt_Question.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.Txt_Question.Size = new System.Drawing.Size(348, 26);
            this.Txt_Question.TabIndex = 1;
            this.Txt_Question.Text = "type your question";
            // 
            // Btn_AskAI
            // 
            this.Btn_AskAI.Location = new System.Drawing.Point(417, 62);
            this.Btn_AskAI.Name = "Btn_AskAI";
            this.Btn_AskAI.Size = new System.Drawing.Size(128, 62);
            this.Btn_AskAI.TabIndex = 4;
            this.Btn_AskAI.Text = "AskAI";
            this.Btn_AskAI.UseVisualStyleBackColor = true;
            this.Btn_AskAI.Click += new System.EventHandler(this.Btn_AskAI_Click);
            // 
            // Txt_Answer
            // 
            this.Txt_Answer.Location = new System.Drawing.Point(589, 66);
            this.Txt_Answer.Name = "Txt_Answer";
            this.Txt_Answer.Size = new System.Drawing.Size(522, 352);
            this.Txt_Answer.TabIndex = 5;
            this.Txt_Answer.Text = "";
            // 
            // lblSelectMeaning
            // 
            this.lblSelectMeaning.AutoSize = true;
            this.lblSelectMeaning.Location = new System.Drawing.Point(24, 120);
            this.lblSelectMeaning.Name = "lblSelectMeaning";
            this.lblSelectMeaning.Size = new System.Drawing.Size(57, 20);
            this.lblSelectMeaning.TabIndex = 6;
            this.lblSelectMeaning.Text = "Label1";
            // 
            // Lst_Interpretations
            // 
            this.Lst_Interpretations.FormattingEnabled = true;
            this.Lst_Interpretations.HorizontalScrollbar = true;
            this.Lst_Interpretations.ItemHeight = 20;
            this.Lst_Interpretations.Location = new System.Drawing.Point(28, 143);
            this.Lst_Interpretations.Name = "Lst_Interpretations";
            this.Lst_Interpretations.ScrollAlwaysVisible = true;
            this.Lst_Interpretations.Size = new System.Drawing.Size(517, 224);
            this.Lst_Interpretations.TabIndex = 7;
            // 
            // Btn_ConfirmInterpretation
            // 
            this.Btn_ConfirmInterpretation.Location = new System.Drawing.Point(212, 386);
            this.Btn_ConfirmInterpretation.Name = "Btn_ConfirmInterpretation";
            this.Btn_ConfirmInterpretation.Size = new System.Drawing.Size(95, 32);
            this.Btn_ConfirmInterpretation.TabIndex = 8;
            this.Btn_ConfirmInterpretation.Text = "Send to AI";
            this.Btn_ConfirmInterpretation.UseVisualStyleBackColor = true;
            this.Btn_ConfirmInterpretation.Click += new System.EventHandler(this.Btn_ConfirmInterpretation_Click);
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(585, 41);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(58, 20);
            this.Label1.TabIndex = 9;
            this.Label1.Text = "Output";
            // 
            // Txt_LawsPath
            // 
            this.Txt_LawsPath.Location = new System.Drawing.Point(125, 38);
            this.Txt_LawsPath.Name = "Txt_LawsPath";
            this.Txt_LawsPath.Size = new System.Drawing.Size(100, 26);
            this.Txt_LawsPath.TabIndex = 10;
            // 
            // Btn_BrowseFolder
            // 
            this.Btn_BrowseFolder.Location = new System.Drawing.Point(242, 24);
            this.Btn_BrowseFolder.Name = "Btn_BrowseFolder";
            this.Btn_BrowseFolder.Size = new System.Drawing.Size(152, 48);
            this.Btn_BrowseFolder.TabIndex = 11;
            this.Btn_BrowseFolder.Text = "Browsefilesfolder";
            this.Btn_BrowseFolder.UseVisualStyleBackColor = true;
            this.Btn_BrowseFolder.Click += new System.EventHandler(this.Btn_BrowseFolder_Click);
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Location = new System.Drawing.Point(28, 40);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(91, 20);
            this.Label2.TabIndex = 12;
            this.Label2.Text = "LawsFolder";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1147, 454);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Btn_BrowseFolder);
            this.Controls.Add(this.Txt_LawsPath);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.Btn_ConfirmInterpretation);
            this.Controls.Add(this.Lst_Interpretations);
            this.Controls.Add(this.lblSelectMeaning);
            this.Controls.Add(this.Txt_Answer);
            this.Controls.Add(this.Btn_AskAI);
            this.Controls.Add(this.Txt_Question);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
