namespace Evrinia.Update
{
    partial class MainFm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFm));
            this.ManifestFileGrid = new System.Windows.Forms.DataGridView();
            this.StateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FullNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Version = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SizeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ErrorInfoColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SourceUriLab = new System.Windows.Forms.Label();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.OkBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.ManifestFileGrid)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ManifestFileGrid
            // 
            this.ManifestFileGrid.AllowUserToAddRows = false;
            this.ManifestFileGrid.AllowUserToDeleteRows = false;
            this.ManifestFileGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ManifestFileGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.StateColumn,
            this.FullNameColumn,
            this.Version,
            this.SizeColumn,
            this.ErrorInfoColumn});
            this.ManifestFileGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ManifestFileGrid.Location = new System.Drawing.Point(0, 0);
            this.ManifestFileGrid.Name = "ManifestFileGrid";
            this.ManifestFileGrid.ReadOnly = true;
            this.ManifestFileGrid.RowTemplate.Height = 23;
            this.ManifestFileGrid.Size = new System.Drawing.Size(867, 352);
            this.ManifestFileGrid.TabIndex = 9;
            // 
            // StateColumn
            // 
            this.StateColumn.DataPropertyName = "StateStr";
            this.StateColumn.HeaderText = "状态";
            this.StateColumn.Name = "StateColumn";
            this.StateColumn.ReadOnly = true;
            this.StateColumn.Width = 80;
            // 
            // FullNameColumn
            // 
            this.FullNameColumn.DataPropertyName = "FullName";
            this.FullNameColumn.HeaderText = "文件";
            this.FullNameColumn.Name = "FullNameColumn";
            this.FullNameColumn.ReadOnly = true;
            this.FullNameColumn.Width = 300;
            // 
            // Version
            // 
            this.Version.DataPropertyName = "Version";
            this.Version.HeaderText = "版本";
            this.Version.Name = "Version";
            this.Version.ReadOnly = true;
            // 
            // SizeColumn
            // 
            this.SizeColumn.DataPropertyName = "Length";
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.SizeColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.SizeColumn.HeaderText = "大小";
            this.SizeColumn.Name = "SizeColumn";
            this.SizeColumn.ReadOnly = true;
            this.SizeColumn.Width = 80;
            // 
            // ErrorInfoColumn
            // 
            this.ErrorInfoColumn.DataPropertyName = "ErrorInfo";
            this.ErrorInfoColumn.HeaderText = "错误信息";
            this.ErrorInfoColumn.Name = "ErrorInfoColumn";
            this.ErrorInfoColumn.ReadOnly = true;
            this.ErrorInfoColumn.Width = 260;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.SourceUriLab);
            this.panel1.Controls.Add(this.CancelBtn);
            this.panel1.Controls.Add(this.OkBtn);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 352);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(867, 56);
            this.panel1.TabIndex = 10;
            // 
            // SourceUriLab
            // 
            this.SourceUriLab.AutoSize = true;
            this.SourceUriLab.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.SourceUriLab.ForeColor = System.Drawing.Color.Blue;
            this.SourceUriLab.Location = new System.Drawing.Point(13, 25);
            this.SourceUriLab.Name = "SourceUriLab";
            this.SourceUriLab.Size = new System.Drawing.Size(68, 14);
            this.SourceUriLab.TabIndex = 6;
            this.SourceUriLab.Text = "更新源: ";
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelBtn.Location = new System.Drawing.Point(764, 21);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 5;
            this.CancelBtn.Text = "取消";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // OkBtn
            // 
            this.OkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OkBtn.Location = new System.Drawing.Point(683, 21);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(75, 23);
            this.OkBtn.TabIndex = 4;
            this.OkBtn.Text = "更新";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // MainFm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(867, 408);
            this.Controls.Add(this.ManifestFileGrid);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(480, 320);
            this.Name = "MainFm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "自动更新";
            this.Load += new System.EventHandler(this.MainFm_Load);
            this.Shown += new System.EventHandler(this.MainFm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainFm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.ManifestFileGrid)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.DataGridView ManifestFileGrid;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.DataGridViewTextBoxColumn StateColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn FullNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn Version;
        private System.Windows.Forms.DataGridViewTextBoxColumn SizeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn ErrorInfoColumn;
        private System.Windows.Forms.Label SourceUriLab;
    }
}
