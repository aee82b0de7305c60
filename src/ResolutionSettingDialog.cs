using System;
using System.Windows.Forms;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 精度设置对话框：确定时写回分辨率和偏移量，取消时不修改
    /// </summary>
    public class ResolutionSettingDialog : Form
    {
        private ResolutionXYZ m_resolution;
        private readonly NumericUpDown[] m_fields = new NumericUpDown[6];
        /// <summary>
        /// The order must match the values array in Resolution and the indices in OKButton_Click.
        /// </summary>
        private static readonly string[] FieldNames = { "X分辨率", "X偏移量", "Y分辨率", "Y偏移量", "Z分辨率", "Z偏移量" };

        /// <summary>
        /// 要编辑的分辨率，设置时显示其数值
        /// </summary>
        public ResolutionXYZ Resolution
        {
            get { return m_resolution; }
            set
            {
                m_resolution = value;
                if (value == null)
                    return;
                // Values outside ±99999999 make NumericUpDown.Value throw, and NaN or infinity
                // cannot be converted to decimal.
                double[] values = { value.XResolution, value.XOffset, value.YResolution, value.YOffset, value.ZResolution, value.ZOffset };
                for (int i = 0; i < values.Length; i++)
                    m_fields[i].Value = (decimal)values[i];
            }
        }

        public ResolutionSettingDialog()
        {
            Text = "精度设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(260, 250);
            for (int i = 0; i < m_fields.Length; i++)
            {
                Controls.Add(new Label { Text = FieldNames[i], Left = 12, Top = 15 + i * 32, Width = 80 });
                m_fields[i] = new NumericUpDown
                {
                    Name = "numericUpDown_" + i,
                    Left = 100,
                    Top = 12 + i * 32,
                    Width = 140,
                    DecimalPlaces = 6,
                    Minimum = -99999999,
                    Maximum = 99999999
                };
                Controls.Add(m_fields[i]);
            }
            // DialogResult OK closes the dialog after the click handler has written the values
            // back.
            Button okButton = new Button { Text = "确定", Left = 60, Top = 210, DialogResult = DialogResult.OK };
            okButton.Click += OKButton_Click;
            Button cancelButton = new Button { Text = "取消", Left = 150, Top = 210, DialogResult = DialogResult.Cancel };
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // With no Resolution, OK closes the dialog without writing anything.
            if (m_resolution == null)
                return;
            // The object is changed in place. Cancel leaves it untouched.
            m_resolution.XResolution = (double)m_fields[0].Value;
            m_resolution.XOffset = (double)m_fields[1].Value;
            m_resolution.YResolution = (double)m_fields[2].Value;
            m_resolution.YOffset = (double)m_fields[3].Value;
            m_resolution.ZResolution = (double)m_fields[4].Value;
            m_resolution.ZOffset = (double)m_fields[5].Value;
        }
    }
}
