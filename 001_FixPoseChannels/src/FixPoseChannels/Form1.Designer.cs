using System.Windows.Forms;

namespace FixPoseChannels
{
    partial class Form1 {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.SelectFigure = new System.Windows.Forms.Button();
            this.Figure = new System.Windows.Forms.Label();
            this.SelectPose = new System.Windows.Forms.Button();
            this.cr2file = new System.Windows.Forms.Label();
            this.Go = new System.Windows.Forms.Button();
            this.Status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // SelectFigure
            // 
            this.SelectFigure.Location = new System.Drawing.Point(12, 14);
            this.SelectFigure.Name = "SelectFigure";
            this.SelectFigure.Size = new System.Drawing.Size(108, 23);
            this.SelectFigure.TabIndex = 0;
            this.SelectFigure.Text = "Select Carrara File";
            this.SelectFigure.UseVisualStyleBackColor = true;
            this.SelectFigure.Click += new System.EventHandler(this.SelectFigure_Click);
            // 
            // Figure
            // 
            this.Figure.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Figure.Location = new System.Drawing.Point(12, 43);
            this.Figure.Name = "Figure";
            this.Figure.Size = new System.Drawing.Size(814, 21);
            this.Figure.TabIndex = 1;
            this.Figure.Text = "car";
            this.Figure.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SelectPose
            // 
            this.SelectPose.Location = new System.Drawing.Point(12, 77);
            this.SelectPose.Name = "SelectPose";
            this.SelectPose.Size = new System.Drawing.Size(108, 23);
            this.SelectPose.TabIndex = 2;
            this.SelectPose.Text = "Select Poser Figure";
            this.SelectPose.UseVisualStyleBackColor = true;
            this.SelectPose.Click += new System.EventHandler(this.SelectPose_Click);
            // 
            // cr2file
            // 
            this.cr2file.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cr2file.Location = new System.Drawing.Point(12, 108);
            this.cr2file.Name = "cr2file";
            this.cr2file.Size = new System.Drawing.Size(811, 19);
            this.cr2file.TabIndex = 3;
            this.cr2file.Text = "cr2";
            this.cr2file.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Go
            // 
            this.Go.Location = new System.Drawing.Point(12, 143);
            this.Go.Name = "Go";
            this.Go.Size = new System.Drawing.Size(75, 23);
            this.Go.TabIndex = 4;
            this.Go.Text = "Go";
            this.Go.UseVisualStyleBackColor = true;
            this.Go.Click += new System.EventHandler(this.Go_Click);
            // 
            // Status
            // 
            this.Status.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Status.Location = new System.Drawing.Point(12, 178);
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(811, 19);
            this.Status.TabIndex = 5;
            this.Status.Text = "Ready...";
            this.Status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(837, 274);
            this.Controls.Add(this.Status);
            this.Controls.Add(this.Go);
            this.Controls.Add(this.cr2file);
            this.Controls.Add(this.SelectPose);
            this.Controls.Add(this.Figure);
            this.Controls.Add(this.SelectFigure);
            this.Name = "Form1";
            this.Text = "Poser Weightmap Injector";
            this.ResumeLayout(false);
        }

        #endregion

        private Button SelectFigure;
        private Label Figure;
        private Button SelectPose;
        private Label cr2file;
        private Button Go;
        private Label Status;
    }
}
