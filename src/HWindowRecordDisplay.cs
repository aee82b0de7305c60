/*
 * Shows a processing record in a HALCON display window: its Contents becomes the background image
 * and each sub-record is drawn over it with its own colour and name.
 */
using HDevEngineCs = HalconDotNet.HDevEngine;

using HalconDotNet;

using System.Windows.Forms;

namespace Brarilia.Halcon
{
    /// <summary>
    /// 显示HcRecords的窗口
    /// </summary>
    public class HWindowRecordDisplay : HWindowDisplay
    {
        /// <summary>
        /// 需传入处理结果的Record
        /// </summary>
        /// <param name="record"></param>
        public void Display(HcRecords record)
        {
            // The window is cleared first, so a null record leaves it empty.
            this.Clear();

            if (record == null)
            {
                return;
            }

            if (record.Contents != null)
            {
                HOperatorSet.GetObjClass(record.Contents,out HTuple type);

                if (record.Contents is HImage)
                {
                    // An HImage is used as is; any other object is wrapped in a new HImage.
                    this.Image = record.Contents as HImage;
                }
                else
                {
                    this.Image = new HImage(record.Contents);
                }
            }

            foreach (var rec in record.SubRecords)
            {
                this.Display(rec.Contents, rec.Color, rec.Name);
            }
        }
    }
}
