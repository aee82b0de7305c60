namespace Brarilia.Halcon
{
    partial class HPositionDisplay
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

        private void InitializeComponent()
        {
            this.lb_RGB = new System.Windows.Forms.Label();
            this.label_Text = new System.Windows.Forms.Label();
            this.lb_Message = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lb_RGB
            // 
            this.lb_RGB.Dock = System.Windows.Forms.DockStyle.Right;
            this.lb_RGB.Location = new System.Drawing.Point(683, 0);
            this.lb_RGB.Margin = new System.Windows.Forms.Padding(3);
            this.lb_RGB.Name = "lb_RGB";
            this.lb_RGB.Size = new System.Drawing.Size(24, 41);
            this.lb_RGB.TabIndex = 0;
            // 
            // label_Text
            // 
            this.label_Text.Dock = System.Windows.Forms.DockStyle.Right;
            this.label_Text.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label_Text.Location = new System.Drawing.Point(416, 0);
            this.label_Text.Name = "label_Text";
            this.label_Text.Size = new System.Drawing.Size(267, 41);
            this.label_Text.TabIndex = 2;
            this.label_Text.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lb_Message
            // 
            this.lb_Message.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lb_Message.Location = new System.Drawing.Point(0, 0);
            this.lb_Message.Name = "lb_Message";
            this.lb_Message.Size = new System.Drawing.Size(416, 41);
            this.lb_Message.TabIndex = 3;
            this.lb_Message.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // HPositionDisplay
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.lb_Message);
            this.Controls.Add(this.label_Text);
            this.Controls.Add(this.lb_RGB);
            this.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Name = "HPositionDisplay";
            this.Size = new System.Drawing.Size(707, 41);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lb_RGB;
        private System.Windows.Forms.Label label_Text;
        private System.Windows.Forms.Label lb_Message;
    }
}
