/*
 * Defines the contract for an image display that clears, repaints and handles mouse moves, given
 * the held modifier keys and mouse button.
 */
using HalconDotNet;
using System.Windows.Forms;

namespace Brarilia.Halcon
{
    /// <summary>
    /// Each value is a distinct bit, so several held keys can be OR-combined into one value, with
    /// None as zero.
    /// </summary>
    public enum KeyModifiers
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        WindowsKey = 8
    }
    public interface IWindowDisplay
    {
        bool UsingInteraction { get; set; }
        KeyModifiers KeyModifier { get; }
        MouseButtons MouseDownButton { get; }
        void Clear();
        void Repaint();
        void OnMouseMove(MouseEventArgs e, KeyModifiers key, MouseButtons button);
    }
}
