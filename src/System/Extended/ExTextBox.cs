/*
 * A TextBox in which Ctrl+A selects all of its text.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace System.Extended { // set to allow ctrl + a on textboxen
	[ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.AutoDispatch), Designer("System.Windows.Forms.Design.TextBoxDesigner, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	public class ExTextBox : TextBox {
		public ExTextBox() : base() { }
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e) {
			// Ctrl+A is handled here and not passed to the base handler; every other key goes
			// through unchanged.
			if (e.Control && e.KeyCode == Keys.A) { SelectAll(); } else { base.OnPreviewKeyDown(e); }
		}
	}
}
