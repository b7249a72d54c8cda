namespace LannoLor
{
    partial class ToolForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.chAutoFileRename = new System.Windows.Forms.CheckBox();
            this.chAutoClearList = new System.Windows.Forms.CheckBox();
            this.btnSaveClip = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.chMark = new System.Windows.Forms.CheckBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextClear = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabSave = new System.Windows.Forms.TabPage();
            this.cbxMarks = new System.Windows.Forms.ComboBox();
            this.btnSeekEnd = new System.Windows.Forms.Button();
            this.btnSeekStart = new System.Windows.Forms.Button();
            this.tabLoad = new System.Windows.Forms.TabPage();
            this.btnLoad = new System.Windows.Forms.Button();
            this.tabOption = new System.Windows.Forms.TabPage();
            this.raMarkAfter = new System.Windows.Forms.RadioButton();
            this.raMarkBefore = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.numMinimumMinute = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.grpGOP = new System.Windows.Forms.GroupBox();
            this.opGOPCancel = new System.Windows.Forms.RadioButton();
            this.opGOPNone = new System.Windows.Forms.RadioButton();
            this.opGOPYes = new System.Windows.Forms.RadioButton();
            this.opGOPNo = new System.Windows.Forms.RadioButton();
            this.contextMenuStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabSave.SuspendLayout();
            this.tabLoad.SuspendLayout();
            this.tabOption.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMinimumMinute)).BeginInit();
            this.grpGOP.SuspendLayout();
            this.SuspendLayout();
            // 
            // chAutoFileRename
            // 
            this.chAutoFileRename.AutoSize = true;
            this.chAutoFileRename.Checked = true;
            this.chAutoFileRename.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chAutoFileRename.Location = new System.Drawing.Point(8, 6);
            this.chAutoFileRename.Name = "chAutoFileRename";
            this.chAutoFileRename.Size = new System.Drawing.Size(118, 16);
            this.chAutoFileRename.TabIndex = 0;
            this.chAutoFileRename.Text = "ファイル名自動書換";
            this.chAutoFileRename.UseVisualStyleBackColor = true;
            // 
            // chAutoClearList
            // 
            this.chAutoClearList.AutoSize = true;
            this.chAutoClearList.Checked = true;
            this.chAutoClearList.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chAutoClearList.Location = new System.Drawing.Point(8, 28);
            this.chAutoClearList.Name = "chAutoClearList";
            this.chAutoClearList.Size = new System.Drawing.Size(96, 16);
            this.chAutoClearList.TabIndex = 1;
            this.chAutoClearList.Text = "リスト自動クリア";
            this.chAutoClearList.UseVisualStyleBackColor = true;
            // 
            // btnSaveClip
            // 
            this.btnSaveClip.Location = new System.Drawing.Point(3, 3);
            this.btnSaveClip.Name = "btnSaveClip";
            this.btnSaveClip.Size = new System.Drawing.Size(75, 23);
            this.btnSaveClip.TabIndex = 3;
            this.btnSaveClip.Text = "SaveClip";
            this.btnSaveClip.UseVisualStyleBackColor = true;
            this.btnSaveClip.Click += new System.EventHandler(this.btnSaveClip_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // chMark
            // 
            this.chMark.AutoSize = true;
            this.chMark.Location = new System.Drawing.Point(77, 9);
            this.chMark.Name = "chMark";
            this.chMark.Size = new System.Drawing.Size(75, 16);
            this.chMark.TabIndex = 5;
            this.chMark.Text = "マーク付加";
            this.chMark.UseVisualStyleBackColor = true;
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView1.ContextMenuStrip = this.contextMenuStrip1;
            this.treeView1.Location = new System.Drawing.Point(3, 34);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(307, 143);
            this.treeView1.TabIndex = 7;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextClear});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(98, 26);
            // 
            // contextClear
            // 
            this.contextClear.Name = "contextClear";
            this.contextClear.Size = new System.Drawing.Size(97, 22);
            this.contextClear.Text = "Clear";
            this.contextClear.Click += new System.EventHandler(this.contextClear_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabSave);
            this.tabControl1.Controls.Add(this.tabLoad);
            this.tabControl1.Controls.Add(this.tabOption);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(318, 205);
            this.tabControl1.TabIndex = 8;
            // 
            // tabSave
            // 
            this.tabSave.Controls.Add(this.cbxMarks);
            this.tabSave.Controls.Add(this.btnSeekEnd);
            this.tabSave.Controls.Add(this.btnSeekStart);
            this.tabSave.Controls.Add(this.treeView1);
            this.tabSave.Controls.Add(this.chMark);
            this.tabSave.Controls.Add(this.btnSaveClip);
            this.tabSave.Location = new System.Drawing.Point(4, 21);
            this.tabSave.Name = "tabSave";
            this.tabSave.Padding = new System.Windows.Forms.Padding(3);
            this.tabSave.Size = new System.Drawing.Size(310, 180);
            this.tabSave.TabIndex = 0;
            this.tabSave.Text = "Save";
            this.tabSave.UseVisualStyleBackColor = true;
            // 
            // cbxMarks
            // 
            this.cbxMarks.FormattingEnabled = true;
            this.cbxMarks.Location = new System.Drawing.Point(156, 7);
            this.cbxMarks.Name = "cbxMarks";
            this.cbxMarks.Size = new System.Drawing.Size(76, 20);
            this.cbxMarks.TabIndex = 10;
            // 
            // btnSeekEnd
            // 
            this.btnSeekEnd.Location = new System.Drawing.Point(275, 5);
            this.btnSeekEnd.Name = "btnSeekEnd";
            this.btnSeekEnd.Size = new System.Drawing.Size(31, 23);
            this.btnSeekEnd.TabIndex = 9;
            this.btnSeekEnd.Text = "+>|";
            this.btnSeekEnd.UseVisualStyleBackColor = true;
            this.btnSeekEnd.Click += new System.EventHandler(this.btnSeek_Click);
            // 
            // btnSeekStart
            // 
            this.btnSeekStart.Location = new System.Drawing.Point(238, 5);
            this.btnSeekStart.Name = "btnSeekStart";
            this.btnSeekStart.Size = new System.Drawing.Size(31, 23);
            this.btnSeekStart.TabIndex = 8;
            this.btnSeekStart.Text = "|<+";
            this.btnSeekStart.UseVisualStyleBackColor = true;
            this.btnSeekStart.Click += new System.EventHandler(this.btnSeek_Click);
            // 
            // tabLoad
            // 
            this.tabLoad.Controls.Add(this.btnLoad);
            this.tabLoad.Location = new System.Drawing.Point(4, 21);
            this.tabLoad.Name = "tabLoad";
            this.tabLoad.Size = new System.Drawing.Size(310, 180);
            this.tabLoad.TabIndex = 2;
            this.tabLoad.Text = "Load";
            this.tabLoad.UseVisualStyleBackColor = true;
            // 
            // btnLoad
            // 
            this.btnLoad.Location = new System.Drawing.Point(3, 3);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(75, 23);
            this.btnLoad.TabIndex = 4;
            this.btnLoad.Text = "LoadClip";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Visible = false;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // tabOption
            // 
            this.tabOption.Controls.Add(this.raMarkAfter);
            this.tabOption.Controls.Add(this.raMarkBefore);
            this.tabOption.Controls.Add(this.label2);
            this.tabOption.Controls.Add(this.numMinimumMinute);
            this.tabOption.Controls.Add(this.label1);
            this.tabOption.Controls.Add(this.grpGOP);
            this.tabOption.Controls.Add(this.chAutoFileRename);
            this.tabOption.Controls.Add(this.chAutoClearList);
            this.tabOption.Location = new System.Drawing.Point(4, 21);
            this.tabOption.Name = "tabOption";
            this.tabOption.Padding = new System.Windows.Forms.Padding(3);
            this.tabOption.Size = new System.Drawing.Size(310, 180);
            this.tabOption.TabIndex = 1;
            this.tabOption.Text = "Option";
            this.tabOption.UseVisualStyleBackColor = true;
            // 
            // raMarkAfter
            // 
            this.raMarkAfter.AutoSize = true;
            this.raMarkAfter.Location = new System.Drawing.Point(89, 68);
            this.raMarkAfter.Name = "raMarkAfter";
            this.raMarkAfter.Size = new System.Drawing.Size(35, 16);
            this.raMarkAfter.TabIndex = 12;
            this.raMarkAfter.Text = "後";
            this.raMarkAfter.UseVisualStyleBackColor = true;
            // 
            // raMarkBefore
            // 
            this.raMarkBefore.AutoSize = true;
            this.raMarkBefore.Checked = true;
            this.raMarkBefore.Location = new System.Drawing.Point(48, 68);
            this.raMarkBefore.Name = "raMarkBefore";
            this.raMarkBefore.Size = new System.Drawing.Size(35, 16);
            this.raMarkBefore.TabIndex = 11;
            this.raMarkBefore.TabStop = true;
            this.raMarkBefore.Text = "前";
            this.raMarkBefore.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(196, 127);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(17, 12);
            this.label2.TabIndex = 10;
            this.label2.Text = "分";
            // 
            // numMinimumMinute
            // 
            this.numMinimumMinute.Location = new System.Drawing.Point(131, 120);
            this.numMinimumMinute.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numMinimumMinute.Name = "numMinimumMinute";
            this.numMinimumMinute.Size = new System.Drawing.Size(61, 19);
            this.numMinimumMinute.TabIndex = 9;
            this.numMinimumMinute.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 70);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 12);
            this.label1.TabIndex = 8;
            this.label1.Text = "マーク";
            // 
            // grpGOP
            // 
            this.grpGOP.Controls.Add(this.opGOPCancel);
            this.grpGOP.Controls.Add(this.opGOPNone);
            this.grpGOP.Controls.Add(this.opGOPYes);
            this.grpGOP.Controls.Add(this.opGOPNo);
            this.grpGOP.Location = new System.Drawing.Point(131, 6);
            this.grpGOP.Name = "grpGOP";
            this.grpGOP.Size = new System.Drawing.Size(117, 108);
            this.grpGOP.TabIndex = 6;
            this.grpGOP.TabStop = false;
            this.grpGOP.Text = "GOP question";
            // 
            // opGOPCancel
            // 
            this.opGOPCancel.AutoSize = true;
            this.opGOPCancel.Enabled = false;
            this.opGOPCancel.Location = new System.Drawing.Point(6, 84);
            this.opGOPCancel.Name = "opGOPCancel";
            this.opGOPCancel.Size = new System.Drawing.Size(68, 16);
            this.opGOPCancel.TabIndex = 4;
            this.opGOPCancel.Text = "CANCEL";
            this.opGOPCancel.UseVisualStyleBackColor = true;
            // 
            // opGOPNone
            // 
            this.opGOPNone.AutoSize = true;
            this.opGOPNone.Location = new System.Drawing.Point(6, 18);
            this.opGOPNone.Name = "opGOPNone";
            this.opGOPNone.Size = new System.Drawing.Size(49, 16);
            this.opGOPNone.TabIndex = 5;
            this.opGOPNone.Text = "None";
            this.opGOPNone.UseVisualStyleBackColor = true;
            // 
            // opGOPYes
            // 
            this.opGOPYes.AutoSize = true;
            this.opGOPYes.Location = new System.Drawing.Point(6, 40);
            this.opGOPYes.Name = "opGOPYes";
            this.opGOPYes.Size = new System.Drawing.Size(44, 16);
            this.opGOPYes.TabIndex = 2;
            this.opGOPYes.Text = "YES";
            this.opGOPYes.UseVisualStyleBackColor = true;
            // 
            // opGOPNo
            // 
            this.opGOPNo.AutoSize = true;
            this.opGOPNo.Checked = true;
            this.opGOPNo.Location = new System.Drawing.Point(6, 62);
            this.opGOPNo.Name = "opGOPNo";
            this.opGOPNo.Size = new System.Drawing.Size(39, 16);
            this.opGOPNo.TabIndex = 3;
            this.opGOPNo.TabStop = true;
            this.opGOPNo.Text = "NO";
            this.opGOPNo.UseVisualStyleBackColor = true;
            // 
            // ToolForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(318, 205);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ToolForm";
            this.Text = "Tool";
            this.contextMenuStrip1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabSave.ResumeLayout(false);
            this.tabSave.PerformLayout();
            this.tabLoad.ResumeLayout(false);
            this.tabOption.ResumeLayout(false);
            this.tabOption.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMinimumMinute)).EndInit();
            this.grpGOP.ResumeLayout(false);
            this.grpGOP.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox chAutoFileRename;
        private System.Windows.Forms.CheckBox chAutoClearList;
        private System.Windows.Forms.Button btnSaveClip;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.CheckBox chMark;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabSave;
        private System.Windows.Forms.TabPage tabOption;
        private System.Windows.Forms.GroupBox grpGOP;
        private System.Windows.Forms.RadioButton opGOPCancel;
        private System.Windows.Forms.RadioButton opGOPNone;
        private System.Windows.Forms.RadioButton opGOPYes;
        private System.Windows.Forms.RadioButton opGOPNo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSeekStart;
        private System.Windows.Forms.Button btnSeekEnd;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem contextClear;
        private System.Windows.Forms.TabPage tabLoad;
        private System.Windows.Forms.Button btnLoad;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numMinimumMinute;
        private System.Windows.Forms.ComboBox cbxMarks;
        private System.Windows.Forms.RadioButton raMarkAfter;
        private System.Windows.Forms.RadioButton raMarkBefore;
    }
}
