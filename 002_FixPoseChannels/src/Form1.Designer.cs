namespace FixPoseChannels
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SelectFigure = new System.Windows.Forms.Button();
            this.Figure = new System.Windows.Forms.Label();
            this.SelectPose = new System.Windows.Forms.Button();
            this.Pose = new System.Windows.Forms.Label();
            this.Go = new System.Windows.Forms.Button();
            this.Status = new System.Windows.Forms.Label();
            this.runtimeFolder = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // SelectFigure
            // 
            this.SelectFigure.Location = new System.Drawing.Point(12, 47);
            this.SelectFigure.Name = "SelectFigure";
            this.SelectFigure.Size = new System.Drawing.Size(108, 23);
            this.SelectFigure.TabIndex = 0;
            this.SelectFigure.Text = "Select Figure";
            this.SelectFigure.UseVisualStyleBackColor = true;
            this.SelectFigure.Click += new System.EventHandler(this.SelectFigure_Click);
            // 
            // Figure
            // 
            this.Figure.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Figure.Location = new System.Drawing.Point(12, 88);
            this.Figure.Name = "Figure";
            this.Figure.Size = new System.Drawing.Size(814, 21);
            this.Figure.TabIndex = 1;
            this.Figure.Text = "cr2";
            this.Figure.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SelectPose
            // 
            this.SelectPose.Location = new System.Drawing.Point(12, 127);
            this.SelectPose.Name = "SelectPose";
            this.SelectPose.Size = new System.Drawing.Size(75, 23);
            this.SelectPose.TabIndex = 2;
            this.SelectPose.Text = "Select Pose";
            this.SelectPose.UseVisualStyleBackColor = true;
            this.SelectPose.Click += new System.EventHandler(this.SelectPose_Click);
            // 
            // Pose
            // 
            this.Pose.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Pose.Location = new System.Drawing.Point(12, 166);
            this.Pose.Name = "Pose";
            this.Pose.Size = new System.Drawing.Size(811, 19);
            this.Pose.TabIndex = 3;
            this.Pose.Text = "pz2";
            this.Pose.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Go
            // 
            this.Go.Location = new System.Drawing.Point(12, 204);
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
            this.Status.Location = new System.Drawing.Point(12, 244);
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(811, 19);
            this.Status.TabIndex = 5;
            this.Status.Text = "Ready...";
            this.Status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // runtimeFolder
            // 
            this.runtimeFolder.Location = new System.Drawing.Point(146, 12);
            this.runtimeFolder.Name = "runtimeFolder";
            this.runtimeFolder.Size = new System.Drawing.Size(438, 20);
            this.runtimeFolder.TabIndex = 6;
            this.runtimeFolder.Text = "C:\\Poser";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(131, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Folder Containing Runtime";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(837, 274);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.runtimeFolder);
            this.Controls.Add(this.Status);
            this.Controls.Add(this.Go);
            this.Controls.Add(this.Pose);
            this.Controls.Add(this.SelectPose);
            this.Controls.Add(this.Figure);
            this.Controls.Add(this.SelectFigure);
            this.Name = "Form1";
            this.Text = "Injection Pose Channel Name Repair";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button SelectFigure;
        private System.Windows.Forms.Label Figure;
        private System.Windows.Forms.Button SelectPose;
        private System.Windows.Forms.Label Pose;
        private System.Windows.Forms.Button Go;
        private System.Windows.Forms.Label Status;
        private System.Windows.Forms.TextBox runtimeFolder;
        private System.Windows.Forms.Label label1;
    }
}
