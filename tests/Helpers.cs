/*
 * Helpers for the WinForms tests: a new temporary folder, reflection into a window's private
 * fields, a depth-first walk of a control tree, finding a dialog button by its text, and answering
 * modal dialogs from a timer while the call that opened them blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Dranotra.Tests
{
    internal static class Helpers
    {
        public static string TempDir()
        {
            // A random name, so each call gets its own folder.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A control that a window keeps in a private field.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            // A wrong name makes GetField return null and the call fail.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                // Depth-first: each control comes before its own children.
                foreach (Control grandChild in All(child)) yield return grandChild;
            }
        }

        public static Button ButtonOf(Form dialog, string text)
        {
            // Ampersands are dropped so a mnemonic caption such as "&Yes" matches "Yes"; First
            // throws when no button matches.
            return All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == text);
        }

        /// <summary>
        /// Runs show and answers each modal dialog it opens; returns how many were answered.
        /// </summary>
        public static int Answering(Action show, Action<Form> answer)
        {
            int answered = 0;
            var timer = new Timer();
            timer.Interval = 200;
            timer.Tick += (s, e) =>
            {
                // The timer ticks on the message loop that a modal dialog keeps running, so it
                // reaches dialogs opened inside show; the newest modal form is taken, and a tick
                // with none does nothing.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null) return;
                answered++;
                answer(dialog);
            };
            timer.Start();
            show();
            // The count is of ticks that found a dialog, so a dialog that stays open across ticks
            // is answered and counted again.
            timer.Dispose();
            return answered;
        }
    }
}
