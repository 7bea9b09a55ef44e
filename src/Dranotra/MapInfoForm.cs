/*
 * Lists the *.mapinfo files of a folder and, when one is chosen, shows the text fields read from
 * it beside fixed row labels. The constructor builds one lv1 row per file, tagged with its full
 * path, plus a fixed set of lv2 rows. lv1_SelectedIndexChanged then opens the chosen file with
 * BitReader and fills column 1 of those rows in the order they were added. The label arrays, the
 * skipped indexes and the read loops must therefore stay in step.
 */
using System;
using System.Extended;
using System.Text;
using System.Windows.Forms;

namespace Dranotra
{
    public partial class MapInfoForm : Form
    {
        // Constant Strings
        const int UnicodeNameBlockLength = 64, NullNameBlockIndex = 9;
        const int UnicodeDescBlockLength = 256, NullDescBlockIndex = 9;
        /// <summary>
        /// Index 9 of both label arrays is empty and gets no row, but the read loop still steps
        /// over a block of the file at that index.
        /// </summary>
        static string[] UnicodeNames = { "English Name", "Japanese Name", "German Name",
                                         "French Name", "Spanish Name", "Latin American Spanish Name",
                                         "Italian Name", "Korean Name", "Chinese Name",
                                         string.Empty, "Portuguese Name" };
        static string[] UnicodeDescs = { "English Desc", "Japanese Desc", "German Desc",
                                         "French Desc", "Spanish Desc", "Latin American Spanish Desc",
                                         "Italian Desc", "Korean Desc", "Chinese Desc",
                                         string.Empty, "Portuguese Desc" };
        /// <summary>
        /// Two rows, both read as ASCII blocks of UnicodeDescBlockLength bytes.
        /// </summary>
        static string[] InternalNames = { "Internal Name", "Internal Name" };

        // Constructor
        public MapInfoForm(string dir)
        {
            InitializeComponent();

            // Form title     
            Text = dir;

            // Get the map names
            foreach (System.IO.FileInfo fi in new System.IO.DirectoryInfo(dir).GetFiles("*.mapinfo"))
            {
                ListViewItem ls_item = new ListViewItem(System.IO.Path.GetFileNameWithoutExtension(fi.Name));
                // The tag holds the full path, which the selection handler casts back to string to
                // open the file.
                ls_item.Tag = fi.FullName;
                lv1.Items.Add(ls_item);
            }

            // Setup lv2
            // Names
            for (int i = 0; i < UnicodeNames.Length; i++) if (i != NullNameBlockIndex)
                {
                    // Rows are added in the order the parser fills them: 10 name rows, then 10
                    // description rows, then 2 internal rows, 22 in all.
                    var lvi = new ListViewItem(UnicodeNames[i]);

                    lvi.SubItems.Add(string.Empty);
                    lvi.BackColor = System.Drawing.Color.LightSteelBlue;

                    lv2.Items.Add(lvi);
                }

            // Description
            for (int i = 0; i < UnicodeDescs.Length; i++) if (i != NullDescBlockIndex)
                {
                    var lvi = new ListViewItem(UnicodeDescs[i]);

                    lvi.SubItems.Add(string.Empty);
                    lvi.BackColor = System.Drawing.Color.Gainsboro;

                    lv2.Items.Add(lvi);
                }

            // Internal Names
            for (int i = 0; i < InternalNames.Length; i++)
            {
                var lvi = new ListViewItem(InternalNames[i]);

                lvi.SubItems.Add(string.Empty);
                lvi.BackColor = System.Drawing.Color.Silver;

                lv2.Items.Add(lvi);
            }

            // Allign Columns
            lv1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            lv2.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        // Map ListView Index Changed
        private void lv1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Set subitems to string.empty
            if (lv1.FocusedItem == null)
            {
                // With no focused file, every value cell is blanked and the label rows stay in
                // place.
                for (int i = 0; i < lv2.Items.Count; i++)
                    lv2.Items[i].SubItems[1].Text = string.Empty;

                lv2.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);

                return;
            }

            // Try Parsing
            BitReader br = null;
            // Any exception while reading is shown in a message box. Rows already filled keep the
            // new file's text, and the rest keep the previous file's text.
            try
            {
                br = new BitReader((string)lv1.FocusedItem.Tag, Endian.Little);
                // Blocks start at 0x45 (69). Eleven 64-byte name slots end at 773, one more
                // 64-byte skip reaches 837, and eleven 256-byte description slots end at 3653. The
                // 255-byte skip then gives 3908, so the two internal names are read at 3908 and
                // 4164.
                br.BaseStream.Position = 0x45;

                // ls_index counts only the rows filled, so after the skipped slot it is one behind
                // i.
                int ls_index = 0;

                // Write our data
                for (int i = 0; i < UnicodeNames.Length; i++)
                {
                    if (i == NullNameBlockIndex)
                    {
                        // The slot is stepped over without reading so that later blocks keep their
                        // offsets.
                        br.BaseStream.Position += UnicodeNameBlockLength;
                        continue;
                    }

                    // Each name is decoded as UTF-16 little-endian from the whole 64-byte block,
                    // so zero bytes in the block stay in the text as '\0' characters.
                    lv2.Items[ls_index++].SubItems[1].Text = br.ReadString(UnicodeNameBlockLength, Encoding.Unicode);
                }

                br.BaseStream.Position += UnicodeNameBlockLength;

                for (int i = 0; i < UnicodeDescs.Length; i++)
                {
                    if (i == NullDescBlockIndex)
                    {
                        br.BaseStream.Position += UnicodeDescBlockLength;
                        continue;
                    }

                    lv2.Items[ls_index++].SubItems[1].Text = br.ReadString(UnicodeDescBlockLength, Encoding.Unicode);
                }

                // Skip to internal name blocks
                br.BaseStream.Position += 255;

                // Both internal names use the ASCII overload, unlike the UTF-16 blocks above.
                for (int i = 0; i < InternalNames.Length; i++)
                    lv2.Items[ls_index++].SubItems[1].Text = br.ReadString(UnicodeDescBlockLength);

                // Allign Columns
                lv2.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);
            }
            catch (Exception ex)
            { MessageBox.Show(string.Format("An error occured whilst parsing the file. \r\n\"{0}\"", ex.Message), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
            // Close Reader, on success or error
            finally { if (br != null) br.Close(); }
        }
    }
}
