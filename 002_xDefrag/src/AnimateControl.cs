/*
 * A WinForms user control that cycles through the images of an assigned ImageList in a docked
 * picture box on a timer. StartAnimate shows the first image, makes the control visible and starts
 * the timer. Each elapsed tick shows the image at the current index and advances it, wrapping to
 * zero; when Random is set, each wrap jumps to a random starting image. StopAnimate clears the
 * image, stops the timer and hides the control. The timer and the index are the state these
 * methods share.
 */
namespace xDefrag
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Timers;

    public class AnimateControl : System.Windows.Forms.UserControl
    {
        private System.Timers.Timer aTimer = new System.Timers.Timer();
        private int _Interval = 800;
        private System.Random rnd = new Random();
        /// <summary>
        /// Index of the next image a tick will show; StopAnimate leaves it as is, so a restart
        /// carries on from it.
        /// </summary>
        private int SelectedIndex;
        private bool _Random;
        private ImageList fAnimatedImages;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;


        public AnimateControl()
        {
            InitializeComponent();
            this.Visible = false;

            aTimer.Elapsed += new ElapsedEventHandler(aTimer_Elapsed);

            // timer runs on a background thread: call invoke
            aTimer.SynchronizingObject = this;
        }

        /// <summary>
        /// With three images and Random off, ticks show 0, 1, 2, 0, 1, 2; with Random on, each wrap
        /// picks a start r and then shows r up to the last image.
        /// </summary>
        void aTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (SelectedIndex == this.AnimatedImages.Images.Count)
            {
                SelectedIndex = 0;
            }

            if (SelectedIndex == 0 & Random)
            {
                SelectedIndex = rnd.Next(0, fAnimatedImages.Images.Count);
            }

            pictureBox1.Image = this.AnimatedImages.Images[SelectedIndex];
            SelectedIndex += 1;
            Application.DoEvents();
        }


        #region Public methods and...

        public bool Random
        {
            get
            {
                return _Random;
            }
            set
            {
                _Random = value;
            }
        }

        /// <summary>
        /// The getter raises values below 80 to 80 and stores that, so setting 50 reads back 80;
        /// the value is applied only in StartAnimate.
        /// </summary>
        public int TimerInterval
        {
            get
            {
                if (_Interval < 80)
                {
                    _Interval = 80;
                }

                return _Interval;

            }
            set
            {
                _Interval = value;
            }
        }

        public ImageList AnimatedImages
        {
            get
            {
                return fAnimatedImages;
            }
            set
            {
                fAnimatedImages = value;
            }
        }

        public void StartAnimate()
        {
            bool OK = true;

            // With no list or an empty list, the control stays hidden and the timer never starts.
            if (this.AnimatedImages == null)
            {
                OK = false;
            }
            else if (this.AnimatedImages.Images.Count == 0)
            {
                OK = false;
            }

            if (OK)
            {
                pictureBox1.Image = this.AnimatedImages.Images[0];
                Application.DoEvents();
                this.Visible = true;

                aTimer.Interval = TimerInterval;

                aTimer.Start();

            }

        }

        #endregion

        /// <summary>
        /// Same stepping as aTimer_Elapsed, with a plain EventArgs signature.
        /// </summary>
        private void aTimer_Tick(object sender, System.EventArgs e)
        {
            if (SelectedIndex == this.AnimatedImages.Images.Count)
            {
                SelectedIndex = 0;
            }

            if (SelectedIndex == 0 & Random)
            {
                SelectedIndex = rnd.Next(0, fAnimatedImages.Images.Count);
            }

            pictureBox1.Image = this.AnimatedImages.Images[SelectedIndex];
            SelectedIndex += 1;
            Application.DoEvents();
        }

        public void StopAnimate()
        {
            pictureBox1.Image = null;
            aTimer.Stop();
            this.Visible = false;
        }

        #region  "Component Designer generated code "

        /// <summary>
        /// The timer is disposed only on an explicit dispose, before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing & !(components == null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                aTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        // NOTE: The following procedure is required by the Component Designer
        // It can be modified using the Component Designer.
        // Do not modify it using the code editor.

        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Image = global::xDefrag.Properties.Resources._001;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // AnimateControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.MinimumSize = new System.Drawing.Size(48, 48);
            this.Name = "AnimateControl";
            this.Size = new System.Drawing.Size(48, 48);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
    }

        #endregion
}
