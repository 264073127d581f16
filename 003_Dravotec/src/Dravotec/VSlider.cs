/*
 * A labelled vertical scroll bar paired with a text box that shows and edits a float value. The
 * bar stores the value in thousandths, so 1.5 is held as 1500, and toReal and fromReal convert
 * between the two. Scrolling writes the box, and typing writes the bar. Both paths raise OnChange.
 */
namespace Dravotec
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class VSlider : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.VScrollBar VBar;
        private System.Windows.Forms.Label VLabel;
        private System.Windows.Forms.TextBox VBox;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public VSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The value is set last, after the range it has to fall within.
        /// </summary>
        public VSlider(string label, float min, float max, float val)
        {
            InitializeComponent();
            Label = label;
            RealMin = min;
            RealMax = max;
            RealVal = val;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.VBar = new System.Windows.Forms.VScrollBar();
            this.VLabel = new System.Windows.Forms.Label();
            this.VBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // VBar
            // 
            this.VBar.Anchor = 
                System.Windows.Forms.AnchorStyles.Top 
              | System.Windows.Forms.AnchorStyles.Bottom 
              | System.Windows.Forms.AnchorStyles.Left;
            this.VBar.Location = new System.Drawing.Point(24, 0);
            this.VBar.Maximum = 10000;
            this.VBar.Name = "VBar";
            this.VBar.Size = new System.Drawing.Size(32, 624);
            this.VBar.TabIndex = 0;
            this.VBar.Value = 3000;
            this.VBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.BarScroll);
            // 
            // VLabel
            // 
            this.VLabel.Anchor = 
                System.Windows.Forms.AnchorStyles.Bottom 
              | System.Windows.Forms.AnchorStyles.Left;
            this.VLabel.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.VLabel.Location = new System.Drawing.Point(8, 632);
            this.VLabel.Name = "VLabel";
            this.VLabel.Size = new System.Drawing.Size(64, 17);
            this.VLabel.TabIndex = 1;
            this.VLabel.Text = "Label";
            this.VLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // VBox
            // 
            this.VBox.Anchor = 
                System.Windows.Forms.AnchorStyles.Bottom 
                | System.Windows.Forms.AnchorStyles.Left;
            this.VBox.Location = new System.Drawing.Point(16, 656);
            this.VBox.Name = "VBox";
            this.VBox.Size = new System.Drawing.Size(48, 20);
            this.VBox.TabIndex = 2;
            this.VBox.Text = "";
            this.VBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.VBox.TextChanged += new System.EventHandler(this.BoxChanged);

            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.VBox,
                                                                          this.VLabel,
                                                                          this.VBar});
            this.Name = "VSlider";
            this.Size = new System.Drawing.Size(80, 680);
            this.Load += new System.EventHandler(this.VSlider_Load);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Fills the box once the control loads, because no value has been shown before then.
        /// </summary>
        private void VSlider_Load(object sender, System.EventArgs e)
        {
            UpdateBox();
        }

        private void UpdateBox()
        {
            // Setting the text raises TextChanged, so BoxChanged and OnChange also run whenever
            // the shown text changes.
            VBox.Text = RealVal.ToString();
        }

        private void UpdateBar()
        {
            try
            {
                // Text that does not parse is ignored and the bar keeps its value. The box keeps
                // the typed text, so a number can be typed a character at a time.
                VBar.Value = fromReal(float.Parse(VBox.Text));
            }
            catch (Exception)
            {
            }
        }
        private void BarScroll(object sender, ScrollEventArgs e)
        {
            // The bar takes its new value only after this event, so it is stored here first.
            VBar.Value = e.NewValue;
            UpdateBox();
            if (OnChange != null)
                OnChange(sender, e);
        }

        private void BoxChanged(object sender, EventArgs e)
        {
            UpdateBar();
            if (OnChange != null)
                OnChange(sender, e);
        }



        public String Label
        {
            set
            {
                VLabel.Text = value;
            }
            get
            {
                return VLabel.Text;
            }
        }

        private float toReal(int ival)
        {
            // 1500 becomes 1.5.
            return ival / 1000f;
        }
        private int fromReal (float rval)

        {
            // Through decimal, so 0.251 gives 251 and not 250; the cast truncates toward zero.
            // The scroll bar rejects values outside its range, which limits values to about ±2.1
            // million.
            return (int)((decimal)rval * 1000);
        }
        /// <summary>
        /// Setting the minimum, maximum or value rewrites the box, and with it raises OnChange
        /// through BoxChanged.
        /// </summary>
        public float RealMin
        {
            set
            {
                VBar.Minimum = fromReal (value);
                UpdateBox();
            }
            get
            {
                return toReal(VBar.Minimum);
            }
        }

        public float RealMax
        {
            set
            {
                VBar.Maximum = fromReal (value);
                UpdateBox();
            }
            get
            {
                return toReal(VBar.Maximum);
            }
        }

        public float RealVal
        {
            set
            {
                // A value outside the bar's range throws from the scroll bar, and the box is then
                // left unchanged.
                VBar.Value = fromReal(value);
                UpdateBox();
            }
            get
            {
                return toReal(VBar.Value);
            }
        }

       /// <summary>
       /// Raised by both scrolling and typing, with the scroll bar or text box as sender.
       /// </summary>
       public event EventHandler OnChange;


    }
}
