/*
 * Draws a scatter plot of discriminant scores that the caller supplies by filling LabelGrp,
 * LabelMem, ScoreGrp and ScoreMem before the form loads. Plot_Load maximizes the window, sizes
 * pictureBox1 to the area right of the buttons, creates a bitmap of that size with the Graphics
 * object g, and calls PlotData. PlotData reads the chosen dimensions from textBoxH and textBoxV
 * and fits the scale and origin fields. It then draws members as jittered circles and groups as
 * squares through xpos and ypos. Re-Draw repeats PlotData, and Save writes the bitmap as a BMP
 * file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;


namespace TwoStepQ2
{
    public partial class Plot: Form
    {
        private Button buttonSave;
        private Button buttonClose;
        private PictureBox pictureBox1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;

        /// <summary>
        /// Set by the caller before Show: group labels, member labels per group, and scores indexed
        /// [group][dimension] and [group][member][dimension].
        /// </summary>
        public string[]    LabelGrp;
        public string[][]  LabelMem;
        public double[][]  ScoreGrp;
        public double[][][] ScoreMem;

        /// <summary>
        /// Picture size in pixels (ph, pw), pixel origin (x0, y0), pixel ends of the axes (x1, y1)
        /// and pixels per score unit (ux, uy), all set by PlotData.
        /// </summary>
        public int    ph;
        public int    pw;
        public int    x0;
        public int    x1;
        public int    y0;
        public int    y1;
        public int    ux;
        public int    uy;

        /// <summary>
        /// Score ranges over every plotted point, followed by the same ranges widened on each side
        /// by a tenth of maxCoord.
        /// </summary>
        public double minX;
        public double maxX;
        public double minY;
        public double maxY;
        public double minX0;
        public double maxX1;
        public double minY0;
        public double maxY1;
        /// <summary>
        /// One-based dimensions shown on the horizontal and vertical axes; fctrV is 0 when only one
        /// dimension exists.
        /// </summary>
        public int    fctrH;
        public int    fctrV;
        public double maxCoord;
        public Graphics g;
        public Pen pnBk;  
        /// <summary>
        /// Base size in pixels for markers and text, one fortieth of the smaller picture side.
        /// </summary>
        public double r;

        private Label label1;
        private Label label2;
        private Button buttonDraw;
        private TextBox textBoxH;
        private TextBox textBoxV;
        private Container components;
        public Plot()
        {
            bool flag = false;
            try
            {
                
                InitializeComponent();
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        private void DisposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

 

        private void InitializeComponent()
        {
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonDraw = new System.Windows.Forms.Button();
            this.textBoxH = new System.Windows.Forms.TextBox();
            this.textBoxV = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            base.SuspendLayout();
            this.buttonSave.Location = new System.Drawing.Point(-1, 183);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 0;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(buttonSave_Click);
            this.buttonClose.Location = new System.Drawing.Point(-1, 241);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(buttonClose_Click);
            this.pictureBox1.Location = new System.Drawing.Point(179, 133);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 50);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 12);
            this.label1.TabIndex = 3;
            this.label1.Text = "H-Axis";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "V-Axis";
            this.buttonDraw.Location = new System.Drawing.Point(-1, 131);
            this.buttonDraw.Name = "buttonDraw";
            this.buttonDraw.Size = new System.Drawing.Size(75, 23);
            this.buttonDraw.TabIndex = 5;
            this.buttonDraw.Text = "Re-Draw";
            this.buttonDraw.UseVisualStyleBackColor = true;
            this.buttonDraw.Click += new System.EventHandler(buttonDraw_Click);
            this.textBoxH.Font = new System.Drawing.Font("MS UI Gothic", 11.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.textBoxH.Location = new System.Drawing.Point(8, 24);
            this.textBoxH.Name = "textBoxH";
            this.textBoxH.Size = new System.Drawing.Size(54, 22);
            this.textBoxH.TabIndex = 6;
            this.textBoxH.Text = "1";
            this.textBoxV.Font = new System.Drawing.Font("MS UI Gothic", 11.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.textBoxV.Location = new System.Drawing.Point(8, 83);
            this.textBoxV.Name = "textBoxV";
            this.textBoxV.Size = new System.Drawing.Size(54, 22);
            this.textBoxV.TabIndex = 7;
            this.textBoxV.Text = "2";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(329, 345);
            base.Controls.Add(this.textBoxV);
            base.Controls.Add(this.textBoxH);
            base.Controls.Add(this.buttonDraw);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.buttonClose);
            base.Controls.Add(this.buttonSave);
            base.Name = "Plot";
            this.Text = "Plot";
            base.Load += new System.EventHandler(Plot_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }


        /// <summary>
        /// Converts a score to a pixel column; with ux = 100 and x0 = 300, x = 0.5 maps to 350.
        /// </summary>
        public int xpos(double x)
        {
            return (int)(this.ux * x + this.x0);
        }

        /// <summary>
        /// Subtracts because pixel rows grow downward; with y0 = 200 and uy = 100, y = 0.5 maps to
        /// row 150, above the origin.
        /// </summary>
        public int ypos(double y)
        {
            return (int)(this.y0 - this.uy * y);
        }

        public void DrawCircle(double x, double y)
        {
            int size = (int)(r * 2.0);
            g.DrawEllipse(pnBk, (int)(xpos(x) - r), (int)(ypos(y) - r), size, size);
        }

        /// <summary>
        /// Draws a circle of radius 1.35r with s centered in it, both moved by the same random
        /// offsets dx and dy, so points with equal scores land at slightly different places. Each
        /// offset is (uniform - 0.5) times 1.2r, so values in [0, 1) from Module1.uniform keep it
        /// within ±0.6r. With r = 10 the circle is 27 pixels across and the font 16 pixels high.
        /// </summary>
        public unsafe void PlotCircle(string s, double xp, double yp)
        {
            var dx = (int)((Module1.uniform(Module1.randState) - 0.5) * (r * 0.6 * 2.0));
            var dy = (int)((Module1.uniform(Module1.randState) - 0.5) * (r * 0.6 * 2.0));
            double half = r * 1.35;

            var size = (int)(half * 2.0);
            g.DrawEllipse(pnBk, (int)(this.xpos(xp) - half) + dx, (int)(this.ypos(yp) - half) + dy, size, size);
            var font = new Font("Times New Roman", (int)(r * 1.6), GraphicsUnit.Pixel);
            var brush = new SolidBrush(Color.Black);
            var sizeF = this.g.MeasureString(s, font);
            // Centers the text on the point from its measured size, nudged right by 0.02 and down
            // by 0.1 of half the marker size.
            this.g.DrawString(s, font, brush, (int)(this.xpos(xp) - sizeF.Width * 0.5 + half * 0.02) + dx, (int)(this.ypos(yp) - sizeF.Height * 0.5 + half * 0.1) + dy);
        }


        /// <summary>
        /// Same layout as PlotCircle but with a square and no random offset; PlotData uses it for
        /// group points.
        /// </summary>
        public void PlotSquare(string s, double xp, double yp)
        {
            double half = r * 1.35;

            var size = (int)(half * 2.0);

            this.g.DrawRectangle(this.pnBk, (int)(this.xpos(xp) - half), 
               (int)(this.ypos(yp) - half), size, size);

            Font font = new Font("Times New Roman", (int)(r * 1.6), GraphicsUnit.Pixel);

            SolidBrush brush = new SolidBrush(Color.Black);

            var sizeF = g.MeasureString(s, font);

            g.DrawString(s, font, brush, (int)(this.xpos(xp) - sizeF.Width * 0.5 + half * 0.02), 
               (int)(this.ypos(yp) - sizeF.Height * 0.5 + half * 0.1));
        }

        /// <summary>
        /// Vertical coordinate of a score vector; with fctrV at 0, every point sits on the
        /// horizontal axis.
        /// </summary>
        private double ScoreV(double[] s)
        {
            return this.fctrV > 0 ? s[this.fctrV - 1] : 0.0;
        }

        public void PlotData()
        {
            // At least one group is needed, because nDim is read from ScoreGrp[0].
            int nDim = this.ScoreGrp[0].Length;
            int h;
            int v = 0;
            // h must be a whole number from 1 to nDim; v is checked only when more than one
            // dimension exists and otherwise stays 0. On bad input a message is shown, and neither
            // the fields nor the picture change.
            if (!int.TryParse(this.textBoxH.Text, out h) || h < 1 || h > nDim
                || (nDim > 1 && (!int.TryParse(this.textBoxV.Text, out v) || v < 1 || v > nDim)))
            {
                MessageBox.Show("H-Axis and V-Axis take a dimension from 1 to " + nDim + ".");
                return;
            }
            this.fctrH = h;
            this.fctrV = v;

            this.g.Clear(Color.White);
            // Ranges start at 0, so the origin always lies inside the plotted area.
            this.minX = this.maxX = this.minY = this.maxY = 0.0;
            for (int k = 0; k < this.ScoreGrp.Length; k++)
            {
                // Index -1 stands for the group's own score, so one loop covers the group point
                // and each of its members.
                for (int i = -1; i < this.ScoreMem[k].Length; i++)
                {
                    double[] s = i < 0 ? this.ScoreGrp[k] : this.ScoreMem[k][i];
                    this.minX = Math.Min(this.minX, s[h - 1]);
                    this.maxX = Math.Max(this.maxX, s[h - 1]);
                    this.minY = Math.Min(this.minY, this.ScoreV(s));
                    this.maxY = Math.Max(this.maxY, this.ScoreV(s));
                }
            }
            // maxCoord is the largest distance from 0 on either axis; a tenth of it is added as
            // margin on every side.
            this.maxCoord = Math.Max(Math.Max(-this.minX, this.maxX), Math.Max(-this.minY, this.maxY));
            this.minX0 = this.minX - this.maxCoord * 0.1;
            this.maxX1 = this.maxX + this.maxCoord * 0.1;
            this.minY0 = this.minY - this.maxCoord * 0.1;
            this.maxY1 = this.maxY + this.maxCoord * 0.1;

            this.r = Math.Min(this.pw, this.ph) / 40.0;
            this.pnBk = new Pen(Color.Black);
            Font font = new Font("Times New Roman", (int)(this.r * 1.6), GraphicsUnit.Pixel);
            // pad is the border kept free inside the picture: at least 2.5r, or half the widest
            // label plus r, so a label centered on a point at the edge still fits.
            double pad = this.r * 2.5;
            for (int k = 0; k < this.LabelGrp.Length; k++)
            {
                pad = Math.Max(pad, this.g.MeasureString(this.LabelGrp[k], font).Width * 0.5 + this.r);
                for (int i = 0; i < this.LabelMem[k].Length; i++)
                {
                    pad = Math.Max(pad, this.g.MeasureString(this.LabelMem[k][i], font).Width * 0.5 + this.r);
                }
            }
            // The smaller of the horizontal and vertical pixels per unit is used for both axes, so
            // one unit has the same length on each. With pw = 800, pad = 25 and a range from -1.1
            // to 1.1, the horizontal ratio is 750 / 2.2 ≈ 340.9, truncated to 340 unless the
            // vertical ratio is smaller.
            this.ux = (int)Math.Min((this.pw - 2.0 * pad) / (this.maxX1 - this.minX0), (this.ph - 2.0 * pad) / (this.maxY1 - this.minY0));
            this.uy = this.ux;
            // x0 and y0 put the midpoint of each widened range at the center of the picture; for a
            // range from -1.1 to 1.1 the midpoint is 0, so x0 = pw / 2.
            this.x0 = (int)(this.pw * 0.5 - this.ux * (this.minX0 + this.maxX1) * 0.5);
            this.y0 = (int)(this.ph * 0.5 + this.uy * (this.minY0 + this.maxY1) * 0.5);
            this.x1 = this.xpos(this.maxX1);
            this.y1 = this.ypos(this.maxY1);

            // Both axes pass through the pixel origin and span the widened ranges.
            this.g.DrawLine(this.pnBk, this.xpos(this.minX0), this.y0, this.x1, this.y0);
            this.g.DrawLine(this.pnBk, this.x0, this.ypos(this.minY0), this.x0, this.y1);
            // Members are drawn before groups, so group squares and labels are painted over member
            // circles where they overlap.
            for (int k = 0; k < this.LabelGrp.Length; k++)
            {
                for (int i = 0; i < this.LabelMem[k].Length; i++)
                {
                    this.PlotCircle(this.LabelMem[k][i], this.ScoreMem[k][i][h - 1], this.ScoreV(this.ScoreMem[k][i]));
                }
            }
            for (int k = 0; k < this.LabelGrp.Length; k++)
            {
                this.PlotSquare(this.LabelGrp[k], this.ScoreGrp[k][h - 1], this.ScoreV(this.ScoreGrp[k]));
            }
            // Refresh repaints the picture box, since the drawing went into its bitmap rather than
            // onto the screen.
            this.pictureBox1.Refresh();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }


        private void Plot_Load(object sender, EventArgs e)
        {
            // Maximizing and calling Update first lets ClientSize reflect the maximized window
            // before the picture box is sized from it.
            WindowState = FormWindowState.Maximized;
            Update();

            pictureBox1.Top     = 0;
            pictureBox1.Left    = buttonSave.Width + buttonSave.Left + 1;
            pictureBox1.Height  = this.ClientSize.Height;
            ph                  = pictureBox1.Height;
            pictureBox1.Width   = this.ClientSize.Width - pictureBox1.Left;

            pw                  = pictureBox1.Width;

            // The bitmap and g are created once at this size, and each PlotData call draws into
            // them.
            pictureBox1.Image   = new Bitmap(pw, ph);
           
            g                    = Graphics.FromImage(pictureBox1.Image);

            PlotData();
        }


        private void buttonSave_Click(object sender, EventArgs e)
        {
            saveFileDialog1.FileName = "*.bmp";
            saveFileDialog1.Filter = "Bitmap File (*.bmp)|*.bmp";
            if (saveFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                // Saves the bitmap PlotData drew into, as BMP, under the chosen name.
                this.pictureBox1.Image.Save(this.saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                System.Windows.Forms.MessageBox.Show(this.saveFileDialog1.FileName + " was saved.");
            }
        }



        private void buttonDraw_Click(object sender, EventArgs e)
        {
            PlotData();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With disposing true, the designer components are disposed first and
            // base.Dispose(true) runs even if that throws; otherwise only base.Dispose(false)
            // runs.
            if (disposing)
            {
                try { DisposeComponents(); }
                finally { base.Dispose(true); }
                return;
            }
            base.Dispose(false);
        }
    }
}
