/*
 * Displays one loop definition as a bold header above a details list with one row per direct
 * child. Assigning Loop is the only way the content changes, and each assignment rebuilds the
 * header and every row from the new value, so rows from two loops never mix.
 */
using System.Windows.Forms;
using DaldeLio;

namespace IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl {
  /// <summary>
  /// Shows a loop definition: its ID, name, requirement and repeats, then its segments and child
  /// loops in standard order.
  /// </summary>
  public class LoopInformationPanel : UserControl {
    private LoopStandard _loop;
    private Label headerLbl;
    private ListView partsLv;

    public LoopInformationPanel() {
      headerLbl = new Label { Dock = DockStyle.Top, Height = 60, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) };
      partsLv = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
      partsLv.Columns.Add("Kind", 60);
      partsLv.Columns.Add("ID", 70);
      partsLv.Columns.Add("Name", 180);
      partsLv.Columns.Add("Requirement", 90);
      partsLv.Columns.Add("Repeat", 60);
      // The list is added before the header because WinForms docks the last-added control first.
      // The header takes the top 60 pixels, enough for its three lines, and the filled list takes
      // the space below it.
      Controls.Add(partsLv);
      Controls.Add(headerLbl);
    } // public LoopInformationPanel()

    /// <summary>
    /// Null clears the panel.
    /// </summary>
    public LoopStandard Loop {
      get { return _loop; }
      set {
        _loop = value;
        partsLv.Items.Clear();
        headerLbl.Text = value == null ? string.Empty :
          $"Loop {value.ID}\r\n{value.Name}\r\n{value.Requirement}, repeat {value.MaxRepetition}";
        if (value?.Children == null) { return; }
        foreach (var child in value.Children) {
          // A child that is neither a segment nor a loop gets no row.
          switch (child) {
            case SegmentStandard segment:
              partsLv.Items.Add(new ListViewItem(new[] { "Segment", segment.ID, segment.Name, segment.Requirement.ToString(), segment.MaxRepetition }));
              break;
            case LoopStandard loop:
              partsLv.Items.Add(new ListViewItem(new[] { "Loop", loop.ID, loop.Name, loop.Requirement.ToString(), loop.MaxRepetition }));
              break;
          }
        }
      }
    } // public LoopStandard Loop
  }
}
