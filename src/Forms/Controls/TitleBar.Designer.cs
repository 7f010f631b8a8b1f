namespace GalroRo.Interior.Forms.Controls
{
    partial class TitleBar
    {
        private System.ComponentModel.IContainer components;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.DoubleBuffered = true;
            this.Name = "TitleBar";
            this.ResumeLayout(false);
        }
    }
}
