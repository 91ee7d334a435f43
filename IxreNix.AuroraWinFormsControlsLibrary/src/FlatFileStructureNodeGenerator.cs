/*
 * Builds a Windows Forms TreeView hierarchy for a parsed X12 interchange by walking the loop
 * tree's segments in line-number order. GenerateTreeView clears the two static fields and passes
 * the validator's loop tree root to GenerateFlatTreeFromSegments, which creates one root node for
 * the interchange. Envelope segments (ISA, GS, ST, SE, GE, IEA) are attached directly under that
 * root. Every other segment is placed by its parent loop: a stack of open loop nodes is unwound to
 * an ancestor loop, and a new loop node is pushed when a segment opens a loop instance. Flags
 * decide whether loop nodes, segment nodes, validation errors and spacers appear, and node Tags
 * are mostly NodeTagWrapper objects that carry the raw line text and line number.
 */
using DaldeLio;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace IxreNix.AuroraWinFormsControlsLibrary
{
    /// <summary>
    /// Main logic to generate a TreeView node hierarchy for a parsed X12 interchange.
    /// </summary>
    public static class FlatFileStructureNodeGenerator
    {
        /// <summary>
        /// Incremented by CLM, CLP, INS (in 834 sets) and ENT (in 820 sets), and shown in the first
        /// three labels. One counter serves all of them, so two CLM segments followed by one CLP
        /// give Claim 1, Claim 2 and then Claim Payment 3. Because it is static, every caller
        /// shares it, and it is reset at the start of each build.
        /// </summary>
        private static int _claimCounter = 0;
        /// <summary>
        /// Raised by an HL whose element 3 is 22, 23 or PT in a 270, 271, 276 or 277 set, and
        /// cleared when a TRN is attached under the held HL node. Because it is static, the value
        /// carries over from one segment iteration to the next.
        /// </summary>
        private static bool _searchForSegment = false;
        /// <summary>
        /// Reads the Interchange and FileLoopTreeRoot from the validator, so the validator must
        /// already hold a parsed interchange; the four display flags pass through unchanged.
        /// </summary>
        internal static TreeNode GenerateTreeView(Validator validator, bool displayLoops, bool displaySegments,
            bool displayValidationErrors, bool displaySpacer)
        {
            // Clears the state left by any previous build, so claim numbering starts again at 1
            // and no HL search is pending.
            _claimCounter = 0;
            _searchForSegment = false;
            Interchange interchangeInstance = validator.Interchange;

            // Only the root of FileLoopTreeRoot is passed on; its AllSegments is the sequence that
            // the builder walks.
            return GenerateFlatTreeFromSegments(validator.FileLoopTreeRoot.Root, interchangeInstance,
                validator, displayLoops, displaySegments, displayValidationErrors, displaySpacer);
        }

        /// <summary>
        /// Generates a TreeNode hierarchy based on the parsed Interchange.
        /// </summary>
        /// <returns>The root TreeNode for the interchange.</returns>
        private static TreeNode GenerateFlatTreeFromSegments(LoopTreeNode node, Interchange interchange, Validator validator,
            bool displayLoops, bool displaySegments, bool displayValidationErrors, bool displaySpacer)
        {
            // Checked before any node is built because each segment iteration reads the
            // transaction type from FunctionalGroups[0]; a null or empty list would fail there
            // instead.
            if(interchange.FunctionalGroups == null || !interchange.FunctionalGroups.Any())
            {
                throw new InvalidOperationException("FunctionalGroups is null or empty. Ensure it is initialized properly.");
            }

            // Each pair's Key supplies the segment definition (ID, Name, ParentLoop) and its Value
            // the parsed segment. Ordering by the parsed LineNumber makes the walk follow file
            // order, which the loop-stack placement below relies on.
            var sortedSegments = node.AllSegments.OrderBy(seg => seg.Value.LineNumber).ToList(); // sort segments by line number

            // Repeats the reset done in GenerateTreeView, so this method starts from a zero count
            // and a cleared flag whichever path reached it.
            _claimCounter = 0;
            _searchForSegment = false;

            // The root is labelled with the file name. Its Tag holds the text of every interchange
            // segment in line order, both as a list and joined with newlines, and its LineNumber
            // is fixed at 1.
            var interchangeNode = new TreeNode(interchange.FileName + "   ")
            {
                ImageKey = "859737-201.png",
                SelectedImageKey = "859737-201.png",
                NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold),
                Tag = new NodeTagWrapper
                {
                    LineNumber = 1,
                    Lines = interchange.Segments.OrderBy(seg => seg.LineNumber).Select(s => s.Line()).ToList(),
                    Line = string.Join(Environment.NewLine, interchange.Segments.OrderBy(seg => seg.LineNumber).Select(s => s.Line()).ToList()),
                    NodeTag = interchange,
                    NodeType = NodeType.Interchange
                }
            };

            // Stack of open ancestor nodes used for loop placement. The interchange node sits at
            // the bottom and is never popped, because unwinding stops at one element.
            Stack<TreeNode> nodeStack = new Stack<TreeNode>();
            nodeStack.Push(interchangeNode);

            // lastNode receives later segments of the current loop instance: it is either the
            // newest loop node or, when loops are hidden, the parent node.
            TreeNode lastNode = null;
            // lastLoop holds the loop definition of the segment that last took the new-loop path;
            // comparing against it separates a continuing loop instance from a new one.
            LoopStandard lastLoop = null;

            // Iterate ordered segments
            foreach (var segmentKvp in sortedSegments)
            {
                string id = segmentKvp.Key.ID;
                // A null ParentLoop marks a segment that belongs to no loop; the default case
                // handles that case first.
                LoopStandard parentLoop = segmentKvp.Key.ParentLoop;
                // The first transaction set's ID (ST01) is used for every segment, so a file whose
                // sets carry different IDs is labelled by the first one.
                string transactionType = interchange.FunctionalGroups[0].TransactionSets[0].ST.TransactionSetIdentifierCode;
                // These three are declared inside the loop, so all of them start as null for each
                // segment. If typeNode is still null after the special cases, the generic label
                // further down is used.
                TreeNode typeNode = null;
                TreeNode enrollmentNode = null;
                TreeNode hierarchyLevelNode = null;

                // ISA, GS and ST are added to the root and reset loop tracking. SE, GE and IEA are
                // added to the root without a reset. All other IDs go through loop placement.
                switch (id)
                {
                    case "ISA":
                        // The label uses element 13 of the ISA, and Lines holds the whole
                        // interchange in line order, the same as the root node.
                        typeNode = new TreeNode("[ISA] Interchange (" + segmentKvp.Value[13] + ")")
                        {
                            ImageKey = "ISA.png",
                            SelectedImageKey = "ISA.png",
                            NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold),
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segmentKvp.Value.LineNumber,
                                Line = segmentKvp.Value.Line(),
                                NodeTag = segmentKvp,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments.OrderBy(seg => seg.LineNumber).Select(s => s.Line()).ToList()
                            }
                        };
                        // Spacers are considered only before ISA, GS and ST nodes. The root's
                        // current last child is passed so the helper can compare it with the new
                        // node.
                        if(displaySpacer) StructureGeneratorHelper.AddSpacerIfNeeded(interchangeNode.Nodes, interchangeNode.Nodes.Cast<TreeNode>().LastOrDefault(), typeNode);
                        interchangeNode.Nodes.Add(typeNode);

                        // After ISA, we reset
                        lastNode = null;
                        lastLoop = null;
                        // Clearing the stack back to the root stops loops in this envelope from
                        // nesting under loop nodes left open by the previous one.
                        nodeStack.Clear();
                        nodeStack.Push(interchangeNode);
                        break;
                    case "GS":
                        typeNode = new TreeNode("[GS] Functional Group (" + segmentKvp.Value[6] + ")")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segmentKvp.Value.LineNumber,
                                Line = segmentKvp.Value.Line(),
                                NodeTag = segmentKvp,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments.OrderBy(seg => seg.LineNumber).Skip(segmentKvp.Value.LineNumber - 1)
                                    .TakeWhileIncluding(s => s.ID == "GE").Select(s => s.Line()).ToList()
                            },
                            ImageKey = "GS.png",
                            SelectedImageKey = "GS.png",
                            NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                        };
                        if(displaySpacer) StructureGeneratorHelper.AddSpacerIfNeeded(interchangeNode.Nodes, interchangeNode.Nodes.Cast<TreeNode>().LastOrDefault(), typeNode);
                        interchangeNode.Nodes.Add(typeNode);

                        // reset
                        lastNode = null;
                        lastLoop = null;
                        nodeStack.Clear();
                        nodeStack.Push(interchangeNode);
                        break;
                    case "ST":
                        // The label combines transactionType, which comes from the first set's ST,
                        // with element 2 of this ST. Lines is gathered like GS but with an SE
                        // test.
                        typeNode = new TreeNode("[ST] " + transactionType + " Transaction Set (" + segmentKvp.Value[2] + ")")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segmentKvp.Value.LineNumber,
                                Line = segmentKvp.Value.Line(),
                                NodeTag = segmentKvp,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments.OrderBy(seg => seg.LineNumber).Skip(segmentKvp.Value.LineNumber - 1)
                                    .TakeWhileIncluding(s => s.ID == "SE").Select(s => s.Line()).ToList()
                            },
                            ImageKey = "ST.png",
                            SelectedImageKey = "ST.png",
                            NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                        };
                        if(displaySpacer) StructureGeneratorHelper.AddSpacerIfNeeded(interchangeNode.Nodes, interchangeNode.Nodes.Cast<TreeNode>().LastOrDefault(), typeNode);
                        interchangeNode.Nodes.Add(typeNode);

                        //reset
                        lastNode = null;
                        lastLoop = null;
                        nodeStack.Clear();
                        nodeStack.Push(interchangeNode);
                        break;
                    case "SE":
                        typeNode = new TreeNode("[SE] Transaction Set Trailer (" + segmentKvp.Value[2] + ")")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segmentKvp.Value.LineNumber,
                                Line = segmentKvp.Value.Line(),
                                NodeTag = segmentKvp,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments.OrderByDescending(seg => seg.LineNumber).Skip(sortedSegments.Count() - segmentKvp.Value.LineNumber).TakeWhileIncluding(s => s.ID == "ST").OrderBy(seg => seg.LineNumber).Select(s => s.Line()).ToList()
                            },
                            ImageKey = "SE.png",
                            SelectedImageKey = "SE.png",
                            NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                        };

                        // Trailers go to the root without a spacer and without clearing the stack,
                        // lastNode or lastLoop.
                        interchangeNode.Nodes.Add(typeNode);
                        break;
                    case "GE":
                        // Lines is taken forward from this GE's own position, using the same skip
                        // rule as GS.
                        typeNode = new TreeNode("[GE] Functional Group Trailer (" + segmentKvp.Value[2] + ")")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segmentKvp.Value.LineNumber,
                                Line = segmentKvp.Value.Line(),
                                NodeTag = segmentKvp,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments.OrderBy(seg => seg.LineNumber).Skip(segmentKvp.Value.LineNumber - 1)
                                    .TakeWhileIncluding(s => s.ID == "GE").Select(s => s.Line()).ToList()
                            },
                            ImageKey = "GE.png",
                            SelectedImageKey = "GE.png",
                            NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                        };

                        interchangeNode.Nodes.Add(typeNode);
                        break;
                    case "IEA":
                        // Lines is taken forward from this IEA's own position, using the same skip
                        // rule and an IEA test.
                        typeNode = new TreeNode("[IEA] Interchange Control Trailer (" + segmentKvp.Value[2] + ")")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segmentKvp.Value.LineNumber,
                                Line = segmentKvp.Value.Line(),
                                NodeTag = segmentKvp,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments.OrderBy(seg => seg.LineNumber).Skip(segmentKvp.Value.LineNumber - 1)
                                    .TakeWhileIncluding(s => s.ID == "IEA").Select(s => s.Line()).ToList()
                            },
                            ImageKey = "IEA.png",
                            SelectedImageKey = "IEA.png",
                            NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                        };

                        interchangeNode.Nodes.Add(typeNode);
                        break;
                    default:
                        // A segment outside any loop becomes a direct child of the root, or is
                        // left out when segments are hidden. lastNode and lastLoop keep their
                        // values.
                        if (parentLoop == null) // If there is no loop, add it directly to the interchange node
                        {
                            if (displaySegments)
                            {
                                typeNode = new TreeNode($"[{id}] {segmentKvp.Key.Name}")
                                {
                                    Tag = new NodeTagWrapper
                                    {
                                        LineNumber = segmentKvp.Value.LineNumber,
                                        Line = segmentKvp.Value.Line(),
                                        Lines = new List<string> { segmentKvp.Value.Line() },
                                        NodeTag = segmentKvp,
                                        NodeType = NodeType.Segment
                                    },
                                    ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                    SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex
                                };
                                if (displayValidationErrors)
                                {
                                    StructureGeneratorHelper.AttachValidationErrors(typeNode, segmentKvp, validator);
                                }
                                interchangeNode.Nodes.Add(typeNode);
                            }
                        }
                        else if (parentLoop == lastLoop && parentLoop.AllSegments.FirstOrDefault() != segmentKvp.Key) // If the loop is the same as the last one and the segment does not open a new instance of it, add it to the last node
                        {
                            // Reached when the segment's loop equals lastLoop and the segment is
                            // not the loop's first defined segment. A repeat of that first segment
                            // goes to the else branch instead and opens a new instance of the
                            // loop.
                            if (displaySegments)
                            {
                                // lastNode and lastLoop are set together on the new-loop path and
                                // cleared together at ISA, GS and ST, so this check guards the
                                // case where no loop has been opened since the last reset.
                                if (lastNode != null)
                                {
                                    typeNode = new TreeNode($"[{id}] {segmentKvp.Key.Name}")
                                    {
                                        Tag = new NodeTagWrapper
                                        {
                                            LineNumber = segmentKvp.Value.LineNumber,
                                            Line = segmentKvp.Value.Line(),
                                            Lines = new List<string> { segmentKvp.Value.Line() },
                                            NodeTag = segmentKvp,
                                            NodeType = NodeType.Segment
                                        },
                                        ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                        SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex
                                    };
                                    if (displayValidationErrors)
                                    {
                                        StructureGeneratorHelper.AttachValidationErrors(typeNode, segmentKvp, validator);
                                    }
                                    lastNode.Nodes.Add(typeNode);
                                }
                            }
                        }
                        else // If the loop is different, create a new node (when loops are shown) and do hirerarchical linking
                        {
                            // Reverse to top level
                            while (nodeStack.Count > 1)
                            {
                                // A stacked node counts as a loop ancestor only if its Tag is a
                                // NodeTagWrapper holding a LoopStandard. The root's Tag holds the
                                // Interchange, so the root yields null.
                                LoopStandard potentialParent = nodeStack.Peek().Tag is NodeTagWrapper wrapper ? wrapper.NodeTag as LoopStandard : null;
                                // Unwinding stops at the innermost open loop that
                                // StructureGeneratorHelper.IsDescendant accepts for parentLoop.
                                // With a stack of root, A, B and a segment whose loop is accepted
                                // for A but not for B, B is popped and A stays. If no node
                                // qualifies, the stack unwinds down to the root.
                                if (potentialParent != null && StructureGeneratorHelper.IsDescendant(parentLoop, potentialParent))
                                    break;
                                nodeStack.Pop();
                            }

                            // The new loop node attaches here; when loops are hidden, the loop's
                            // segments attach here directly.
                            TreeNode parentNode = nodeStack.Peek();
                            // The segment that opens the loop gives the loop node its text. With loops
                            // hidden, the loop's segments go straight under the parent node instead.
                            lastNode = !displayLoops ? parentNode : new TreeNode($"[Loop: {parentLoop.ID}] {segmentKvp.Key.Name}")
                            {
                                Tag = new NodeTagWrapper
                                {
                                    LineNumber = segmentKvp.Value.LineNumber,
                                    NodeTag = parentLoop,
                                    NodeType = NodeType.Loop
                                },
                                ImageIndex = (int)Common.FileImageType.Folder_Inactive,
                                SelectedImageIndex = (int)Common.FileImageType.FolderOpen
                            };
                            // A loop node is attached and pushed only when loops are shown. With
                            // loops hidden nothing is ever pushed, so parentNode is always the
                            // root.
                            if (displayLoops)
                            {
                                parentNode.Nodes.Add(lastNode);
                                nodeStack.Push(lastNode);
                            }

                            // With segments hidden, the loop node is still created but stays empty
                            // here, and the claim counter does not advance.
                            if (displaySegments)
                            {
                                //HARD CODE special logic for certain segments and loops
                                switch (id)
                                {
                                    // The counter is incremented before use, so the first claim is
                                    // numbered 1, and element 1 supplies the ID shown in the
                                    // label.
                                    case "CLM":
                                        _claimCounter++;
                                        typeNode = new TreeNode($"[{id}] Claim {_claimCounter}, ID = {segmentKvp.Value[1]}")
                                        {
                                            Tag = new NodeTagWrapper
                                            {
                                                LineNumber = segmentKvp.Value.LineNumber,
                                                Line = segmentKvp.Value.Line(),
                                                Lines = new List<string> { segmentKvp.Value.Line() },
                                                NodeTag = segmentKvp,
                                                NodeType = NodeType.Segment
                                            },
                                            ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                            SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex,
                                            NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                                        };
                                        break;
                                    case "CLP":
                                        _claimCounter++;
                                        typeNode = new TreeNode($"[{id}] Claim Payment {_claimCounter}, ID = {segmentKvp.Value[1]}")
                                        {
                                            Tag = new NodeTagWrapper
                                            {
                                                LineNumber = segmentKvp.Value.LineNumber,
                                                Line = segmentKvp.Value.Line(),
                                                Lines = new List<string> { segmentKvp.Value.Line() },
                                                NodeTag = segmentKvp,
                                                NodeType = NodeType.Segment
                                            },
                                            ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                            SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex,
                                            NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                                        };
                                        break;
                                    // Outside an 834 set, typeNode stays null and the INS segment
                                    // gets the generic label.
                                    case "INS":
                                        if (transactionType == "834")
                                        {
                                            _claimCounter++;
                                            typeNode = new TreeNode($"[INS] Enrollment {_claimCounter}")
                                            {
                                                Tag = new NodeTagWrapper
                                                {
                                                    LineNumber = segmentKvp.Value.LineNumber,
                                                    Line = segmentKvp.Value.Line(),
                                                    Lines = new List<string> { segmentKvp.Value.Line() },
                                                    NodeTag = segmentKvp,
                                                    NodeType = NodeType.Segment
                                                },
                                                ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                                SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex,
                                                NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                                            };
                                            enrollmentNode = typeNode;
                                        }
                                        break;
                                    case "REF":
                                        // Only a REF whose element 1 equals "0F" in an 834 set
                                        // gets the subscriber label; every other REF falls through
                                        // to the generic label.
                                        if (transactionType == "834" && segmentKvp.Value[1] == "0F")
                                        {
                                            // The enrollment text is rewritten only when an
                                            // enrollment node is held and the segment has at least
                                            // two elements.
                                            if (enrollmentNode != null && segmentKvp.Value.Elements.Count >= 2)
                                            {
                                                enrollmentNode.Text = $"[INS] Enrollment {_claimCounter}, Subscriber ID = {segmentKvp.Value[2]}";
                                                enrollmentNode.Tag = segmentKvp;
                                            }
                                            typeNode = new TreeNode("[REF] Reference Subscriber ID = " + segmentKvp.Value[2])
                                            {
                                                Tag = new NodeTagWrapper
                                                {
                                                    LineNumber = segmentKvp.Value.LineNumber,
                                                    Line = segmentKvp.Value.Line(),
                                                    Lines = new List<string> { segmentKvp.Value.Line() },
                                                    NodeTag = segmentKvp,
                                                    NodeType = NodeType.Segment
                                                },
                                                ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                                SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex,
                                                NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                                            };
                                        }
                                        break;
                                    case "ENT":
                                        // Applies only in an 820 set. The counter still advances
                                        // here, although the label shows element 1 rather than the
                                        // count.
                                        if (transactionType == "820")
                                        {
                                            _claimCounter++;
                                            typeNode = new TreeNode($"[ENT] Payment Entity {segmentKvp.Value[1]}")
                                            {
                                                Tag = new NodeTagWrapper
                                                {
                                                    LineNumber = segmentKvp.Value.LineNumber,
                                                    Line = segmentKvp.Value.Line(),
                                                    Lines = new List<string> { segmentKvp.Value.Line() },
                                                    NodeTag = segmentKvp,
                                                    NodeType = NodeType.Segment
                                                },
                                                ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                                SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex,
                                                NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                                            };
                                        }
                                        break;
                                    case "HL":
                                        // HL and TRN segments get special labels only in 270, 271,
                                        // 276 and 277 sets; in other sets they take the generic
                                        // label.
                                        if (transactionType == "276" || transactionType == "277" || transactionType == "270" || transactionType == "271")
                                        {
                                            // The bracketed middle part of the label is the result
                                            // of StructureGeneratorHelper.TranslateHL03 applied to
                                            // element 3.
                                            typeNode = new TreeNode($"[HL] ({StructureGeneratorHelper.TranslateHL03(segmentKvp.Value[3])}) Hierarchical Level")
                                            {
                                                Tag = new NodeTagWrapper
                                                {
                                                    LineNumber = segmentKvp.Value.LineNumber,
                                                    Line = segmentKvp.Value.Line(),
                                                    Lines = new List<string> { segmentKvp.Value.Line() },
                                                    NodeTag = segmentKvp,
                                                    NodeType = NodeType.Segment
                                                },
                                                ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                                SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex,
                                                NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                                            };

                                            // For level codes 22, 23 or PT, the static flag is
                                            // raised and this node is held, so that a TRN can be
                                            // attached under it.
                                            if (segmentKvp.Value.Elements.Count > 3 && (segmentKvp.Value[3] == "22" || segmentKvp.Value[3] == "23" || segmentKvp.Value[3] == "PT"))
                                            {
                                                _searchForSegment = true;

                                                hierarchyLevelNode = typeNode; // Save this so that we can add the next node to it without affecting lastNode
                                            }
                                        }
                                        break;
                                    case "TRN":
                                        if (transactionType == "276" || transactionType == "277" || transactionType == "270" || transactionType == "271")
                                        {
                                            typeNode = new TreeNode($"[TRN] Trace ID = {segmentKvp.Value[2]}")
                                            {
                                                Tag = new NodeTagWrapper
                                                {
                                                    LineNumber = segmentKvp.Value.LineNumber,
                                                    Line = segmentKvp.Value.Line(),
                                                    Lines = new List<string> { segmentKvp.Value.Line() },
                                                    NodeTag = segmentKvp,
                                                    NodeType = NodeType.Segment
                                                },
                                                ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                                SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex,
                                                NodeFont = new System.Drawing.Font(SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
                                            };

                                            // The TRN goes under the held HL node only while the
                                            // flag is set and an HL node is held; attaching it
                                            // clears the flag.
                                            if (_searchForSegment && hierarchyLevelNode != null)
                                            {
                                                hierarchyLevelNode.Nodes.Add(typeNode);
                                                _searchForSegment = false;
                                            }
                                        }
                                        break;
                                }

                                // Builds the generic label for any segment that no special case
                                // labelled, including special IDs whose transaction-type or
                                // element checks failed.
                                if (typeNode == null)
                                {
                                    typeNode = new TreeNode($"[{id}] {segmentKvp.Key.Name}")
                                    {
                                        Tag = new NodeTagWrapper
                                        {
                                            LineNumber = segmentKvp.Value.LineNumber,
                                            Line = segmentKvp.Value.Line(),
                                            Lines = new List<string> { segmentKvp.Value.Line() },
                                            NodeTag = segmentKvp,
                                            NodeType = NodeType.Segment
                                        },
                                        ImageIndex = StructureGeneratorHelper.SegmentImageIndex,
                                        SelectedImageIndex = StructureGeneratorHelper.SegmentClickedImageIndex
                                    };
                                }

                                // Validation errors are attached to whichever node was chosen,
                                // whether it has a special or a generic label.
                                if (displayValidationErrors)
                                {
                                    StructureGeneratorHelper.AttachValidationErrors(typeNode, segmentKvp, validator);
                                }
                                // lastNode was assigned just above, either to the new loop node
                                // or, with loops hidden, to the parent node.
                                lastNode.Nodes.Add(typeNode);
                            }

                            // Updated only on this path, so the segments that follow in the same
                            // loop instance go to the new loop node, or to the parent node with loops hidden.
                            lastLoop = parentLoop;
                        }
                        break;
                }
            }

            // Runs once over the finished top-level nodes, before the root is returned.
            StructureGeneratorHelper.RecursiveLoopsTreeNodeConstruction(interchangeNode.Nodes);

            return interchangeNode;
        }
    }
}
