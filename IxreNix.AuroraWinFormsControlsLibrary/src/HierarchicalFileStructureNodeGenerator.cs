/*
 * Builds a WinForms tree of nodes showing one parsed interchange, with its envelopes, loops and
 * segments nested. GenerateTreeView resets the shared static state and passes the validator's loop
 * tree root to GenerateTreeFromSegments. That method walks the root's segments in line-number
 * order. ISA, GS, ST and their trailers open or close nesting levels held in local builder
 * variables. Other segments go to StructureGeneratorHelper, which receives the four static fields
 * by ref and so can carry state from one segment to the next; each segment's loop decides whether
 * it joins the current loop node, opens a new one, or sits under the transaction set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using DaldeLio;

namespace IxreNix.AuroraWinFormsControlsLibrary
{
    public static class HierarchicalFileStructureNodeGenerator
    {
        /// <summary>
        /// Starts at zero each generation; within a run only CreateSegmentNode changes it, through
        /// its ref parameter.
        /// </summary>
        private static int _claimCounter;
        private static bool _searchForSegment;
        /// <summary>
        /// The callers below attach a segment node only when its Parent is still null, which leaves
        /// the helper free to have placed it already.
        /// </summary>
        private static TreeNode _enrollmentNode;
        private static TreeNode _hierarchyLevelNode;

        /// <summary>
        /// The validator must already expose Interchange and FileLoopTreeRoot; the returned root
        /// node is titled with the interchange's file name.
        /// </summary>
        internal static TreeNode GenerateTreeView(Validator validator, bool displayLoops, bool displaySegments, bool displayValidationErrors)
        {
            // These fields are static and passed by ref into node creation, so they carry state
            // between segments; resetting here keeps one generation from leaking into the next.
            // Because the fields are shared, concurrent generations would interfere.
            _claimCounter = 0; // Reset for each tree generation
            _searchForSegment = false;
            _enrollmentNode = null;
            _hierarchyLevelNode = null;

            var interchange = validator.Interchange;
            return GenerateTreeFromSegments(validator.FileLoopTreeRoot.Root, interchange, validator, displayLoops, displaySegments, displayValidationErrors);
        }

        /// <summary>
        /// Segments to walk come from node.AllSegments, while the raw text stored in each tag's
        /// Lines comes from interchange.Segments, so the two are read from different collections.
        /// </summary>
        private static TreeNode GenerateTreeFromSegments(
                                LoopTreeNode node, 
                                Interchange interchange, 
                                Validator validator,
                                bool displayLoops,
                                bool displaySegments,
                                bool displayValidationErrors)
        {
            // The root's tag holds the whole interchange: Lines as a list and Line as the same
            // text joined by newlines, with LineNumber fixed at 1.
            var interchangeNode = new TreeNode(interchange.FileName)
            {
                ImageKey = "859737-201.png",
                SelectedImageKey = "859737-201.png",
                NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold),
                Tag = new NodeTagWrapper
                {
                    LineNumber = 1,
                    Lines = interchange.Segments.OrderBy(seg => seg.LineNumber).Select(s => s.Line()).ToList(),
                    Line = string.Join(Environment.NewLine, interchange.Segments.OrderBy(seg => seg.LineNumber).Select(s => s.Line()).ToList()),
                    NodeTag = interchange,
                    NodeType = NodeType.Interchange
                },
            };
            // Each builder holds the most recently opened node at its level, and each opening
            // segment nulls out the levels beneath it, so later segments cannot attach to a node
            // from an earlier envelope.
            TreeNode interchangeBuilder = null;
            TreeNode functionGroupBuilder = null;
            TreeNode transactionSetBuilder = null;
            TreeNode loopBuilder = null;
            // Together with loopNodes, this decides whether a looped segment continues the current
            // loop node or starts a new one.
            LoopStandard lastLoopCreated = null;
            // Maps each loop definition to the node of its latest instance in the current
            // transaction set; a repeat overwrites the entry, and ISA, GS and ST clear the map.
            var loopNodes = new Dictionary<LoopStandard, TreeNode>();

            // Sorting by line number makes processing follow file order, which the builders depend
            // on: each child goes to whatever node its level's builder holds when that child is
            // reached.
            var segments = node.AllSegments.OrderBy(seg => seg.Value.LineNumber).ToList();

            foreach (var segment in segments)
            {
                // ParentLoop is null for a segment outside any loop, and the default branch uses
                // that to choose where the node goes.
                string segmentID = segment.Key.ID;
                LoopStandard loopStandard = segment.Key.ParentLoop;
                // Every transaction set is labelled with the ID (ST01) of the first transaction set,
                // even when the interchange holds several groups. An interchange with no functional
                // groups or transaction sets throws here.
                string transactionType = interchange.FunctionalGroups[0].TransactionSets[0].ST.TransactionSetIdentifierCode;

                // IDs are matched exactly; any ID other than the six envelope IDs falls to the
                // loop-based default branch.
                switch (segmentID)
                {
                    case "ISA":
                        // Opens a new interchange level under the root; the label shows element 13
                        // of the segment, and the tag carries every line of the interchange, as
                        // the root's does.
                        interchangeBuilder = new TreeNode($"[ISA] Interchange ({segment.Value[13]})")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segment.Value.LineNumber,
                                Line = segment.Value.Line(),
                                NodeTag = segment,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments
                                    .OrderBy(seg => seg.LineNumber)
                                    .Select(s => s.Line()).ToList(),
                            },
                            ImageKey = $@"ISA.png",
                            SelectedImageKey = $@"ISA.png",
                            NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
                        };
                        if (displayValidationErrors)
                            StructureGeneratorHelper.AttachValidationErrors(interchangeBuilder, segment, validator);
                        interchangeNode.Nodes.Add(interchangeBuilder);

                        // Resetting every lower level and the loop map makes a later GS attach
                        // under this interchange rather than reuse anything from a previous
                        // envelope.
                        functionGroupBuilder = null;
                        transactionSetBuilder = null;
                        loopBuilder = null;
                        lastLoopCreated = null;
                        loopNodes.Clear();
                        break;

                    case "GS":
                        functionGroupBuilder = new TreeNode($"[GS] Functional Group ({segment.Value[6]})")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segment.Value.LineNumber,
                                Line = segment.Value.Line(),
                                NodeTag = segment,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments
                                    .OrderBy(seg => seg.LineNumber)
                                    .Skip(segment.Value.LineNumber - 1)
                                    .TakeWhileIncluding(s => s.ID == "GE")
                                    .Select(s => s.Line()).ToList()
                            },
                            ImageKey = $@"GS.png",
                            SelectedImageKey = $@"GS.png",
                            NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
                        };
                        if (displayValidationErrors)
                            StructureGeneratorHelper.AttachValidationErrors(functionGroupBuilder, segment, validator);
                        // The null-conditional add drops the node when no ISA has been seen yet,
                        // for example when a GS opens the segment list.
                        interchangeBuilder?.Nodes.Add(functionGroupBuilder);
                        transactionSetBuilder = null;
                        loopBuilder = null;
                        lastLoopCreated = null;
                        loopNodes.Clear();
                        break;

                    case "ST":
                        // The label combines the shared transactionType with element 2 of this ST.
                        transactionSetBuilder = new TreeNode($"[ST] {transactionType} Transaction Set ({segment.Value[2]})")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segment.Value.LineNumber,
                                Line = segment.Value.Line(),
                                NodeTag = segment,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments
                                    .OrderBy(seg => seg.LineNumber)
                                    .Skip(segment.Value.LineNumber - 1)
                                    .TakeWhileIncluding(s => s.ID == "SE")
                                    .Select(s => s.Line()).ToList()
                            },
                            ImageKey = $@"ST.png",
                            SelectedImageKey = $@"ST.png",
                            NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
                        };
                        if (displayValidationErrors)
                            StructureGeneratorHelper.AttachValidationErrors(transactionSetBuilder, segment, validator);
                        // Only the loop level and the map are cleared; the group and interchange
                        // builders stay, so sibling transaction sets share them.
                        functionGroupBuilder?.Nodes.Add(transactionSetBuilder);
                        loopBuilder = null;
                        lastLoopCreated = null;
                        loopNodes.Clear();
                        break;

                    case "SE":
                        var transactionSetTrailer = new TreeNode($@"Transaction Set Trailer (SE)")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segment.Value.LineNumber,
                                Line = segment.Value.Line(),
                                NodeTag = segment,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments
                                    .OrderByDescending(seg => seg.LineNumber)
                                    .Skip(segments.Count - segment.Value.LineNumber)
                                    .TakeWhileIncluding(s => s.ID == "ST")
                                    .OrderBy(seg => seg.LineNumber)
                                    .Select(s => s.Line()).ToList()
                            },
                            ImageKey = $@"SE.png",
                            SelectedImageKey = $@"SE.png",
                            NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
                        };
                        if (displayValidationErrors)
                            StructureGeneratorHelper.AttachValidationErrors(transactionSetTrailer, segment, validator);
                        // Each trailer attaches inside the level it closes: SE under the
                        // transaction set, GE under the group and IEA under the interchange.
                        // Trailers reset no builders, so a segment after a trailer still lands in
                        // the same level.
                        transactionSetBuilder?.Nodes.Add(transactionSetTrailer);
                        break;

                    case "GE":
                        var groupTrailer = new TreeNode($@"Functional Group Trailer (GE)")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segment.Value.LineNumber,
                                Line = segment.Value.Line(),
                                NodeTag = segment,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments
                                    .OrderBy(seg => seg.LineNumber)
                                    .Skip(segment.Value.LineNumber - 1)
                                    .TakeWhileIncluding(s => s.ID == "GE")
                                    .Select(s => s.Line()).ToList()
                            },
                            ImageKey = $@"GE.png",
                            SelectedImageKey = $@"GE.png",
                            NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
                        };
                        if (displayValidationErrors)
                            StructureGeneratorHelper.AttachValidationErrors(groupTrailer, segment, validator);
                        functionGroupBuilder?.Nodes.Add(groupTrailer);
                        break;

                    case "IEA":
                        var interchangeTrailer = new TreeNode($@"Interchange Control Trailer (IEA)")
                        {
                            Tag = new NodeTagWrapper
                            {
                                LineNumber = segment.Value.LineNumber,
                                Line = segment.Value.Line(),
                                NodeTag = segment,
                                NodeType = NodeType.Segment,
                                Lines = interchange.Segments
                                    .OrderBy(seg => seg.LineNumber)
                                    .Skip(segment.Value.LineNumber - 1)
                                    .TakeWhileIncluding(s => s.ID == "IEA")
                                    .Select(s => s.Line()).ToList()
                            },
                            ImageKey = $@"IEA.png",
                            SelectedImageKey = $@"IEA.png",
                            NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
                        };
                        if (displayValidationErrors)
                            StructureGeneratorHelper.AttachValidationErrors(interchangeTrailer, segment, validator);
                        interchangeBuilder?.Nodes.Add(interchangeTrailer);
                        break;

                    default:
                        // Segments with no parent loop hang directly off the current transaction
                        // set, or are dropped if none is open and the helper did not place them.
                        if (loopStandard == null)
                        {
                            // CreateSegmentNode gets the shared fields by ref and may attach the
                            // node itself, so only a node still without a parent is added here.
                            var segmentNode = StructureGeneratorHelper.CreateSegmentNode(interchange, segment, ref _claimCounter, ref _searchForSegment, ref _enrollmentNode, ref _hierarchyLevelNode);
                            if (displayValidationErrors) StructureGeneratorHelper.AttachValidationErrors(segmentNode, segment, validator);
                            if (segmentNode.Parent == null) transactionSetBuilder?.Nodes.Add(segmentNode);
                        }
                        else if (loopStandard == lastLoopCreated && loopStandard.AllSegments.FirstOrDefault() != segment.Key)
                        {
                            var segmentNode = StructureGeneratorHelper.CreateSegmentNode(interchange, segment, ref _claimCounter, ref _searchForSegment, ref _enrollmentNode, ref _hierarchyLevelNode);
                            if (displayValidationErrors) StructureGeneratorHelper.AttachValidationErrors(segmentNode, segment, validator);
                            if (segmentNode.Parent == null) loopBuilder?.Nodes.Add(segmentNode);
                        }
                        else
                        {
                            var correctParent = StructureGeneratorHelper.FindCorrectParentNode(loopStandard, loopNodes, transactionSetBuilder);
                            // A segment whose loop differs from the last one, or that opens a new
                            // instance of it, starts a new loop node; the parent is chosen from
                            // loops already opened in this transaction set, falling back to the
                            // transaction set node, and if no parent is found the loop node is
                            // built but left unattached.
                            loopBuilder = new TreeNode($"[Loop: {loopStandard.ID}] {segment.Key.Name}")
                            {
                                Tag = new NodeTagWrapper
                                {
                                    LineNumber = segment.Value.LineNumber,
                                    NodeTag = loopStandard,
                                    NodeType = NodeType.Loop
                                },
                                ImageIndex = (int)(Common.FileImageType.Folder_Inactive),
                                SelectedImageIndex = (int)(Common.FileImageType.FolderOpen)
                            };
                            correctParent?.Nodes.Add(loopBuilder);
                            // Registering the node lets loops opened later find it as their
                            // parent, and replacing a previous instance makes children attach to
                            // the latest one.
                            loopNodes[loopStandard] = loopBuilder;
                            // The segment that opened the loop becomes the loop node's first child
                            // unless the helper has already given it a parent.
                            var openingNode = StructureGeneratorHelper.CreateSegmentNode(interchange, segment, ref _claimCounter, ref _searchForSegment, ref _enrollmentNode, ref _hierarchyLevelNode);
                            if (displayValidationErrors) StructureGeneratorHelper.AttachValidationErrors(openingNode, segment, validator);
                            if (openingNode.Parent == null) loopBuilder.Nodes.Add(openingNode);
                            // Recording this loop makes the next non-opening segment of the same
                            // loop take the continuation branch.
                            lastLoopCreated = loopStandard;
                        }
                        break;
                }
            }

            // Runs over the whole finished tree, including every node the switch added, before the
            // root is returned.
            StructureGeneratorHelper.RecursiveLoopsTreeNodeConstruction(interchangeNode.Nodes);
            return interchangeNode;
        }
    }
}
