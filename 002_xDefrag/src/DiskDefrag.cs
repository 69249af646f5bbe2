/*
 * Shows one drive's size figures and, when asked, runs a background worker that lists every file
 * on the drive and defragments each one with more than one fragment. A run starts from the button.
 * When the window is not standalone, it starts from the Shown event once the drive passes its type
 * and readiness checks. The worker reports the current file through ProgressChanged, which
 * rebuilds the status texts as closures. RunWorkerCompleted restores the idle texts, refreshes the
 * size figures and may power the machine off. Every visible text goes through Translate, so a
 * language change reruns SetTexts over the same state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace xDefrag
{
    /// <summary>
    /// The drive window: defragments every fragmented file on one drive.
    /// </summary>
    public class DiskDefrag : Form
    {
        /// <summary>
        /// Sizes are divided by this with integer division, so they are rounded down.
        /// </summary>
        private const long MB = 1024 * 1024;

        private DriveInfo drive;
        /// <summary>
        /// Set by the caller; only DiskDefrag_Shown reads it.
        /// </summary>
        private bool standalone;
        private Language language = new Language();
        private string selectedLanguage = Language.Stored_Language.English.ToString();
        /// <summary>
        /// Used only inside the worker, for counting fragments and for defragmenting.
        /// </summary>
        private DefragManager defragManager = new DefragManager();
        // The status lines are kept as texts to make, so a language change relabels them too.
        private Func<string> status = () => "";
        private Func<string> fileStatus = () => "";
        // Set while a progress report waits for the window, so a fast worker does not flood it.
        private volatile bool reportPending;

        public DiskDefrag(DriveInfo drive, bool standalone)
        {
            InitializeComponent();
            this.drive = drive;
            this.standalone = standalone;
            // drive must be set before the selection below: selecting an item raises
            // SelectedIndexChanged, and SetTexts then reads drive.Name and the drive's sizes.
            this.comboBoxLanguage.Items.AddRange(language.List_Lang());
            this.comboBoxLanguage.SelectedItem = selectedLanguage;
        }

        private string Translate(int id)
        {
            // Looks up a text by id in the language currently chosen in the combo box.
            return language.Load_Language(selectedLanguage, id);
        }

        private void SetTexts()
        {
            this.Text = Translate(0) + " " + drive.Name;
            if (drive.IsReady)
            {
                // Whole megabytes: a 500,000,000-byte drive shows 476 MB. When the drive is not
                // ready, the three size lines keep whatever they showed before.
                labelSize.Text = Translate(31) + " " + drive.TotalSize / MB + " MB";
                labelFree.Text = Translate(32) + " " + drive.TotalFreeSpace / MB + " MB";
                labelUsed.Text = Translate(33) + " " + (drive.TotalSize - drive.TotalFreeSpace) / MB + " MB";
            }
            labelProgress.Text = Translate(37);
            checkBoxShutdown.Text = Translate(41);
            labelLanguage.Text = Translate(13);
            buttonDefrag.Text = Translate(3);
            buttonStop.Text = Translate(14);
            buttonExit.Text = Translate(15);
            // Reruns the status closures so a language change also relabels a run in progress.
            ShowStatus();
        }

        private void ShowStatus()
        {
            labelStatus.Text = status();
            labelFile.Text = fileStatus();
        }

        /// <summary>
        /// Adds every file under the folder, passing over links and what can't be read.
        /// </summary>
        internal static void ListFiles(DirectoryInfo folder, List<string> files)
        {
            // Errors are caught per folder. A folder that can't be read ends only its own listing
            // and keeps the files already added from it, and its parent goes on with its next
            // subfolder.
            try
            {
                foreach (FileInfo file in folder.GetFiles())
                {
                    // Reparse points are skipped, so a linked folder is not walked and a link back
                    // up the tree can't make the recursion loop.
                    if ((file.Attributes & FileAttributes.ReparsePoint) == 0)
                    {
                        files.Add(file.FullName);
                    }
                }
                foreach (DirectoryInfo subfolder in folder.GetDirectories())
                {
                    if ((subfolder.Attributes & FileAttributes.ReparsePoint) == 0)
                    {
                        ListFiles(subfolder, files);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
        }

        private void DiskDefrag_Shown(object sender, EventArgs e)
        {
            // CD and network drives are refused before readiness is checked; in both cases the
            // window closes without defragmenting.
            if (drive.DriveType == DriveType.CDRom || drive.DriveType == DriveType.Network)
            {
                MessageBox.Show(Translate(29), Translate(0));
                Close();
                return;
            }
            if (!drive.IsReady)
            {
                MessageBox.Show(Translate(34), Translate(0));
                Close();
                return;
            }

            // A drive given on the command line is defragmented at once.
            if (!standalone)
            {
                StartDefrag();
            }
        }

        private void StartDefrag()
        {
            // RunWorkerAsync throws on a busy worker, so a second start during a run is ignored.
            if (backgroundWorker1.IsBusy)
            {
                return;
            }
            if (MessageBox.Show(Translate(49) + drive.Name, Translate(0), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // The button stays off until RunWorkerCompleted turns it back on.
            buttonDefrag.Enabled = false;
            progressBar1.Value = 0;
            animateControl1.StartAnimate();
            backgroundWorker1.RunWorkerAsync();
        }

        private void buttonDefrag_Click(object sender, EventArgs e)
        {
            StartDefrag();
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending. The worker checks it before each file, so
            // the file in hand is finished first, and a stop during the listing is not seen until
            // the listing ends.
            if (backgroundWorker1.IsBusy && MessageBox.Show(Translate(36), Translate(0), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                backgroundWorker1.CancelAsync();
            }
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
        /// Runs on the worker: lists the drive's files, then defragments each one that has more
        /// than one fragment. A file that can't be read or replaced is passed over.
        /// </summary>
        internal void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // This first report carries no file, which ProgressChanged shows as the listing state.
            worker.ReportProgress(0);
            List<string> files = new List<string>();
            ListFiles(drive.RootDirectory, files);

            for (int i = 0; i < files.Count; i++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                if (!reportPending)
                {
                    reportPending = true;
                    // Percent comes from the index: file 250 of 1,000 gives 25. Inside the loop
                    // files.Count is at least one.
                    worker.ReportProgress(i * 100 / files.Count, files[i]);
                }
                try
                {
                    // A file with one fragment or none is left alone. An exception from counting
                    // or defragmenting passes the file over and the loop goes on.
                    if (defragManager.Fragments(files[i]) > 1)
                    {
                        defragManager.Defrag(files[i]);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Cleared on the window thread so the worker may send its next report.
            reportPending = false;
            string file = (string)e.UserState;
            // Without a file the worker is still listing the drive.
            status = () => Translate(file == null ? 52 : 30);
            fileStatus = () => file == null ? "" : Translate(24) + file;
            progressBar1.Value = e.ProgressPercentage;
            ShowStatus();
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            animateControl1.StopAnimate();
            status = () => "";
            fileStatus = () => "";
            // SetTexts reruns so the size figures show the free space left after the run.
            SetTexts();
            buttonDefrag.Enabled = true;
            // A cancelled run leaves the bar where the last report put it and never powers off.
            if (e.Cancelled)
            {
                MessageBox.Show(Translate(50), Translate(0));
                return;
            }

            progressBar1.Value = 100;
            if (checkBoxShutdown.Checked)
            {
                // The power-off request is made before the final message box is shown.
                new BootManager().Shutdown(BootManager.BootFlags.POWEROFF);
            }
            MessageBox.Show(Translate(51), Translate(0));
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelSize;
        private System.Windows.Forms.Label labelFree;
        private System.Windows.Forms.Label labelUsed;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.Label labelProgress;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.CheckBox checkBoxShutdown;
        private System.Windows.Forms.Label labelLanguage;
        private System.Windows.Forms.ComboBox comboBoxLanguage;
        private System.Windows.Forms.Button buttonDefrag;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.ImageList imageList1;
        private AnimateControl animateControl1;
        /// <summary>
        /// Its DoWork runs off the window thread; ProgressChanged and RunWorkerCompleted run on it.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Turns on progress reporting and cancellation for the worker, which ReportProgress and
        /// CancelAsync need, and hooks Shown for the drive checks.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelSize = new System.Windows.Forms.Label();
            this.labelFree = new System.Windows.Forms.Label();
            this.labelUsed = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelFile = new System.Windows.Forms.Label();
            this.labelProgress = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.checkBoxShutdown = new System.Windows.Forms.CheckBox();
            this.labelLanguage = new System.Windows.Forms.Label();
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.buttonDefrag = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.buttonExit = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.animateControl1 = new xDefrag.AnimateControl();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // labelSize
            // 
            this.labelSize.Location = new System.Drawing.Point(12, 12);
            this.labelSize.Name = "labelSize";
            this.labelSize.Size = new System.Drawing.Size(360, 18);
            // 
            // labelFree
            // 
            this.labelFree.Location = new System.Drawing.Point(12, 32);
            this.labelFree.Name = "labelFree";
            this.labelFree.Size = new System.Drawing.Size(360, 18);
            // 
            // labelUsed
            // 
            this.labelUsed.Location = new System.Drawing.Point(12, 52);
            this.labelUsed.Name = "labelUsed";
            this.labelUsed.Size = new System.Drawing.Size(360, 18);
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(12, 84);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(436, 18);
            // 
            // labelFile
            // 
            this.labelFile.AutoEllipsis = true;
            this.labelFile.Location = new System.Drawing.Point(12, 104);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new System.Drawing.Size(436, 18);
            // 
            // labelProgress
            // 
            this.labelProgress.Location = new System.Drawing.Point(12, 132);
            this.labelProgress.Name = "labelProgress";
            this.labelProgress.Size = new System.Drawing.Size(436, 18);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 152);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(436, 23);
            // 
            // checkBoxShutdown
            // 
            this.checkBoxShutdown.Location = new System.Drawing.Point(12, 186);
            this.checkBoxShutdown.Name = "checkBoxShutdown";
            this.checkBoxShutdown.Size = new System.Drawing.Size(436, 20);
            this.checkBoxShutdown.TabIndex = 0;
            // 
            // labelLanguage
            // 
            this.labelLanguage.Location = new System.Drawing.Point(12, 220);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Size = new System.Drawing.Size(200, 18);
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.Location = new System.Drawing.Point(218, 217);
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.Size = new System.Drawing.Size(150, 21);
            this.comboBoxLanguage.TabIndex = 1;
            this.comboBoxLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBoxLanguage_SelectedIndexChanged);
            // 
            // buttonDefrag
            // 
            this.buttonDefrag.Location = new System.Drawing.Point(12, 252);
            this.buttonDefrag.Name = "buttonDefrag";
            this.buttonDefrag.Size = new System.Drawing.Size(90, 26);
            this.buttonDefrag.TabIndex = 2;
            this.buttonDefrag.Click += new System.EventHandler(this.buttonDefrag_Click);
            // 
            // buttonStop
            // 
            this.buttonStop.Location = new System.Drawing.Point(108, 252);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(90, 26);
            this.buttonStop.TabIndex = 3;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            // 
            // buttonExit
            // 
            this.buttonExit.Location = new System.Drawing.Point(358, 252);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(90, 26);
            this.buttonExit.TabIndex = 4;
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
            this.animateControl1.Location = new System.Drawing.Point(400, 12);
            this.animateControl1.Name = "animateControl1";
            this.animateControl1.Size = new System.Drawing.Size(48, 48);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // DiskDefrag
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 290);
            this.Controls.Add(this.labelSize);
            this.Controls.Add(this.labelFree);
            this.Controls.Add(this.labelUsed);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.labelProgress);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.checkBoxShutdown);
            this.Controls.Add(this.labelLanguage);
            this.Controls.Add(this.comboBoxLanguage);
            this.Controls.Add(this.buttonDefrag);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.animateControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DiskDefrag";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Shown += new System.EventHandler(this.DiskDefrag_Shown);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
