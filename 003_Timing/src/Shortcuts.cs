/*
 * Shows fixed help text in a tool window that has no taskbar entry.
 */
using System.Windows.Forms;

namespace Timing
{
    /// <summary>
    /// Lists the keys EventWindow.HandleKey and the Stage-Car box take. It does not take the focus
    /// when shown, and tells the parent when it closes so the menu toggle stays in step.
    /// </summary>
    public class Shortcuts : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label mList;
        private readonly EventWindow mParent;

        public Shortcuts(EventWindow parent)
        {
            InitializeComponent();
            mParent = parent;
        }

        protected override bool ShowWithoutActivation
        {
            // Returning true keeps the keyboard focus on the main window while this window opens.
            get { return true; }
        }

        private void OnClosed(object sender, FormClosedEventArgs e)
        {
            // Runs on every close, including the title-bar close box, so the parent's menu toggle
            // can be reset.
            mParent.ShortcutsClosed();
        }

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
            this.mList = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mList
            // 
            this.mList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mList.Name = "mList";
            this.mList.Padding = new System.Windows.Forms.Padding(8);
            this.mList.TabIndex = 0;
            this.mList.Text = "Ctrl+R: Clear the time (asks first)\n" +
                "Ctrl+X: Remove the car\n" +
                "Ctrl+Shift+Alt+X: Force remove the car\n" +
                "Ctrl+D: Toggle DNF\n" +
                "+ / -: Cone up / down\n" +
                "Ctrl with + / -: Gate up / down (events with gates)\n" +
                "\nNot on a read-only station:\n" +
                "Alt+F: Manual finish\n" +
                "Alt+Shift+F: Undo finish\n" +
                "Ctrl+H: Finish at the stopwatch time\n" +
                "Ctrl+G: Start at the stopwatch time\n" +
                "Alt+S: Manual start\n" +
                "Alt+Shift+S: Undo start\n" +
                "Ctrl+Alt+T: Show the timer display\n" +
                "Alt or Ctrl with Up / Down: Move the row up / down\n" +
                "Letters and digits: Go to the Stage-Car box";
            // 
            // Shortcuts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.Controls.Add(this.mList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "Shortcuts";
            this.ShowInTaskbar = false;
            this.Text = "Shortcuts";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnClosed);
            this.ResumeLayout(false);
        }
    }
}
