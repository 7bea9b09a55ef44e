/*
 * Checks the banner image browser and the map info viewer by writing small files into a temporary
 * folder, opening each form on that folder and reading its private controls through Helpers.Field.
 * Banner writes a 0x44-byte zero header followed by an 8 by 6 image or by plain text. Block writes
 * fixed-length zero-padded fields to lay out a map info file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Dranotra.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// A banner: 0x44 bytes of header, then the image.
        /// </summary>
        static void Banner(string fileName, ImageFormat format)
        {
            var ms = new MemoryStream();
            ms.Write(new byte[0x44], 0, 0x44);
            // A null format writes text instead of an image, giving a banner with no image to
            // show.
            if (format == null) ms.Write(Encoding.ASCII.GetBytes("no image here"), 0, 13);
            else using (var image = new Bitmap(8, 6)) image.Save(ms, format);
            File.WriteAllBytes(fileName, ms.ToArray());
        }

        static void Select(ListView list, int index)
        {
            list.FocusedItem = list.Items[index];
            list.Items[index].Selected = true;
        }

        [Fact]
        public void ImagesAreListedShownAndExported()
        {
            string dir = Helpers.TempDir();
            Banner(Path.Combine(dir, "a_png.blf"), ImageFormat.Png);
            Banner(Path.Combine(dir, "b_jfif.blf"), ImageFormat.Jpeg);
            Banner(Path.Combine(dir, "c_none.blf"), null);

            using (var form = new ImgForm(dir))
            {
                form.Show();
                var list = Helpers.Field<ListView>(form, "lv1");
                var picture = Helpers.Field<PictureBox>(form, "pictureBox1");
                var export = Helpers.Field<Button>(form, "button1");
                var rows = list.Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.SubItems[1].Text);
                // Rows are file name without extension and image type; the text-only banner is
                // listed as JFIF too.
                Assert.Equal(new Dictionary<string, string> { { "a_png", "PNG" }, { "b_jfif", "JFIF" }, { "c_none", "JFIF" } }, rows);

                int png = list.Items.IndexOf(list.Items.Cast<ListViewItem>().First(i => i.Text == "a_png"));
                // Selecting the banner with no image leaves the picture empty and export disabled;
                // selecting the PNG one shows its 8 by 6 image and enables export.
                Select(list, list.Items.IndexOf(list.Items.Cast<ListViewItem>().First(i => i.Text == "c_none")));
                Assert.Null(picture.Image);
                Assert.False(export.Enabled);
                Select(list, png);
                Assert.Equal(new Size(8, 6), picture.Image.Size);
                Assert.True(export.Enabled);

                var sizeMode = Helpers.Field<ComboBox>(form, "comboBox1");
                for (int i = 0; i < sizeMode.Items.Count; i++)
                {
                    sizeMode.SelectedIndex = i;
                    // The text of each size mode entry must equal the name of the
                    // PictureBox.SizeMode it sets.
                    Assert.Equal(sizeMode.Items[i], picture.SizeMode.ToString());
                }

                string exported = Path.Combine(dir, "exported.png");
                Helpers.Answering(export.PerformClick, dialog =>
                {
                    // The save dialog's editable combo box holds the file name.
                    Helpers.All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = exported;
                    Helpers.ButtonOf(dialog, "Save").PerformClick();
                });
                // The export is the banner's bytes after its 0x44-byte header.
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "a_png.blf")).Skip(0x44), File.ReadAllBytes(exported));
            }
        }

        [Fact]
        public void MapInfoShowsNamesDescriptionsAndInternalNames()
        {
            string dir = Helpers.TempDir();
            var ms = new MemoryStream();
            // Layout: 0x45 header bytes, eleven 64-byte UTF-16 names, one empty 64-byte block,
            // eleven 256-byte UTF-16 descriptions, 255 padding bytes, then two 256-byte ASCII
            // internal names.
            ms.Write(new byte[0x45], 0, 0x45);
            string[] languages = { "en", "jp", "de", "fr", "es", "mx", "it", "kr", "cn", "unused", "pt" };
            foreach (string language in languages) Block(ms, "Name " + language, Encoding.Unicode, 64);
            Block(ms, string.Empty, Encoding.Unicode, 64);
            foreach (string language in languages) Block(ms, "About the map in " + language, Encoding.Unicode, 256);
            ms.Write(new byte[255], 0, 255);
            Block(ms, "riverworld", Encoding.ASCII, 256);
            Block(ms, "valhalla", Encoding.ASCII, 256);
            File.WriteAllBytes(Path.Combine(dir, "riverworld.mapinfo"), ms.ToArray());

            using (var form = new MapInfoForm(dir))
            {
                form.Show();
                var list = Helpers.Field<ListView>(form, "lv1");
                // The file list shows the map info file's name without its extension.
                Assert.Equal("riverworld", list.Items[0].Text);
                Select(list, 0);

                // The trailing nulls of the padded blocks are trimmed before comparing.
                var rows = Helpers.Field<ListView>(form, "lv2").Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text.TrimEnd('\0'));
                // Ten names and ten descriptions are listed: the tenth language, written as
                // "unused", is skipped, and both internal names appear.
                Assert.Equal(new[] {
                    "English Name=Name en", "Japanese Name=Name jp", "German Name=Name de", "French Name=Name fr", "Spanish Name=Name es",
                    "Latin American Spanish Name=Name mx", "Italian Name=Name it", "Korean Name=Name kr", "Chinese Name=Name cn", "Portuguese Name=Name pt",
                    "English Desc=About the map in en", "Japanese Desc=About the map in jp", "German Desc=About the map in de",
                    "French Desc=About the map in fr", "Spanish Desc=About the map in es", "Latin American Spanish Desc=About the map in mx",
                    "Italian Desc=About the map in it", "Korean Desc=About the map in kr", "Chinese Desc=About the map in cn",
                    "Portuguese Desc=About the map in pt", "Internal Name=riverworld", "Internal Name=valhalla" }, rows);
            }
        }

        static void Block(MemoryStream ms, string text, Encoding encoding, int length)
        {
            byte[] block = new byte[length];
            // The text is encoded at the start of a zeroed block, and GetBytes throws if it does
            // not fit in length bytes.
            encoding.GetBytes(text, 0, text.Length, block, 0);
            ms.Write(block, 0, length);
        }
    }
}
