namespace Brarilia.Halcon
{
    partial class H3DOperateView
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.ToolStripMenuItem_File = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_Open3DModel = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_SaveAs3DModel = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItem_OpenHeightImage = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_SaveAsHeightImage = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItem_OpenPointCloud = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_SaveAsPointCloud = new System.Windows.Forms.ToolStripMenuItem();
            this.设置ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_ResolutionSetting = new System.Windows.Forms.ToolStripMenuItem();
            this.panel_View = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_DrawLine = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.numericUpDown_Lower = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_Upper = new System.Windows.Forms.NumericUpDown();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Lower)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Upper)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_File,
            this.设置ToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(963, 25);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // ToolStripMenuItem_File
            // 
            this.ToolStripMenuItem_File.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_Open3DModel,
            this.ToolStripMenuItem_SaveAs3DModel,
            this.toolStripSeparator1,
            this.ToolStripMenuItem_OpenHeightImage,
            this.ToolStripMenuItem_SaveAsHeightImage,
            this.toolStripSeparator2,
            this.ToolStripMenuItem_OpenPointCloud,
            this.ToolStripMenuItem_SaveAsPointCloud});
            this.ToolStripMenuItem_File.Name = "ToolStripMenuItem_File";
            this.ToolStripMenuItem_File.Size = new System.Drawing.Size(44, 21);
            this.ToolStripMenuItem_File.Text = "文件";
            // 
            // ToolStripMenuItem_Open3DModel
            // 
            this.ToolStripMenuItem_Open3DModel.Name = "ToolStripMenuItem_Open3DModel";
            this.ToolStripMenuItem_Open3DModel.Size = new System.Drawing.Size(160, 22);
            this.ToolStripMenuItem_Open3DModel.Text = "打开3D模型";
            // 
            // ToolStripMenuItem_SaveAs3DModel
            // 
            this.ToolStripMenuItem_SaveAs3DModel.Name = "ToolStripMenuItem_SaveAs3DModel";
            this.ToolStripMenuItem_SaveAs3DModel.Size = new System.Drawing.Size(160, 22);
            this.ToolStripMenuItem_SaveAs3DModel.Text = "另存为3D模型";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(157, 6);
            // 
            // ToolStripMenuItem_OpenHeightImage
            // 
            this.ToolStripMenuItem_OpenHeightImage.Name = "ToolStripMenuItem_OpenHeightImage";
            this.ToolStripMenuItem_OpenHeightImage.Size = new System.Drawing.Size(160, 22);
            this.ToolStripMenuItem_OpenHeightImage.Text = "打开高度图像";
            // 
            // ToolStripMenuItem_SaveAsHeightImage
            // 
            this.ToolStripMenuItem_SaveAsHeightImage.Name = "ToolStripMenuItem_SaveAsHeightImage";
            this.ToolStripMenuItem_SaveAsHeightImage.Size = new System.Drawing.Size(160, 22);
            this.ToolStripMenuItem_SaveAsHeightImage.Text = "另存为高度图像";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(157, 6);
            // 
            // ToolStripMenuItem_OpenPointCloud
            // 
            this.ToolStripMenuItem_OpenPointCloud.Name = "ToolStripMenuItem_OpenPointCloud";
            this.ToolStripMenuItem_OpenPointCloud.Size = new System.Drawing.Size(160, 22);
            this.ToolStripMenuItem_OpenPointCloud.Text = "读取点云图";
            // 
            // ToolStripMenuItem_SaveAsPointCloud
            // 
            this.ToolStripMenuItem_SaveAsPointCloud.Name = "ToolStripMenuItem_SaveAsPointCloud";
            this.ToolStripMenuItem_SaveAsPointCloud.Size = new System.Drawing.Size(160, 22);
            this.ToolStripMenuItem_SaveAsPointCloud.Text = "另存为点云图";
            // 
            // 设置ToolStripMenuItem
            // 
            this.设置ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_ResolutionSetting});
            this.设置ToolStripMenuItem.Name = "设置ToolStripMenuItem";
            this.设置ToolStripMenuItem.Size = new System.Drawing.Size(44, 21);
            this.设置ToolStripMenuItem.Text = "设置";
            // 
            // ToolStripMenuItem_ResolutionSetting
            // 
            this.ToolStripMenuItem_ResolutionSetting.Name = "ToolStripMenuItem_ResolutionSetting";
            this.ToolStripMenuItem_ResolutionSetting.Size = new System.Drawing.Size(124, 22);
            this.ToolStripMenuItem_ResolutionSetting.Text = "精度设置";
            // 
            // panel_View
            // 
            this.panel_View.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_View.Location = new System.Drawing.Point(0, 53);
            this.panel_View.Name = "panel_View";
            this.panel_View.Size = new System.Drawing.Size(963, 385);
            this.panel_View.TabIndex = 4;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_DrawLine,
            this.toolStripSeparator3,
            this.toolStripLabel1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 25);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(963, 25);
            this.toolStrip1.TabIndex = 5;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton_DrawLine
            // 
            this.toolStripButton_DrawLine.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_DrawLine.Image = global::Brarilia.Halcon.Resource.line;
            this.toolStripButton_DrawLine.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_DrawLine.Name = "toolStripButton_DrawLine";
            this.toolStripButton_DrawLine.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_DrawLine.Text = "toolStripButton1";
            this.toolStripButton_DrawLine.Click += new System.EventHandler(this.toolStripButton_DrawLine_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(80, 22);
            this.toolStripLabel1.Text = "高度范围设定";
            // 
            // numericUpDown_Lower
            // 
            this.numericUpDown_Lower.DecimalPlaces = 2;
            this.numericUpDown_Lower.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDown_Lower.Location = new System.Drawing.Point(125, 28);
            this.numericUpDown_Lower.Maximum = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numericUpDown_Lower.Minimum = new decimal(new int[] {
            99999999,
            0,
            0,
            -2147483648});
            this.numericUpDown_Lower.Name = "numericUpDown_Lower";
            this.numericUpDown_Lower.Size = new System.Drawing.Size(62, 21);
            this.numericUpDown_Lower.TabIndex = 6;
            // 
            // numericUpDown_Upper
            // 
            this.numericUpDown_Upper.DecimalPlaces = 2;
            this.numericUpDown_Upper.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numericUpDown_Upper.Location = new System.Drawing.Point(193, 28);
            this.numericUpDown_Upper.Maximum = new decimal(new int[] {
            99999999,
            0,
            0,
            0});
            this.numericUpDown_Upper.Minimum = new decimal(new int[] {
            99999999,
            0,
            0,
            -2147483648});
            this.numericUpDown_Upper.Name = "numericUpDown_Upper";
            this.numericUpDown_Upper.Size = new System.Drawing.Size(62, 21);
            this.numericUpDown_Upper.TabIndex = 7;
            // 
            // H3DOperateView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.numericUpDown_Upper);
            this.Controls.Add(this.numericUpDown_Lower);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.panel_View);
            this.Controls.Add(this.menuStrip1);
            this.Name = "H3DOperateView";
            this.Size = new System.Drawing.Size(963, 438);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Lower)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Upper)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_File;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_Open3DModel;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_SaveAs3DModel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_OpenHeightImage;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_SaveAsHeightImage;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_OpenPointCloud;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_SaveAsPointCloud;
        private System.Windows.Forms.Panel panel_View;
        private System.Windows.Forms.ToolStripMenuItem 设置ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_ResolutionSetting;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.NumericUpDown numericUpDown_Lower;
        private System.Windows.Forms.NumericUpDown numericUpDown_Upper;
        private System.Windows.Forms.ToolStripButton toolStripButton_DrawLine;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    }
}
