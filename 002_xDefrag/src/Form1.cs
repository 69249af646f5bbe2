/*
 * Takes files and folders, lists those whose files have more than one fragment, and defragments
 * the rows the user selects. Two background workers share the window. The analysis worker walks
 * the given paths with DiskDefrag.ListFiles and hands back list rows. The defrag worker takes a
 * copy of the selected rows, defragments each file and recounts its fragments. Each start is
 * refused while either worker is busy, so at most one runs at a time. Progress flows through
 * ProgressChanged into the status closures, and the completed handlers fill or update the list on
 * the window thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace xDefrag
{
    /// <summary>
    /// The file window: lists the fragmented files among the given files and folders and
    /// defragments the selected ones.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// The paths given at start, analysed by Form1_Shown when the window is not standalone.
        /// </summary>
        private string[] args;
        private bool standalone;
        private Language language = new Language();
        private string selectedLanguage = Language.Stored_Language.English.ToString();
        private DefragManager defragManager = new DefragManager();
        /// <summary>
        /// Gives each row the file's display name and type name.
        /// </summary>
        private ShellImagelist.GetFileInfos fileInfos = new ShellImagelist.GetFileInfos();
        // The status lines are kept as texts to make, so a language change relabels them too.
        private Func<string> status = () => "";
        private Func<string> fileStatus = () => "";
        // Set while a progress report waits for the window, so a fast worker does not flood it.
        private volatile bool reportPending;

        public Form1(string[] args, bool standalone)
        {
            InitializeComponent();
            this.args = args;
            this.standalone = standalone;
            // Selecting the stored language below raises SelectedIndexChanged, which fills every
            // text through SetTexts.
            this.comboBoxLanguage.Items.AddRange(language.List_Lang());
            this.comboBoxLanguage.SelectedItem = selectedLanguage;
        }

        private string Translate(int id)
        {
            return language.Load_Language(selectedLanguage, id);
        }

        private void SetTexts()
        {
            this.Text = Translate(0);
            columnName.Text = Translate(4);
            columnType.Text = Translate(5);
            columnSize.Text = Translate(6);
            columnFragments.Text = Translate(7);
            buttonAddFolder.Text = Translate(12);
            buttonDefrag.Text = Translate(3);
            buttonStop.Text = Translate(14);
            buttonExit.Text = Translate(15);
            labelLanguage.Text = Translate(13);
            ShowStatus();
        }

        private void ShowStatus()
        {
            labelStatus.Text = status();
            labelFile.Text = fileStatus();
        }

        private void Analyse(string[] paths)
        {
            // A running worker of either kind blocks a new analysis, so the two workers never use
            // defragManager and reportPending at the same time.
            if (backgroundWorkerAnalyse.IsBusy || backgroundWorkerDefrag.IsBusy)
            {
                return;
            }
            animateControl1.StartAnimate();
            backgroundWorkerAnalyse.RunWorkerAsync(paths);
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            if (!standalone)
            {
                Analyse(args);
            }
        }

        private void buttonAddFolder_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                Analyse(new string[] { folderBrowserDialog1.SelectedPath });
            }
        }

        private void buttonDefrag_Click(object sender, EventArgs e)
        {
            // Nothing happens when no row is selected or a worker is running.
            if (backgroundWorkerAnalyse.IsBusy || backgroundWorkerDefrag.IsBusy || listView1.SelectedItems.Count == 0)
            {
                return;
            }
            if (MessageBox.Show(Translate(8), Translate(0), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // The selected rows are copied here on the window thread. The worker reads only this
            // array and each row's Tag.
            ListViewItem[] items = new ListViewItem[listView1.SelectedItems.Count];
            listView1.SelectedItems.CopyTo(items, 0);
            animateControl1.StartAnimate();
            backgroundWorkerDefrag.RunWorkerAsync(items);
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            // Both workers are asked to stop. Only the running one checks the flag, and it does so
            // before its next file.
            backgroundWorkerAnalyse.CancelAsync();
            backgroundWorkerDefrag.CancelAsync();
        }

        private void buttonExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void comboBoxLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedLanguage = (string)comboBoxLanguage.SelectedItem;
            SetTexts();
        }

        /// <summary>
        /// Runs on the worker: every given file and every file under a given folder; a row for
        /// each one with more than one fragment. What can't be read or doesn't exist is passed
        /// over. Stopped, it hands on the rows found so far.
        /// </summary>
        internal void backgroundWorkerAnalyse_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            List<ListViewItem> found = new List<ListViewItem>();
            // Result is set before the loop and Cancel is never set. A stopped run therefore still
            // returns the rows found so far, and RunWorkerCompleted can read Result without an
            // exception.
            e.Result = found;

            foreach (string path in (string[])e.Argument)
            {
                List<string> files = new List<string>();
                // A path that is neither an existing folder nor an existing file adds nothing.
                if (Directory.Exists(path))
                {
                    DiskDefrag.ListFiles(new DirectoryInfo(path), files);
                }
                else if (File.Exists(path))
                {
                    files.Add(Path.GetFullPath(path));
                }

                foreach (string file in files)
                {
                    // Checked before each file, so a stop ends the run between files but not while
                    // a folder is being listed.
                    if (worker.CancellationPending)
                    {
                        return;
                    }
                    if (!reportPending)
                    {
                        reportPending = true;
                        // Progress is always 0; only the file name is shown.
                        worker.ReportProgress(0, file);
                    }
                    // A file that throws while it is counted, named or sized gets no row.
                    try
                    {
                        int fragments = defragManager.Fragments(file);
                        if (fragments > 1)
                        {
                            // Size in whole KB, rounded up: 1 byte gives 1 KB, 2,048 bytes give 2
                            // KB, and an empty file gives 0 KB. N0 adds the culture's group
                            // separators.
                            ListViewItem item = new ListViewItem(new string[] {
                                fileInfos.DisplayName(file),
                                fileInfos.TypeName(file),
                                ((new FileInfo(file).Length + 1023) / 1024).ToString("N0") + " KB",
                                fragments.ToString() });
                            // The full path is kept in Tag; the defrag worker reads it back from
                            // there.
                            item.Tag = file;
                            found.Add(item);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void backgroundWorkerAnalyse_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            reportPending = false;
            string file = (string)e.UserState;
            status = () => Translate(2);
            fileStatus = () => Translate(10) + file;
            ShowStatus();
        }

        private void backgroundWorkerAnalyse_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            animateControl1.StopAnimate();
            List<ListViewItem> found = (List<ListViewItem>)e.Result;
            // Rows are appended, not replaced, so analysing the same folder twice lists its files
            // twice.
            listView1.Items.AddRange(found.ToArray());
            // Three rows show 3 followed by text 18; no rows shows text 16.
            status = () => found.Count == 0 ? Translate(16) : found.Count + Translate(18);
            fileStatus = () => "";
            ShowStatus();
        }

        /// <summary>
        /// Runs on the worker: defragments the file of each given row and counts its fragments
        /// anew. A file that can't be read or replaced is passed over.
        /// </summary>
        internal void backgroundWorkerDefrag_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Keyed by row and holding the fragment count after defragmenting. A file is added
            // only when both its defrag and its recount went through.
            Dictionary<ListViewItem, int> done = new Dictionary<ListViewItem, int>();
            e.Result = done;

            foreach (ListViewItem item in (ListViewItem[])e.Argument)
            {
                if (worker.CancellationPending)
                {
                    return;
                }
                string file = (string)item.Tag;
                if (!reportPending)
                {
                    reportPending = true;
                    worker.ReportProgress(0, file);
                }
                try
                {
                    // Every selected file is defragmented, even if its count has changed since the
                    // analysis.
                    defragManager.Defrag(file);
                    done[item] = defragManager.Fragments(file);
                }
                catch (Exception)
                {
                }
            }
        }

        private void backgroundWorkerDefrag_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            reportPending = false;
            string file = (string)e.UserState;
            status = () => Translate(9);
            fileStatus = () => Translate(24) + file;
            ShowStatus();
        }

        private void backgroundWorkerDefrag_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            animateControl1.StopAnimate();
            Dictionary<ListViewItem, int> done = (Dictionary<ListViewItem, int>)e.Result;
            foreach (KeyValuePair<ListViewItem, int> row in done)
            {
                // SubItems[3] is the Fragments column. Rows whose file threw keep their old count.
                row.Key.SubItems[3].Text = row.Value.ToString();
            }
            // Shows the number of files finished, not the number of rows selected.
            status = () => Translate(25) + done.Count;
            fileStatus = () => "";
            ShowStatus();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnType;
        private System.Windows.Forms.ColumnHeader columnSize;
        private System.Windows.Forms.ColumnHeader columnFragments;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.Label labelLanguage;
        private System.Windows.Forms.ComboBox comboBoxLanguage;
        private System.Windows.Forms.Button buttonAddFolder;
        private System.Windows.Forms.Button buttonDefrag;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.ImageList imageList1;
        private AnimateControl animateControl1;
        private System.ComponentModel.BackgroundWorker backgroundWorkerAnalyse;
        /// <summary>
        /// Shares the status labels, the animation and reportPending with the analysis worker.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorkerDefrag;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Turns on progress and cancellation for both workers, which ReportProgress and
        /// CancelAsync need, and hooks Shown so that args is analysed once the window appears.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnType = new System.Windows.Forms.ColumnHeader();
            this.columnSize = new System.Windows.Forms.ColumnHeader();
            this.columnFragments = new System.Windows.Forms.ColumnHeader();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelFile = new System.Windows.Forms.Label();
            this.labelLanguage = new System.Windows.Forms.Label();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.buttonAddFolder = new System.Windows.Forms.Button();
            this.buttonDefrag = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.buttonExit = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.animateControl1 = new xDefrag.AnimateControl();
            this.backgroundWorkerAnalyse = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerDefrag = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnType,
            this.columnSize,
            this.columnFragments});
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(596, 260);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnName
            // 
            this.columnName.Width = 240;
            // 
            // columnType
            // 
            this.columnType.Width = 140;
            // 
            // columnSize
            // 
            this.columnSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnSize.Width = 100;
            // 
            // columnFragments
            // 
            this.columnFragments.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnFragments.Width = 90;
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelStatus.Location = new System.Drawing.Point(12, 282);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(530, 18);
            // 
            // labelFile
            // 
            this.labelFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelFile.AutoEllipsis = true;
            this.labelFile.Location = new System.Drawing.Point(12, 302);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new System.Drawing.Size(530, 18);
            // 
            // labelLanguage
            // 
            this.labelLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelLanguage.Location = new System.Drawing.Point(12, 332);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Size = new System.Drawing.Size(200, 18);
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.Location = new System.Drawing.Point(218, 329);
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.Size = new System.Drawing.Size(150, 21);
            this.comboBoxLanguage.TabIndex = 1;
            this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBoxLanguage_SelectedIndexChanged);
            // 
            // buttonAddFolder
            // 
            this.buttonAddFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAddFolder.Location = new System.Drawing.Point(12, 362);
            this.buttonAddFolder.Name = "buttonAddFolder";
            this.buttonAddFolder.Size = new System.Drawing.Size(100, 26);
            this.buttonAddFolder.TabIndex = 2;
            this.buttonAddFolder.Click += new System.EventHandler(this.buttonAddFolder_Click);
            // 
            // buttonDefrag
            // 
            this.buttonDefrag.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonDefrag.Location = new System.Drawing.Point(118, 362);
            this.buttonDefrag.Name = "buttonDefrag";
            this.buttonDefrag.Size = new System.Drawing.Size(100, 26);
            this.buttonDefrag.TabIndex = 3;
            this.buttonDefrag.Click += new System.EventHandler(this.buttonDefrag_Click);
            // 
            // buttonStop
            // 
            this.buttonStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonStop.Location = new System.Drawing.Point(224, 362);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(100, 26);
            this.buttonStop.TabIndex = 4;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // buttonExit
            // 
            this.buttonExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExit.Location = new System.Drawing.Point(508, 362);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(100, 26);
            this.buttonExit.TabIndex = 5;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(48, 48);
            this.imageList1.Images.Add(global::xDefrag.Properties.Resources._001);
            // 
            // animateControl1
            // 
            this.animateControl1.AnimatedImages = this.imageList1;
            this.animateControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.animateControl1.Location = new System.Drawing.Point(560, 280);
            this.animateControl1.Name = "animateControl1";
            this.animateControl1.Size = new System.Drawing.Size(48, 48);
            // 
            // backgroundWorkerAnalyse
            // 
            this.backgroundWorkerAnalyse.WorkerReportsProgress = true;
            this.backgroundWorkerAnalyse.WorkerSupportsCancellation = true;
            this.backgroundWorkerAnalyse.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerAnalyse_DoWork);
            this.backgroundWorkerAnalyse.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerAnalyse_ProgressChanged);
            this.backgroundWorkerAnalyse.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerAnalyse_RunWorkerCompleted);
            // 
            // backgroundWorkerDefrag
            // 
            this.backgroundWorkerDefrag.WorkerReportsProgress = true;
            this.backgroundWorkerDefrag.WorkerSupportsCancellation = true;
            this.backgroundWorkerDefrag.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerDefrag_DoWork);
            this.backgroundWorkerDefrag.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerDefrag_ProgressChanged);
            this.backgroundWorkerDefrag.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerDefrag_RunWorkerCompleted);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(620, 400);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.labelLanguage);
            this.Controls.Add(this.comboBoxLanguage);
            this.Controls.Add(this.buttonAddFolder);
            this.Controls.Add(this.buttonDefrag);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.animateControl1);
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
