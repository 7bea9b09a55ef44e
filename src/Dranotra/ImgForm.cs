using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Extended;

namespace Dranotra
{
    public partial class ImgForm : Form
    {
        /// <summary>
        /// Embedded image type of a banner file, found by peeking one byte.
        /// </summary>
        public enum BLFType
        {
            PNG = 0,
            JFIF = 1
        }
        public struct BLFImageInfo
        {
            public string FileName;
            public BLFType Type;
        }

        public ImgForm(string dir)
        {
            InitializeComponent();

            // Set Folder
            Text = dir;

            // Set Enum Values
            comboBox1.Items.AddRange(System.Enum.GetNames(typeof(PictureBoxSizeMode)));
            // Index 2 of the enum names is dropped, so list positions from 2 up are one less than
            // the enum value; the combo handler adds it back.
            comboBox1.Items.RemoveAt(2);
            comboBox1.SelectedIndex = 0;

            // Blf Info
            foreach (FileInfo fi in new DirectoryInfo(dir).GetFiles("*.blf"))
            {
                // Each list item holds the path and detected type in Tag for later preview and
                // export.
                BLFImageInfo info = new BLFImageInfo();
                info.FileName = fi.FullName;

                // Get Type
                BitReader reader = new BitReader(fi.FullName, Endian.Little);
                // If the byte at 0x45 is 'P' the file counts as PNG; anything else, even
                // non-images, is called JFIF.
                reader.BaseStream.Position = 0x45;

                if (reader.ReadChar() == 'P') info.Type = BLFType.PNG;
                else info.Type = BLFType.JFIF;

                reader.Close();

                // Add our item
                ListViewItem i = new ListViewItem(Path.GetFileNameWithoutExtension(fi.Name));
                i.SubItems.Add(info.Type.ToString());
                i.Tag = info;

                lv1.Items.Add(i);
            }

            lv1.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
            lv1.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        private void lv1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The image shown is let go; every path below puts another image or none in its place.
            if (pictureBox1.Image != null) pictureBox1.Image.Dispose();

            // Put Null Image
            if (lv1.FocusedItem == null) { NoImage(); return; }

            // Try to setup image
            try
            {
                BLFImageInfo info = (BLFImageInfo)lv1.FocusedItem.Tag;

                // Get Type
                BitReader reader = new BitReader(info.FileName, Endian.Little);
                // Image data is taken to start at 0x44, one byte before the type byte; everything
                // to end of file is handed to the decoder.
                reader.BaseStream.Position = 0x44;

                // Copy Image
                MemoryStream ms = new MemoryStream( reader.ReadBytes((int)reader.BaseStream.Length - 0x44) );
                // The reader is done with before decoding, so a file that doesn't decode is closed too.
                reader.Close();
                // The MemoryStream is kept open because an Image made from a stream needs that
                // stream for its whole life.
                pictureBox1.Image = Image.FromStream(ms);

                // Button & FilterBox Enable
                button1.Enabled = true;
                comboBox1.Enabled = true;
            }
            catch { NoImage(); }
        }

        private void NoImage()
        {
            pictureBox1.Image = null;

            button1.Enabled = false;
            comboBox1.Enabled = false;
        }

        private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Undoes the removed entry at index 2: list positions 2 and up map to enum value
            // position + 1.
            if (comboBox1.SelectedIndex >= 2)
            { pictureBox1.SizeMode = (PictureBoxSizeMode)(comboBox1.SelectedIndex + 1); return; }

            pictureBox1.SizeMode = (PictureBoxSizeMode)comboBox1.SelectedIndex;
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            // Only reachable with a focused item, because the button is enabled only after a
            // preview loads.
            BLFImageInfo info = (BLFImageInfo)lv1.FocusedItem.Tag;

            SaveFileDialog sav = new SaveFileDialog();
            sav.Title = "Save File Dialog";

            sav.FileName = Path.GetFileNameWithoutExtension(info.FileName) + "_img";

            if (info.Type == BLFType.PNG) sav.Filter = "PNG (*.png)|*.png";
            else if (info.Type == BLFType.JFIF) sav.Filter = "JFIF (*.jfif)|*.jfif";

            if (sav.ShowDialog() == DialogResult.Cancel) return;

            BitReader reader = new BitReader(info.FileName, Endian.Little);
            reader.BaseStream.Position = 0x44;

            BitWriter writer = new BitWriter(
                new FileStream(sav.FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite), Endian.Little);
            // Exports the same bytes from 0x44 to end of file that the preview decodes, unchanged.
            // Both files are closed even when reading or writing throws.
            try { writer.Write(reader.ReadBytes((int)reader.BaseStream.Length - 0x44)); }
            finally
            {
                writer.Close();
                reader.Close();
            }
        }
    }
}
