namespace Dranotra
{
    partial class MapInfoForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lv2 = new System.Windows.Forms.ListView();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.lv1 = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // lv2
            this.lv2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lv2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.columnHeader6,
                this.columnHeader7});
            this.lv2.FullRowSelect = true;
            this.lv2.HideSelection = false;
            this.lv2.Location = new System.Drawing.Point(289, 10);
            this.lv2.MultiSelect = false;
            this.lv2.Name = "lv2";
            this.lv2.ShowGroups = false;
            this.lv2.Size = new System.Drawing.Size(279, 232);
            this.lv2.TabIndex = 14;
            this.lv2.UseCompatibleStateImageBehavior = false;
            this.lv2.View = System.Windows.Forms.View.Details;
            // columnHeader6
            this.columnHeader6.Text = "Argument";
            // columnHeader7
            this.columnHeader7.Text = "Value";
            // lv1
            this.lv1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left;
            this.lv1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.columnHeader4});
            this.lv1.FullRowSelect = true;
            this.lv1.HideSelection = false;
            this.lv1.Location = new System.Drawing.Point(10, 10);
            this.lv1.Name = "lv1";
            this.lv1.Size = new System.Drawing.Size(273, 232);
            this.lv1.TabIndex = 13;
            this.lv1.UseCompatibleStateImageBehavior = false;
            this.lv1.View = System.Windows.Forms.View.Details;
            this.lv1.SelectedIndexChanged += new System.EventHandler(this.lv1_SelectedIndexChanged);
            // columnHeader4
            this.columnHeader4.Text = "Filename";
            // MapInfoForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(579, 254);
            this.Controls.Add(this.lv2);
            this.Controls.Add(this.lv1);
            this.Name = "MapInfoForm";
            this.Text = "MapInfoForm";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView lv2;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ListView lv1;
        private System.Windows.Forms.ColumnHeader columnHeader4;
    }
}
