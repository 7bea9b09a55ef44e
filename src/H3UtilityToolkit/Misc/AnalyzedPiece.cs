using System.Windows.Forms;

namespace H3UtilityToolkit.Misc
{
    /// <summary>
    /// Shows one analysed region of a map file: a swatch in its colour, then its name, offset,
    /// size, padding and share of the file.
    /// </summary>
    public class AnalyzedPiece : Control
    {
        public AnalyzedPiece(string fileName, AnalyzePiece piece)
        {
            Height = 20;

            Panel swatch = new Panel();
            swatch.BackColor = piece.Colour;
            swatch.SetBounds(2, 2, 16, 16);
            Controls.Add(swatch);

            Label label = new Label();
            label.Text = string.Format("{0}  Offset: {1}  Size: {2}  Padding: {3}  {4}%",
                piece.Name, piece.Offset, piece.Size, piece.Padding, piece.Percent);
            label.Left = 22;
            label.Top = 3;
            label.AutoSize = true;
            Controls.Add(label);
        }
    }
}
