/*
 * Displays one segment definition as a bold header above a details list. Assigning Segment
 * rebuilds both from the new value. Each element gets one row, and a composite's row is followed
 * at once by one row per component, so components read as belonging to the composite above them.
 */
using System.Linq;
using System.Windows.Forms;
using DaldeLio;

namespace IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl {
  /// <summary>
  /// Shows a segment definition: its ID, name, requirement and repeats, then its elements (and the
  /// components of composites) with their names, types, lengths, requirement and allowed values.
  /// </summary>
  public class SegmentInformationPanel : UserControl {
    private SegmentStandard _segment;
    private Label headerLbl;
    private ListView elementsLv;

    public SegmentInformationPanel() {
      headerLbl = new Label { Dock = DockStyle.Top, Height = 60, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) };
      elementsLv = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
      elementsLv.Columns.Add("Element", 70);
      elementsLv.Columns.Add("Name", 160);
      elementsLv.Columns.Add("Type", 45);
      elementsLv.Columns.Add("Length", 55);
      elementsLv.Columns.Add("Requirement", 90);
      elementsLv.Columns.Add("Allowed Values", 120);
      // The list is added before the header because WinForms docks the last-added control first,
      // so the header claims the top and the list fills the space below it.
      Controls.Add(elementsLv);
      Controls.Add(headerLbl);
    } // public SegmentInformationPanel()

    /// <summary>
    /// Null clears the panel.
    /// </summary>
    public SegmentStandard Segment {
      get { return _segment; }
      set {
        _segment = value;
        elementsLv.Items.Clear();
        headerLbl.Text = value == null ? string.Empty :
          $"Segment {value.ID}\r\n{value.Name}\r\n{value.Requirement}, repeat {value.MaxRepetition}";
        if (value?.Elements == null) { return; }
        foreach (var element in value.Elements) {
          AddElement(element);
          // Only one level is expanded, because AddElement itself never looks inside a composite.
          if (element is CompositeElement composite && composite.Elements != null) {
            foreach (var component in composite.Elements) { AddElement(component); }
          }
        }
      }
    } // public SegmentStandard Segment

    /// <summary>
    /// Builds one six-cell row in column order. A composite shows "Comp" instead of its Type. A
    /// NotUsed element shows "Not Used" whatever its requirement. Lengths 1 and 35 read as "1-35".
    /// A null AllowedValues list leaves the last cell empty.
    /// </summary>
    private void AddElement(ElementStandard element) {
      elementsLv.Items.Add(new ListViewItem(new[] {
        element.ToString("seg-index"),
        element.Name,
        element is CompositeElement ? "Comp" : element.Type.ToString(),
        $"{element.minLength}-{element.maxLength}",
        element.NotUsed ? "Not Used" : element.Requirement.ToString(),
        string.Join(", ", element.AllowedValues ?? Enumerable.Empty<string>())
      }));
    } // private void AddElement(element)
  }
}
