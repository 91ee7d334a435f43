/*
 * Summarizes a list of parsed interchanges inside a scrolling panel, both as labels and as
 * clipboard text. Setting interchanges turns the data into name/content pairs in _labelsData, then
 * RefreshLabels rebuilds the panel from those pairs and adds a copy button. That order matters
 * because the layout reads only _labelsData. The copy button is recreated on every refresh, since
 * clearing the panel also removes it. Its click handler copies the same pairs as plain text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DaldeLio;

namespace IxreNix.AuroraWinFormsControlsLibrary.FileSummaryControl
{
    public partial class FileSummary : UserControl
    {
        #region Constructor
        public FileSummary()
        {
            InitializeComponent();
        }
        #endregion

        #region Data holders
        private List<Interchange> _interchanges = new List<Interchange>();
        /// <summary>
        /// Only a non-empty list rebuilds the display. Assigning null or an empty list stores the
        /// value but leaves the previous labels, button and clipboard text unchanged.
        /// </summary>
        public List<Interchange> interchanges
        {
            get => _interchanges;
            set
            {
                _interchanges = value;
                if (_interchanges?.Any() == true)
                {
                    GenerateLabels();
                    RefreshLabels();
                }
            }
        }

        /// <summary>
        /// Holds one (name, content) pair per displayed row. A ("", "") pair marks a blank spacer
        /// row.
        /// </summary>
        private List<(string, string)> _labelsData = new List<(string, string)>();
        /// <summary>
        /// Removes any earlier button from its parent, builds a hidden button anchored top-right
        /// and adds it to panel1. The start position matches the resize handler's: for a
        /// 284-pixel-wide panel, 284 - 50 = 234 = 284 - 40 - 10.
        /// </summary>
        private void InitializeCopyButton()
        {
            // Remove existing button
            if (copyBtn != null && copyBtn.Parent != null)
            {
                copyBtn.Parent.Controls.Remove(copyBtn);
            }

            // Create button
            copyBtn = new Button
            {
                Name = "copyBtn",
                Size = new Size(40, 40),
                Location = new Point(panel1.ClientSize.Width - 50, 0),
                BackgroundImageLayout = ImageLayout.Center,
                Visible = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };

            // Load icon
            try
            {
                // The icon is decoded from resource bytes. If decoding fails, an error box is
                // shown and the button is still added, just without an image.
                using (var ms = new System.IO.MemoryStream(Properties.Resources.CopyIcon))
                {
                    copyBtn.BackgroundImage = Image.FromStream(ms);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($@"Error loading CopyIcon: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Add click handler
            copyBtn.Click += copyBtn_Click;

            // Add to panel
            panel1.Controls.Add(copyBtn);

            // Add resize handler
            panel1.Resize -= Panel1_Resize;
            // The handler is removed before it is added, so repeated refreshes leave exactly one
            // subscription.
            panel1.Resize += Panel1_Resize;
        }

        /// <summary>
        /// Keeps the button 10 pixels from the panel's right edge whenever the panel is resized.
        /// </summary>
        private void Panel1_Resize(object sender, EventArgs e)
        {
            if (copyBtn != null)
            {
                copyBtn.Location = new Point(
                    panel1.ClientSize.Width - copyBtn.Width - 10, 0);
            }
        }

        /// <summary>
        /// File name, separators and version come only from the first interchange, and the version
        /// is GS element 8 of its first functional group. Counts and control numbers cover all
        /// interchanges. Each First() call throws if its sequence is empty.
        /// </summary>
        private List<(string, string)> GenerateLabelsData()
        {
            var labels = new List<(string Name, string Content)>();

            // File-level summary
            labels.Add(("File Name: ", interchanges.First().FileName));
            // Adds up the segment counts of every interchange, for example 12 + 30 gives 42.
            labels.Add(("Segments Count: ", interchanges.Sum(s => s.Segments.Count()).ToString()));
            labels.Add(("Separators: ", $"SS {interchanges.First().SS}, ES {interchanges.First().ES}, " +
                                      $"RS {interchanges.First().RS}, CS {interchanges.First().CS}"));
            labels.Add(("Version: ", interchanges.First().FunctionalGroups.First().GS[8]));
            labels.Add(("", "")); // Spacer

            // Interchange-level summary
            var interchangesCount = interchanges.Count();
            labels.Add(("Interchanges Count: ", interchangesCount.ToString()));
            // Lists control numbers in interchange order, separated by ", ".
            labels.Add(("Interchange Control Numbers: ",
                string.Join(", ", interchanges.Select(i => i.ISA.InterchangeControlNumber))));
            labels.Add(("", "")); // Spacer

            // Functional group summary
            var functionalGroupsCount = interchanges.Sum(i => i.FunctionalGroups.Count());
            // Counts functional groups across all interchanges, not per interchange.
            labels.Add(("Functional Groups Count: ", functionalGroupsCount.ToString()));
            labels.Add(("Functional Groups Control Numbers: ",
                string.Join(", ", interchanges.SelectMany(i => i.FunctionalGroups
                    .Select(fg => fg.GS.GroupControlNumber)))));
            labels.Add(("", "")); // Spacer

            // Transaction sets summary
            var transactionSetsCount = interchanges.Sum(i => i.FunctionalGroups.Sum(fg => fg.TransactionSets.Count()));
            // Counts transaction sets across every functional group of every interchange.
            labels.Add(("Transaction sets Count: ", transactionSetsCount.ToString()));
            labels.Add(("Transaction sets Control Numbers: ",
                string.Join(", ", interchanges.SelectMany(i => i.FunctionalGroups
                    .SelectMany(fg => fg.TransactionSets.Select(ts => ts.ST.TransactionSetControlNumber))))));

            return labels;
        }

        private void GenerateLabels()
        {
            _labelsData = GenerateLabelsData();
        }

        /// <summary>
        /// Writes each pair as name followed by content, one pair per line, so spacer pairs become
        /// empty lines.
        /// </summary>
        private void copyBtn_Click(object sender, EventArgs e)
        {
            // Copies the labels shown, which an empty or null interchanges list leaves in place.
            var textToCopy = string.Join(Environment.NewLine, _labelsData.Select(l => $"{l.Item1}{l.Item2}"));
            Clipboard.SetText(textToCopy);
            MessageBox.Show($@"Data copied to clipboard!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Clearing panel1 removes the old copy button along with the labels, so the button must be
        /// rebuilt before anything else is laid out.
        /// </summary>
        private void RefreshLabels()
        {
            panel1.Controls.Clear();
            InitializeCopyButton();

            if (!_labelsData.Any())
            {
                copyBtn.Visible = false;
                return;
            }

            // Layout starts 10 pixels in from the left and top, wraps 10 pixels short of the right
            // edge, and uses one measured line height for every row.
            int currentY = 10;
            int x = 10;
            int maxWidth = panel1.ClientSize.Width - 20;
            var lineHeight = TextRenderer.MeasureText("Sample", SystemFonts.DefaultFont).Height;

            foreach (var item in _labelsData)
            {
                var name = item.Item1;
                var content = item.Item2;

                // Create bold label for name
                var nameSize = TextRenderer.MeasureText(name, new Font(SystemFonts.DefaultFont, FontStyle.Bold));
                // If the bold name would pass maxWidth, it moves to the start of a new line.
                if (x + nameSize.Width > maxWidth)
                {
                    x = 10;
                    currentY += lineHeight;
                }

                var nameLabel = new Label
                {
                    Text = name,
                    Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold),
                    AutoSize = true,
                    Location = new Point(x, currentY)
                };
                panel1.Controls.Add(nameLabel);
                x += nameSize.Width;

                // Process content for comma-wrapping
                var contentParts = content.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Content is split on commas and spaces, dropping empty pieces, and each piece
                // gets its own label so that wrapping happens between pieces. For example, "7, 8"
                // becomes "7" and "8". Commas therefore don't appear on screen, though they stay
                // in the copied text. Spacer content yields no pieces at all.
                foreach (var part in contentParts)
                {
                    var partSize = TextRenderer.MeasureText(part, SystemFonts.DefaultFont);
                    if (x + partSize.Width > maxWidth)
                    {
                        x = 10;
                        currentY += lineHeight;
                    }

                    var contentLabel = new Label
                    {
                        Text = part,
                        Font = SystemFonts.DefaultFont,
                        AutoSize = true,
                        Location = new Point(x, currentY)
                    };
                    panel1.Controls.Add(contentLabel);
                    // Leaves a 5-pixel gap after each content piece.
                    x += partSize.Width + 5; // Add space between parts
                }

                // New line for next label
                x = 10;
                // Every pair starts on a fresh row, with 5 extra pixels between rows.
                currentY += lineHeight + 5;
            }

            // Bring copy button to front and show it
            ShowCopyButton(currentY);
        }

        /// <summary>
        /// BringToFront puts the button above the labels in panel1's z-order, so the labels can't
        /// hide it.
        /// </summary>
        private void ShowCopyButton(int lastLabelY)
        {
            copyBtn.BringToFront();
            copyBtn.Visible = true;
        }
        #endregion
    }
}
