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

        private StreamWriter fout;

        private StreamReader fin;

        private string[] VarLabels;

        private SaveFileDialog saveFileDialog1;

        private OpenFileDialog openFileDialog1;

        private Container components;


        public Form1()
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
            Container container = this.components;
            if (container != null)
            {
                container.Dispose();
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
 

        private string SeekStr(string str, int pos)
        {
            char[] separator = new char[5]
            {
          ' ',
          '\t',
          ',',
          '\u8140',
          '/'
            };

            string[] array = str.Split(separator);
            int num = array.Length;
            int num2 = -1;
            int i = 0;
            string result = "";
            while (true)
            {
                if (array[i].Length > 0)
                {
                    num2++;
                }
                i++;
                if (num2 != pos)
                {
                    if (i < num)
                    {
                        continue;
                    }
                    break;
                }
                result = array[i - 1];
                break;
            }
        
            return result;
        }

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

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }


        private unsafe void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            StreamWriter streamWriter = fout;
            if (streamWriter != null)
            {
                streamWriter.Close();
                MessageBox.Show(saveFileDialog1.FileName + " was saved.");
            }
            if (Module1.ju != null)
            {
                Module1.delete((void*)Module1.ju);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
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
