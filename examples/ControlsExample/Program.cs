/*
 * Builds an 837 interchange in memory, validates it and wires five controls into one window. Data
 * flows from Build to the validator and then to the navigator, which drives the information panel
 * and errors grid it was given. The grid and navigator are linked both ways by line number, and a
 * status strip echoes the selected line. Sizes and data are applied in the form's Load handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DaldeLio;
using DaldeLio.CommonSegments;
using IxreNix.AuroraWinFormsControlsLibrary;
using IxreNix.AuroraWinFormsControlsLibrary.FileSummaryControl;
using IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl;
using IxreNix.Deidentifier;

// One window with the five controls: the navigator of an 837P with two claims (built in code and
// validated; the second claim's total is not the sum of its lines, so an error shows), its information
// panel and errors grid, the file summary and the rule editor with the first rule of the seed file.
static class Program
{
    /// <summary>
    /// Each array holds one segment, with element 0 as its ID. Build numbers them 1 to 29 in this
    /// order. SE's 25 equals the count of segments from ST to SE inclusive.
    /// </summary>
    static readonly string[][] Segments =
    {
        new[] { "ISA", "00", "          ", "00", "          ", "ZZ", "SUBMITTER      ", "ZZ", "RECEIVER       ", "240101", "1200", "^", "00501", "000000001", "0", "T", ":" },
        new[] { "GS", "HC", "SUBMITTER", "RECEIVER", "20240101", "1200", "1", "X", "005010X222A1" },
        new[] { "ST", "837", "0001", "005010X222A1" },
        new[] { "BHT", "0019", "00", "0123", "20240101", "1200", "CH" },
        new[] { "NM1", "41", "2", "SUBMITTER CLINIC", "", "", "", "", "46", "TGJ23" },
        new[] { "PER", "IC", "JERRY", "TE", "3055552222" },
        new[] { "NM1", "40", "2", "RECEIVER PAYER", "", "", "", "", "46", "66783JJT" },
        new[] { "HL", "1", "", "20", "1" },
        new[] { "NM1", "85", "2", "BILLING PROVIDER", "", "", "", "", "XX", "1234567893" },
        new[] { "N3", "123 MAIN ST" },
        new[] { "N4", "CENTERVILLE", "PA", "19103" },
        new[] { "REF", "EI", "123456789" },
        new[] { "HL", "2", "1", "22", "0" },
        new[] { "SBR", "P", "18", "", "", "", "", "", "", "CI" },
        new[] { "NM1", "IL", "1", "DOE", "JOHN", "", "", "", "MI", "123456789" },
        new[] { "NM1", "PR", "2", "PAYER NAME", "", "", "", "", "PI", "12345" },
        new[] { "CLM", "CLAIM1", "100", "", "", "11:B:1", "Y", "A", "Y", "Y" },
        new[] { "HI", "ABK:I10" },
        new[] { "LX", "1" },
        new[] { "SV1", "HC:99213", "100", "UN", "1", "", "", "1" },
        new[] { "DTP", "472", "D8", "20240101" },
        new[] { "CLM", "CLAIM2", "60", "", "", "11:B:1", "Y", "A", "Y", "Y" },
        new[] { "HI", "ABK:I10" },
        new[] { "LX", "1" },
        new[] { "SV1", "HC:99213", "50", "UN", "1", "", "", "1" },
        new[] { "DTP", "472", "D8", "20240101" },
        new[] { "SE", "25", "0001" },
        new[] { "GE", "1", "1" },
        new[] { "IEA", "1", "000000001" },
    };

    /// <summary>
    /// WinForms requires the UI thread to run in a single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main()
    {
        var interchange = Build("two-claims.837");
        var validator = Validator.GetValidator(interchange);
        // Validation runs once, before any control receives the validator.
        validator.ValidateInterchange();

        var navigator = new FileNavigatorTreeView { NavigationStyle = NavigatorType.Flat, Dock = DockStyle.Fill };
        var information = new InformationPanel { Dock = DockStyle.Fill };
        var errors = new ErrorsDataGridViewPanel { Dock = DockStyle.Bottom, Height = 200 };
        var summary = new FileSummary { Dock = DockStyle.Fill };
        var ruleEditor = new DeIdentifierSegmentRuleControl { Dock = DockStyle.Fill };
        var status = new StatusStrip();
        var lineLabel = new ToolStripStatusLabel("Select a node");
        status.Items.Add(lineLabel);

        // Both panels are handed over before the navigator gets its validator.
        navigator.InformationPanel = information;
        navigator.ErrorsDataGridViewPanel = errors;
        navigator.OnNodeChangeGetLineNumber += line => lineLabel.Text = "Line " + line;
        // Null lines are ignored. Any other line moves the navigator to its node, the reverse of
        // the event above.
        errors.CurrentLineNumberChanged += (s, line) => { if (line.HasValue) navigator.GoToNodeAtLine(line.Value); };

        var right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        right.Panel1.Controls.Add(summary);
        right.Panel2.Controls.Add(ruleEditor);
        var middle = new SplitContainer { Dock = DockStyle.Fill };
        middle.Panel1.Controls.Add(information);
        middle.Panel2.Controls.Add(right);
        var main = new SplitContainer { Dock = DockStyle.Fill };
        main.Panel1.Controls.Add(navigator);
        main.Panel2.Controls.Add(middle);

        var form = new Form { Text = "Controls example", Width = 1260, Height = 980, StartPosition = FormStartPosition.CenterScreen };
        form.Controls.Add(main);
        // WinForms docks the last-added control first, so the status strip takes the bottom edge,
        // errors sits above it and main fills what remains.
        form.Controls.Add(errors);
        form.Controls.Add(status);
        // Runs once the form exists and is sized, so the splitter distances apply against the real
        // sizes of the docked containers. The data is handed over after layout.
        form.Load += (s, e) =>
        {
            main.SplitterDistance = 340;
            middle.SplitterDistance = 380;
            right.SplitterDistance = 300;
            navigator.validator = validator;
            summary.interchanges = new List<Interchange> { interchange };
            ruleEditor.SegmentRule = DefaultSeedProvider.LoadDefaultRules().First();
        };
        Application.Run(form);
    }

    /// <summary>
    /// Joins the segments into one interchange the way the library's handler does for a parsed file.
    /// </summary>
    static Interchange Build(string fileName)
    {
        var interchange = new Interchange(1, ('^', '*', ':', '~'), fileName);
        FunctionalGroup group = null;
        TransactionSet set = null;
        // Lines are 1-based because line is incremented before use, so ISA gets 1 and IEA gets 29.
        // The offset is the character position where each segment starts.
        int line = 0, offset = 0;
        foreach (var e in Segments)
        {
            line++;
            switch (e[0])
            {
                case "ISA":
                    interchange.ISA = new ISA_Segment(e, line, offset, interchange, null, null, null);
                    break;
                case "GS":
                    group = new FunctionalGroup(interchange, new GS_Segment(e, line, offset, interchange, null, null, null));
                    interchange.FunctionalGroups.Add(group);
                    // From "005010X222A1", Substring(2, 4) gives "5010", Substring(7, 3) gives
                    // "222" and Substring(10) gives "A1".
                    group.X12VersionString = e[8];
                    group.VersionNumber = e[8].Substring(2, 4);
                    group.TransactionType = e[8].Substring(7, 3);
                    group.Addendum = e[8].Substring(10);
                    break;
                case "GE":
                    group.GE = new GE_Segment(e, line, offset, interchange, group, null, null);
                    break;
                case "IEA":
                    interchange.IEA = new IEA_Segment(e, line, offset, interchange, null, null, null);
                    break;
                default:
                    // ST opens a new set. Every segment from ST through SE is then appended to the
                    // current set, and SE also becomes its trailer.
                    if (e[0] == "ST")
                    {
                        set = new TransactionSet();
                        group.TransactionSets.Add(set);
                        set.ST = new ST_Segment(e, line, offset, interchange, group, set, null);
                    }
                    set.Segments.Add(new Segment(e, line, offset, interchange, group, set, null));
                    if (e[0] == "SE")
                        set.SE = new SE_Segment(e, line, offset, interchange, group, set, null);
                    break;
            }
            // Adds the segment joined by '*' plus one terminator character.
            // "ST*837*0001*005010X222A1" is 24 characters, so the next segment starts 25 further
            // on.
            offset += string.Join("*", e).Length + 1;
        }
        return interchange;
    }
}
