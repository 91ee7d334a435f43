/*
 * Shows either loop details or segment details in panel1, with two buttons to switch between them.
 * RefreshDisplay stores both values and shows the segment view when a segment is given, otherwise
 * the loop view, and otherwise nothing. Each button shows its view only if that view has a value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DaldeLio;
using IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl;

namespace IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl {
  public class InformationPanel : UserControl {
    [Browsable(false)]
    public LoopInformationPanel loopPanel;
    [Browsable(false)]
    public SegmentInformationPanel segmentPanel;
    private IContainer components = null;
    private Button segmentBtn;
    private ImageList imageList1;
    private Button loopBtn;
    private Panel panel1;

    public InformationPanel() {
      InitializeComponent();
      loopPanel = new LoopInformationPanel();
      segmentPanel = new SegmentInformationPanel();
    } // public InformationPanel()

    public void RefreshDisplay(LoopStandard Loop, SegmentStandard Segment) {
      panel1.Controls.Clear();
      loopPanel.Loop = Loop;
      segmentPanel.Segment = Segment;

      // The segment check runs last, so it wins when both are set; when both are null, panel1
      // stays empty.
      if (Loop != null) {
        loopPanel.Dock = DockStyle.Fill;
        panel1.Controls.Clear();
        panel1.Controls.Add(loopPanel);
      }

      if (Segment != null) {
        segmentPanel.Dock = DockStyle.Fill;
        panel1.Controls.Clear();
        panel1.Controls.Add(segmentPanel);
      }

    } // public void RefreshDisplay(Loop, Segment)

    private void segmentBtn_Click(object sender, EventArgs e) {
      // With no segment stored, the click leaves the current view in place.
      if (this.segmentPanel.Segment == null) { return; }
      segmentPanel.Dock = DockStyle.Fill;
      panel1.Controls.Clear();
      panel1.Controls.Add(segmentPanel);
    } // private void segmentBtn_Click(sender, e)

    private void loopBtn_Click(object sender, EventArgs e) {
      if (this.loopPanel.Loop == null) { return; }
      loopPanel.Dock = DockStyle.Fill;
      panel1.Controls.Clear();
      panel1.Controls.Add(loopPanel);
    } // private void loopBtn_Click(sender, e)

    /// <summary>
    /// components owns imageList1, so disposing it releases the button images.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(InformationPanel));
      segmentBtn = new Button();
      imageList1 = new ImageList(components);
      loopBtn = new Button();
      panel1 = new Panel();
      SuspendLayout();
      segmentBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      segmentBtn.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
      segmentBtn.ImageIndex = 1;
      segmentBtn.ImageList = imageList1;
      segmentBtn.Location = new Point(3, 632);
      segmentBtn.Name = "segmentBtn";
      segmentBtn.Size = new Size(169, 59);
      segmentBtn.TabIndex = 0;
      segmentBtn.Text = "Segment\r\nInformation";
      segmentBtn.TextAlign = ContentAlignment.MiddleLeft;
      segmentBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
      segmentBtn.UseVisualStyleBackColor = true;
      segmentBtn.Click += new EventHandler(segmentBtn_Click);
      imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
      imageList1.TransparentColor = Color.Transparent;
      imageList1.Images.SetKeyName(0, "L1.png");
      imageList1.Images.SetKeyName(1, "S1.png");
      loopBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      loopBtn.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
      loopBtn.ImageIndex = 0;
      loopBtn.ImageList = imageList1;
      loopBtn.Location = new Point(187, 632);
      loopBtn.Name = "loopBtn";
      loopBtn.Size = new Size(169, 59);
      loopBtn.TabIndex = 1;
      loopBtn.Text = "Loop\r\nInformation";
      loopBtn.TextAlign = ContentAlignment.MiddleLeft;
      loopBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
      loopBtn.UseVisualStyleBackColor = true;
      loopBtn.Click += new EventHandler(loopBtn_Click);
      panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      panel1.Location = new Point(3, 3);
      panel1.Name = "panel1";
      panel1.Size = new Size(353, 623);
      panel1.TabIndex = 2;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(panel1);
      Controls.Add(loopBtn);
      Controls.Add(segmentBtn);
      Name = "InformationPanel";
      Size = new Size(359, 694);
      ResumeLayout(false);
    }
  }
}
