/*
 * Runs Preferences through a write in one child process and a read in the next. Also checks the
 * ask-once prompt for shared map files, a few MiscUtilities helpers and H3TagSorter. Static
 * preference fields changed in this process are set back in finally blocks. User.config is deleted
 * before and after the round trip so the read starts from defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using H3UtilityToolkit;
using H3UtilityToolkit.Essentials;
using H3UtilityToolkit.Misc;
using Xunit;

namespace Dranotra.Tests
{
    public class PreferencesTests
    {
        // Where Preferences puts User.config when Program.Main runs from this folder.
        static readonly string UserConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "User.config");

        [Fact]
        public void WrittenPreferencesAreReadBackByTheNextRun()
        {
            File.Delete(UserConfig);
            // With no User.config the read prints empty file names and recent lists, the All mask,
            // colour FF67ACC7 and shifts 61, 39 and 15.
            Assert.Equal("||\n\n\n\nAll|FF67ACC7|61|39|15\n", Program.Run("read-preferences"));

            string dir = Helpers.TempDir();
            string[] maps = Enumerable.Range(1, 6).Select(i => Path.Combine(dir, i + ".map")).ToArray();
            foreach (string map in maps) File.WriteAllText(map, string.Empty);
            string gone = Path.Combine(dir, "gone.map");
            // Seven recent maps, the third of which names no file.
            string recent = string.Join("|", new[] { maps[0], maps[1], gone }.Concat(maps.Skip(2)));

            // Arguments in order: main menu, MP shared and SP shared files, the recent maps, a
            // recent image entry for dir and a recent map info entry naming a folder that does not
            // exist.
            Program.Run("write-preferences", maps[0], maps[1], maps[2], recent, dir, Path.Combine(dir, "gone"));
            // In the read below, the missing map info entry is dropped, leaving its line empty,
            // and VisibleMask prints as its flag names.
            Assert.True(File.Exists(UserConfig));

            // Entries are numbered down from the count; gone ones are dropped, five are kept.
            Assert.Equal(string.Format("{0}|{1}|{2}\n7 {0}|6 {1}|4 {2}|3 {3}|2 {4}\n1 {5}\n\nReflexive, Long, Void|11223344|1|2|3\n",
                maps[0], maps[1], maps[2], maps[3], maps[4], dir), Program.Run("read-preferences"));
            // Deleted again so later runs start from defaults.
            File.Delete(UserConfig);
        }

        [Fact]
        public void SharedMapsAreAskedForOnceUnlessAskedRegardless()
        {
            var map = new Map(MapMaker.Make());
            string shared = MapMaker.Make();
            Preferences.MainMenuFileName = shared;
            // An empty MP shared name leaves that lookup with no file, so it has to ask for one.
            Preferences.MPSharedFilename = string.Empty;
            try
            {
                using (FileStream stream = map.Prefs.GetAssetStream(AssetLocation.Internal)) Assert.Equal(map.FileName, stream.Name);
                using (FileStream stream = map.Prefs.GetAssetStream(AssetLocation.MainMenu)) Assert.Equal(shared, stream.Name);

                Action<Form> cancel = dialog =>
                {
                    Assert.Equal("\"shared.map\" needed", dialog.Text);
                    Helpers.ButtonOf(dialog, "Cancel").PerformClick();
                };
                // Answering's result is 1 for this first lookup, which shows the dialog, and 0 for
                // the next. After a cancel a plain GetAssetStream asks no more,
                // GetAssetStreamRegardless asks anyway, and ResetQueryStates lets it ask again.
                Assert.Equal(1, Helpers.Answering(() => Assert.Null(map.Prefs.GetAssetStream(AssetLocation.MPShared)), cancel));
                Assert.Equal(0, Helpers.Answering(() => Assert.Null(map.Prefs.GetAssetStream(AssetLocation.MPShared)), cancel));
                Assert.Equal(1, Helpers.Answering(() => Assert.Null(map.Prefs.GetAssetStreamRegardless(AssetLocation.MPShared)), cancel));
                map.Prefs.ResetQueryStates();
                Assert.Equal(1, Helpers.Answering(() => Assert.Null(map.Prefs.GetAssetStream(AssetLocation.MPShared)), cancel));
            }
            finally
            {
                Preferences.MainMenuFileName = string.Empty;
            }
        }

        [Fact]
        public void HelpersChangeLettersCleanNamesAndSortTags()
        {
            // CapitaliseLetter at index 1 of an empty string returns an empty string, which gives
            // the trailing bar.
            Assert.Equal("Abcd|abCd|abcD|", string.Join("|", MiscUtilities.CapitaliseLetter(0, "abcd"),
                MiscUtilities.CapitaliseLetter(2, "abcd"), MiscUtilities.CapitaliseLetter(3, "abcd"), MiscUtilities.CapitaliseLetter(1, "")));
            Assert.Equal("aBCD|ABcD|ABCd", string.Join("|", MiscUtilities.LowerCaseLetter(0, "ABCD"),
                MiscUtilities.LowerCaseLetter(2, "ABCD"), MiscUtilities.LowerCaseLetter(3, "ABCD")));
            // Both a null character and a slash become underscores.
            Assert.Equal("jpt_|a_b", MiscUtilities.RemoveIllegalFileNameChars("jpt\0") + "|" + MiscUtilities.RemoveIllegalFileNameChars("a/b"));

            var map = new Map(MapMaker.Make());
            Assert.Equal("mainmenu|shared|campaign|" + Path.GetFileNameWithoutExtension(map.FileName), string.Join("|",
                new[] { AssetLocation.MainMenu, AssetLocation.MPShared, AssetLocation.SPShared, AssetLocation.Internal }.Select(map.Misc.GetMapNameFromAssetLocation)));

            // Sorted on a copy so the map's own tag list keeps its order. Paths are compared here
            // only on their first part, split at a backslash or a space.
            Tag[] tags = (Tag[])map.Tags.TagsList.Clone();
            Array.Sort(tags, new H3TagSorter());
            Assert.Equal(new[] { "globals", "levels", "objects", "objects", "objects", "objects", "there" }, tags.Select(t => t.Path.Split('\\', ' ')[0]));
            Assert.Equal(@"objects\characters\elite\elite", tags[2].Path);
        }
    }
}
