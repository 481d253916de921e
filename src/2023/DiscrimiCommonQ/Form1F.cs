/*
 * Reads a grouped categorical data file, converts each variable's categories into numbers with
 * Module1.commonQ, and derives discriminant weights and scores for groups and their members.
 * buttonGO_Click asks for an input path and an output path and passes both to Analyze. Analyze
 * parses the file section by section with SeekSlash and SeekStr, builds covariance matrices, makes
 * two Module1.jacobi calls, writes the results through WriteRow and opens a Plot window holding
 * the scores. The writer fout and Module1.randState stay alive after Analyze returns, and
 * Form1_FormClosing closes the writer and releases the random state.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace TwoStepQ2
{
    public partial class Form1 : Form
    {
        private Button buttonGO;

        private Button buttonClose;

        /// <summary>
        /// Output writer shared by Analyze and WriteRow; it stays open between runs and is closed
        /// by the next Analyze call or when the form closes.
        /// </summary>
        private StreamWriter fout;

        private StreamReader fin;

        /// <summary>
        /// Variable labels from the third '/' section of the input, one per variable, used as row
        /// labels in the output.
        /// </summary>
        private string[] VarLabels;

        private SaveFileDialog saveFileDialog1;

        private OpenFileDialog openFileDialog1;

        private Container components;


        public Form1()
        {
            // flag becomes true only after InitializeComponent returns, so the finally block
            // disposes the partly built form only when initialization threw.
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
            this.buttonGO = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            base.SuspendLayout();
            this.buttonGO.Location = new System.Drawing.Point(44, 99);
            this.buttonGO.Name = "buttonGO";
            this.buttonGO.Size = new System.Drawing.Size(75, 23);
            this.buttonGO.TabIndex = 0;
            this.buttonGO.Text = "GO";
            this.buttonGO.UseVisualStyleBackColor = true;
            this.buttonGO.Click += new System.EventHandler(this.buttonGO_Click);
            this.buttonClose.Location = new System.Drawing.Point(178, 99);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            this.openFileDialog1.FileName = "openFileDialog1";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(284, 262);
            base.Controls.Add(this.buttonClose);
            base.Controls.Add(this.buttonGO);
            base.Name = "Form1";
            this.Text = "Form1";
            base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            base.ResumeLayout(false);
        }
 

        /// <summary>
        /// Returns the field at zero-based index pos, with fields split on space, tab, comma,
        /// ideographic space or slash; empty pieces from Split do not advance field, so runs of
        /// separators count as one. For "3, 2" and pos 1 the pieces are "3", "" and "2": field
        /// reaches 0 at "3", stays there at "", reaches 1 at "2", and "2" is returned. If the line
        /// has fewer than pos + 1 fields, the loop stops after the last piece and the empty string
        /// is returned.
        /// </summary>
        private string SeekStr(string str, int pos)
        {
            char[] separator = new char[5]
            {
          ' ',
          '\t',
          ',',
          '\u3000',
          '/'
            };

            string[] items = str.Split(separator);
            int nItems = items.Length;
            int field = -1;
            int i = 0;
            string result = "";
            while (true)
            {
                if (items[i].Length > 0)
                {
                    field++;
                }
                i++;
                if (field != pos)
                {
                    if (i < nItems)
                    {
                        continue;
                    }
                    break;
                }
                // i has already moved past the matching piece, so that piece sits at i - 1.
                result = items[i - 1];
                break;
            }
        
            return result;
        }

        /// <summary>
        /// Reads and discards lines, empty ones included, until one starts with '/'; that line is
        /// consumed too, so the caller's next ReadLine gets the first line after the section
        /// marker.
        /// </summary>
        private void SeekSlash()
        {
            string text;
            do
            {
                text = fin.ReadLine();
            }
            while (text.Length <= 0 || text[0] != '/');
        }

        private double sqr(double v)
        {
            return v * v;
        }

        private void buttonGO_Click(object sender, EventArgs e)
        {
            // Both dialogs must be confirmed; cancelling either one skips Analyze.
            if (openFileDialog1.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            if (saveFileDialog1.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            Analyze(openFileDialog1.FileName, saveFileDialog1.FileName);
        }

        /// <summary>
        /// Writes label followed by the first n entries of v, each preceded by a space and printed
        /// with six decimals, then ends the line; n can be smaller than v.Length, as with eta2,
        /// where only nDim of nVar values are written.
        /// </summary>
        private void WriteRow(string label, double[] v, int n)
        {
            fout.Write(label);
            for (int k = 0; k < n; k++)
            {
                fout.Write(" " + v[k].ToString("F6"));
            }
            fout.WriteLine();
        }

        /// <summary>
        /// Input layout, with each part preceded by a line starting with '/': group count and
        /// variable count; one category count per variable; variable labels; then for every group a
        /// line with group label and member count, another '/' line, and one line per member
        /// holding its label and one category number per variable, counted from 1.
        /// </summary>
        public unsafe Plot Analyze(string dataFile, string outFile)
        {
            fin = new StreamReader(dataFile);
            SeekSlash();
            string text = fin.ReadLine();
            int nGrp = int.Parse(SeekStr(text, 0));
            int nVar = int.Parse(SeekStr(text, 1));
            SeekSlash();
            text = fin.ReadLine();
            int[] nCat = new int[nVar];
            for (int j = 0; j < nVar; j++)
            {
                nCat[j] = int.Parse(SeekStr(text, j));
            }
            SeekSlash();
            text = fin.ReadLine();
            VarLabels = new string[nVar];
            for (int j = 0; j < nVar; j++)
            {
                VarLabels[j] = SeekStr(text, j);
            }
            string[] LabelGrp = new string[nGrp];
            string[][] LabelMem = new string[nGrp][];
            int[][][] cat = new int[nGrp][][];
            int N = 0;
            for (int g = 0; g < nGrp; g++)
            {
                SeekSlash();
                text = fin.ReadLine();
                LabelGrp[g] = SeekStr(text, 0);
                int n = int.Parse(SeekStr(text, 1));
                LabelMem[g] = new string[n];
                cat[g] = new int[n][];
                SeekSlash();
                for (int i = 0; i < n; i++)
                {
                    text = fin.ReadLine();
                    LabelMem[g][i] = SeekStr(text, 0);
                    cat[g][i] = new int[nVar];
                    for (int j = 0; j < nVar; j++)
                    {
                        // Category numbers in the file start at 1; subtracting 1 turns them into
                        // indexes into p and value[j].
                        cat[g][i][j] = int.Parse(SeekStr(text, j + 1)) - 1;
                    }
                }
                N += n;
            }
            fin.Close();

            // For each variable, p[c] is the share of all N members in category c; with N = 4 and
            // categories 0, 0, 1, 2, p is {0.5, 0.25, 0.25}. value[j] is later indexed by
            // category, so commonQ returns one number per category.
            double[][] value = new double[nVar][];
            for (int j = 0; j < nVar; j++)
            {
                double[] p = new double[nCat[j]];
                for (int g = 0; g < nGrp; g++)
                {
                    for (int i = 0; i < cat[g].Length; i++)
                    {
                        p[cat[g][i][j]] += 1.0 / N;
                    }
                }
                value[j] = Module1.commonQ(p);
            }
            // z replaces each member's category with its value; mg[g] is the mean of z within
            // group g and m the mean over all N members, each accumulated from terms already
            // divided by their count.
            double[] m = new double[nVar];
            double[][] mg = new double[nGrp][];
            double[][][] z = new double[nGrp][][];
            for (int g = 0; g < nGrp; g++)
            {
                z[g] = new double[cat[g].Length][];
                mg[g] = new double[nVar];
                for (int i = 0; i < cat[g].Length; i++)
                {
                    z[g][i] = new double[nVar];
                    for (int j = 0; j < nVar; j++)
                    {
                        z[g][i][j] = value[j][cat[g][i][j]];
                        mg[g][j] += z[g][i][j] / cat[g].Length;
                        m[j] += z[g][i][j] / N;
                    }
                }
            }
            // T is the covariance of z over all members, and B is the covariance of group means
            // about m weighted by group size over N; both divide by N, not N - 1.
            double[][] T = new double[nVar][];
            double[][] B = new double[nVar][];
            for (int j = 0; j < nVar; j++)
            {
                T[j] = new double[nVar];
                B[j] = new double[nVar];
                for (int k = 0; k < nVar; k++)
                {
                    for (int g = 0; g < nGrp; g++)
                    {
                        B[j][k] += (double)cat[g].Length / N * (mg[g][j] - m[j]) * (mg[g][k] - m[k]);
                        for (int i = 0; i < cat[g].Length; i++)
                        {
                            T[j][k] += (z[g][i][j] - m[j]) * (z[g][i][k] - m[k]) / N;
                        }
                    }
                }
            }

            // V and u get only their outer arrays here; their rows are read after the jacobi
            // calls, so jacobi fills them.
            double[] d = new double[nVar];
            double[][] V = new double[nVar][];
            Module1.jacobi(T, d, V);
            // Th sums, over l, the outer product of V[l] with itself divided by Math.Sqrt(d[l]);
            // any term with d[l] at or below d[0] times 1e-10 is skipped, which keeps zero or
            // negative d[l] out of the square root and the division.
            double[][] Th = new double[nVar][];
            for (int j = 0; j < nVar; j++)
            {
                Th[j] = new double[nVar];
                for (int k = 0; k < nVar; k++)
                {
                    for (int l = 0; l < nVar; l++)
                    {
                        if (d[l] > d[0] * 1e-10)
                        {
                            Th[j][k] += V[l][j] * V[l][k] / Math.Sqrt(d[l]);
                        }
                    }
                }
            }
            // M = Th B Th, the between-group matrix with Th applied on both sides; jacobi on M
            // yields eta2 and the rows of u used for the weights.
            double[][] M = new double[nVar][];
            for (int j = 0; j < nVar; j++)
            {
                M[j] = new double[nVar];
                for (int k = 0; k < nVar; k++)
                {
                    for (int l = 0; l < nVar; l++)
                    {
                        for (int q = 0; q < nVar; q++)
                        {
                            M[j][k] += Th[j][l] * B[l][q] * Th[q][k];
                        }
                    }
                }
            }
            double[] eta2 = new double[nVar];
            double[][] u = new double[nVar][];
            Module1.jacobi(M, eta2, u);

            // Keeps nGrp - 1 dimensions but never more than nVar: 3 groups and 5 variables give 2,
            // and 4 groups and 2 variables give 2. Only the first nDim rows of u and entries of
            // eta2 are used, so the order jacobi returns them in decides which ones are kept.
            int nDim = Math.Min(nGrp - 1, nVar);
            // a[j][dim] carries row dim of u back through Th to a weight on variable j.
            double[][] a = new double[nVar][];
            for (int j = 0; j < nVar; j++)
            {
                a[j] = new double[nDim];
                for (int dim = 0; dim < nDim; dim++)
                {
                    for (int k = 0; k < nVar; k++)
                    {
                        a[j][dim] += Th[j][k] * u[dim][k];
                    }
                }
            }
            // Scores are weighted sums of deviations from the overall means: a group uses mg[g] -
            // m and a member uses its own z - m. Because the weights are linear, a group's score
            // equals the mean of its members' scores.
            double[][] ScoreGrp = new double[nGrp][];
            double[][][] ScoreMem = new double[nGrp][][];
            for (int g = 0; g < nGrp; g++)
            {
                ScoreGrp[g] = new double[nDim];
                ScoreMem[g] = new double[cat[g].Length][];
                for (int i = 0; i < cat[g].Length; i++)
                {
                    ScoreMem[g][i] = new double[nDim];
                }
                for (int dim = 0; dim < nDim; dim++)
                {
                    for (int j = 0; j < nVar; j++)
                    {
                        ScoreGrp[g][dim] += a[j][dim] * (mg[g][j] - m[j]);
                        for (int i = 0; i < cat[g].Length; i++)
                        {
                            ScoreMem[g][i][dim] += a[j][dim] * (z[g][i][j] - m[j]);
                        }
                    }
                }
            }

            // A writer left open by an earlier run is closed before the new output file is opened.
            if (fout != null)
            {
                fout.Close();
            }
            fout = new StreamWriter(outFile);
            // Every section starts with a '/' line, the same marker SeekSlash looks for.
            fout.WriteLine("/ data file");
            fout.WriteLine(dataFile);
            fout.WriteLine("/ variable label, value of each category");
            for (int j = 0; j < nVar; j++)
            {
                WriteRow(VarLabels[j], value[j], nCat[j]);
            }
            fout.WriteLine("/ eta^2 of each dimension");
            WriteRow("", eta2, nDim);
            fout.WriteLine("/ variable label, weight on each dimension");
            for (int j = 0; j < nVar; j++)
            {
                WriteRow(VarLabels[j], a[j], nDim);
            }
            fout.WriteLine("/ group label, score on each dimension");
            for (int g = 0; g < nGrp; g++)
            {
                WriteRow(LabelGrp[g], ScoreGrp[g], nDim);
            }
            fout.WriteLine("/ group label, member label, score on each dimension");
            for (int g = 0; g < nGrp; g++)
            {
                for (int i = 0; i < cat[g].Length; i++)
                {
                    WriteRow(LabelGrp[g] + " " + LabelMem[g][i], ScoreMem[g][i], nDim);
                }
            }
            // Flush instead of Close keeps fout open, so Form1_FormClosing can close it later and
            // report the file as saved.
            fout.Flush();

            // The random state is created once, before the Plot is shown, because Plot.PlotCircle
            // passes Module1.randState to Module1.uniform for every member it draws.
            if (Module1.randState == null)
            {
                Module1.randState = Module1.create();
            }
            // The Plot receives references to the label and score arrays and is shown without
            // blocking, so Analyze returns while the window stays open.
            Plot plot = new Plot();
            plot.LabelGrp = LabelGrp;
            plot.LabelMem = LabelMem;
            plot.ScoreGrp = ScoreGrp;
            plot.ScoreMem = ScoreMem;
            plot.Show();
            return plot;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }


        private unsafe void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the writer only if some Analyze run created it, and releases the random state
            // only if one was created.
            if (fout != null)
            {
                fout.Close();
                MessageBox.Show(saveFileDialog1.FileName + " was saved.");
            }
            if (Module1.randState != null)
            {
                Module1.delete(Module1.randState);
            }
        }

        /// <summary>
        /// With disposing true, the designer components are disposed first and base.Dispose(true)
        /// runs even if that throws; otherwise only base.Dispose(false) runs.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            base.Dispose(false);
        }
    }
}
