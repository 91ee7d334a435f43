/*
 * Builds the labelled nodes of a WinForms tree view for a parsed X12 interchange, one node per
 * segment, with error children, spacers and loop nodes placed under their parents.
 * CreateSegmentNode is called once per segment, in order, and carries state between calls through
 * its ref arguments: the shared counter, the current enrollment node and a pending HL node. The
 * caller must keep those variables alive across the whole interchange. FindCorrectParentNode picks
 * where a loop's node goes, AttachValidationErrors adds error children, and AddSpacerIfNeeded
 * separates envelopes. Once the tree is built, RecursiveLoopsTreeNodeConstruction fills every loop
 * node's text from the segment lines below it.
 */
using DaldeLio;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IxreNix.AuroraWinFormsControlsLibrary
{
	public static class StructureGeneratorHelper
	{
		/// <summary>
		/// Image list index for error nodes; it is private because only this class builds error
		/// nodes, while the two segment indices are internal so other code in the assembly can use
		/// them.
		/// </summary>
		private const int ErrorImageIndex = 29;
		internal const int SegmentImageIndex = 16;
		internal const int SegmentClickedImageIndex = 18;

		/// <summary>
		/// Unknown codes come back unchanged, so "PT" yields "PT", and null falls to the default
		/// and returns null.
		/// </summary>
		public static string TranslateHL03(string HL03)
		{
			switch (HL03)
			{
				case "19":
					return "Provider of Service";
				case "20":
					return "Information Source";
				case "21":
					return "Information Receiver";
				case "22":
					return "Subscriber";
				case "23":
					return "Dependent";
				default:
					return HL03;
			}
		}

		/// <summary>
		/// Call with the previous and the current node before adding the current one; the gap grows
		/// with the envelope level: one spacer between transaction sets, two between groups, three
		/// between interchanges.
		/// </summary>
		public static void AddSpacerIfNeeded(TreeNodeCollection nodes, TreeNode lastNode, TreeNode currentNode)
		{
			// A TreeNode can sit in a tree only once, so every spacer is a node of its own.
			TreeNode transparentSpacer() => new TreeNode(" ")
			{
				Tag = new NodeTagWrapper
				{
					LineNumber = -1,
					Line = "Spacer",
					Lines = new List<string> { "Spacer" },
					NodeTag = "Spacer",
					NodeType = NodeType.Spacer
				},
				NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Italic),
				ForeColor = Color.Gray,
				ImageKey = "Transparent",
				SelectedImageKey = "Transparent"
			};

			// Detect the end of a segment and the start of another.
			if (lastNode != null && lastNode.Text.StartsWith("[SE]") && currentNode != null && currentNode.Text.StartsWith("[ST]"))
				nodes.Add(transparentSpacer());

			// Detect the end of a group and the start of another.
			if (lastNode != null && lastNode.Text.StartsWith("[GE]") && currentNode != null && currentNode.Text.StartsWith("[GS]"))
				nodes.AddRange(new TreeNode[]{transparentSpacer(), transparentSpacer()});
            
			// Detect the end of an interchange and the start of another.
			if (lastNode != null && lastNode.Text.StartsWith("[IEA]") && currentNode != null && currentNode.Text.StartsWith("[ISA]"))
				nodes.AddRange(new TreeNode[]{transparentSpacer(), transparentSpacer(), transparentSpacer()});
		}

		/// <summary>
		/// The walk starts at the parent, so a loop never counts as its own descendant, and a null
		/// currentLoop gives false.
		/// </summary>
		public static bool IsDescendant(LoopStandard currentLoop, LoopStandard potentialAncestor)
		{
			for (LoopStandard loop = currentLoop?.ParentLoop; loop != null; loop = loop.ParentLoop)
			{
				if (loop == potentialAncestor)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds one child per error reported for the segment's line number, and none when there are
		/// no errors; each error node's NodeTag is the segment node's tag, so selecting the error
		/// still reaches the segment.
		/// </summary>
		public static void AttachValidationErrors(TreeNode segmentNode, KeyValuePair<SegmentStandard, Segment> segment, Validator validator)
		{
			foreach (var error in validator.Errors.GetErrorsForLine(segment.Value.LineNumber))
			{
				TreeNode errorNode = new TreeNode(error.ToString())
				{
					ImageIndex = ErrorImageIndex,
					SelectedImageIndex = ErrorImageIndex,
					Tag = new NodeTagWrapper
					{
						LineNumber = segment.Value.LineNumber,
						Line = string.Join(Environment.NewLine, new List<string>
						     {
								 error.ToString(),
							     segment.Value.Line()
						     }),
						Lines = new List<string> { error.ToString(), segment.Value.Line() },
						NodeTag = segmentNode.Tag,
						NodeType = NodeType.Error
					}
				};
				segmentNode.Nodes.Add(errorNode);
			}
		}

		/// <summary>
		/// Always returns a node; the ref arguments are state shared across calls for the same
		/// interchange, so their values from one segment affect the labels and placement of later
		/// ones.
		/// </summary>
		public static TreeNode CreateSegmentNode(Interchange interchange, KeyValuePair<SegmentStandard, Segment> segment,
			ref int claimCounter, ref bool searchForSegment, ref TreeNode enrollmentNode, ref TreeNode hierarchyLevelNode)
		{
			var segmentStandardID = segment.Key.ID;
			// The whole interchange is labelled by the ID (ST01) of its first transaction set. An
			// interchange with no functional groups or transaction sets throws here.
			var transactionType = interchange.FunctionalGroups[0].TransactionSets[0].ST.TransactionSetIdentifierCode;
			TreeNode newNode = null;

			// IDs not listed here, and listed IDs whose transaction-type test fails, leave newNode
			// null and get the plain node built at the end.
			switch (segmentStandardID)
			{
				case "CLM":
					// The counter is incremented before the label is built, so the first claim is
					// labelled "Claim 1".
					claimCounter++;
					newNode = new TreeNode(
						$"[{segmentStandardID}] Claim {claimCounter}, ID = {segment.Value[1]}")
					{
						Tag = new NodeTagWrapper
						{
							LineNumber = segment.Value.LineNumber,
							Line = segment.Value.Line(),
							Lines = new List<string> { segment.Value.Line() },
							NodeTag = segment,
							NodeType = NodeType.Segment
						},
						ImageIndex = SegmentImageIndex,
						SelectedImageIndex = SegmentClickedImageIndex,
						NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
					};
					break;
				case "CLP":
					// CLP shares the CLM counter, so claims and claim payments in one interchange
					// are numbered in one sequence.
					claimCounter++;
					newNode = new TreeNode($"[{segmentStandardID}] Claim Payment {claimCounter}, ID = {segment.Value[1]}")
					{
						Tag = new NodeTagWrapper
						{
							LineNumber = segment.Value.LineNumber,
							Line = segment.Value.Line(),
							Lines = new List<string> { segment.Value.Line() },
							NodeTag = segment,
							NodeType = NodeType.Segment
						},
						ImageIndex = SegmentImageIndex,
						SelectedImageIndex = SegmentClickedImageIndex,
						NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
					};
					break;
				case "INS":
					if (transactionType == "834")
					{
						claimCounter++;
						newNode = new TreeNode($"[INS] Enrollment {claimCounter}")
						{
							Tag = new NodeTagWrapper
							{
								LineNumber = segment.Value.LineNumber,
								Line = segment.Value.Line(),
								Lines = new List<string> { segment.Value.Line() },
								NodeTag = segment,
								NodeType = NodeType.Segment
							},
							ImageIndex = SegmentImageIndex,
							SelectedImageIndex = SegmentClickedImageIndex,
							NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
						};
						// Kept so a later REF 0F segment can rename this node once the subscriber
						// ID is known.
						enrollmentNode = newNode;
					}

					break;
				case "REF":
					if (transactionType == "834" && segment.Value[1] == "0F")
					{
						if (enrollmentNode != null && segment.Value.Elements.Count >= 2)
						{
							// Reuses the current counter, which matches this enrollment's number
							// as long as nothing has incremented it since the INS; for example, it
							// becomes "[INS] Enrollment 3, Subscriber ID = " followed by element
							// 2.
							enrollmentNode.Text =
								$"[INS] Enrollment {claimCounter}, Subscriber ID = {segment.Value[2]}";
						}

						newNode = new TreeNode("[REF] Reference Subscriber ID = " + segment.Value[2])
						{
							Tag = new NodeTagWrapper
							{
								LineNumber = segment.Value.LineNumber,
								Line = segment.Value.Line(),
								Lines = new List<string> { segment.Value.Line() },
								NodeTag = segment,
								NodeType = NodeType.Segment
							},
							ImageIndex = SegmentImageIndex,
							SelectedImageIndex = SegmentClickedImageIndex,
							NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
						};
					}

					break;
				case "ENT":
					if (transactionType == "820")
					{
						// The counter is bumped even though this label does not show it, so the
						// numbering of later claims or enrollments continues past it.
						claimCounter++;
						newNode = new TreeNode($"[ENT] Payment Entity " + segment.Value[1])
						{
							Tag = new NodeTagWrapper
							{
								LineNumber = segment.Value.LineNumber,
								Line = segment.Value.Line(),
								Lines = new List<string> { segment.Value.Line() },
								NodeTag = segment,
								NodeType = NodeType.Segment
							},
							ImageIndex = SegmentImageIndex,
							SelectedImageIndex = SegmentClickedImageIndex,
							NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
						};
					}

					break;
				case "HL":
					if (transactionType == "276" || transactionType == "277" || transactionType == "270" ||
					    transactionType == "271")
					{
						// For example, HL03 "22" gives "[HL] (Subscriber) Hierarchical Level".
						newNode = new TreeNode("[" + segmentStandardID + "] (" + TranslateHL03(segment.Value[3]) +
						                       ") Hierarchical Level")
						{
							Tag = new NodeTagWrapper
							{
								LineNumber = segment.Value.LineNumber,
								Line = segment.Value.Line(),
								Lines = new List<string> { segment.Value.Line() },
								NodeTag = segment,
								NodeType = NodeType.Segment
							},
							ImageIndex = SegmentImageIndex,
							SelectedImageIndex = SegmentClickedImageIndex,
							NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
						};
						// Only these HL levels become the pending parent for the next TRN; the
						// element count check keeps the level test to segments that have an HL03.
						if (segment.Value.Elements.Count > 3 && (segment.Value[3] == "22" ||
						    segment.Value[3] == "23" || segment.Value[3] == "PT"))
						{
							searchForSegment = true;
							hierarchyLevelNode = newNode;
						}
					}

					break;
				case "TRN":
					if (transactionType == "276" || transactionType == "277" || transactionType == "270" ||
					    transactionType == "271")
					{
						newNode = new TreeNode("[TRN] Trace ID = " + segment.Value[2])
						{
							Tag = new NodeTagWrapper
							{
								LineNumber = segment.Value.LineNumber,
								Line = segment.Value.Line(),
								Lines = new List<string> { segment.Value.Line() },
								NodeTag = segment,
								NodeType = NodeType.Segment
							},
							ImageIndex = SegmentImageIndex,
							SelectedImageIndex = SegmentClickedImageIndex,
							NodeFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold)
						};
						if (searchForSegment && hierarchyLevelNode != null)
						{
							// The TRN node is nested under the pending HL node here and is still
							// returned; clearing the flag means only the first TRN after that HL
							// is nested.
							hierarchyLevelNode.Nodes.Add(newNode);
							searchForSegment = false;
						}
					}

					break;
			}

			if (newNode == null)
			{
				// The fallback label uses the standard's segment name, for example "[NM1] "
				// followed by that name, and unlike the special cases it keeps the default font.
				newNode = new TreeNode("[" + segmentStandardID + "] " + segment.Key.Name)
				{
					Tag = new NodeTagWrapper
					{
						LineNumber = segment.Value.LineNumber,
						Line = segment.Value.Line(),
						Lines = new List<string> { segment.Value.Line() },
						NodeTag = segment,
						NodeType = NodeType.Segment
					},
					ImageIndex = SegmentImageIndex,
					SelectedImageIndex = SegmentClickedImageIndex
				};
			}

			return newNode;
		}

		/// <summary>
		/// Climbs the loop's ancestors and returns the node of the nearest one found in the map. A
		/// loop whose parent is null, or a null loop, goes under the transaction node. Example:
		/// loop C under B under A, where only A is mapped, lands under A's node.
		/// </summary>
		public static TreeNode FindCorrectParentNode(LoopStandard currentLoop,
			Dictionary<LoopStandard, TreeNode> loopToNodeMap, TreeNode currentTransactionNode)
		{
			while (currentLoop != null)
			{
				if (currentLoop.ParentLoop == null)
				{
					return currentTransactionNode;
				}

				if (loopToNodeMap.TryGetValue(currentLoop.ParentLoop, out TreeNode parentNode))
				{
					return parentNode;
				}

				currentLoop = currentLoop.ParentLoop;
			}

			return currentTransactionNode;
		}

		/// <summary>
		/// Works bottom-up: children are handled before their parent. A node whose tag is not a
		/// NodeTagWrapper is skipped together with its whole subtree.
		/// </summary>
		public static void RecursiveLoopsTreeNodeConstruction(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Tag is NodeTagWrapper tag)
				{
					if (node.Nodes.Count > 0)
					{
						// This recursion updates the nested loop nodes' own tags; the parent's
						// lines below are gathered separately by CollectLinesFromChildren.
						RecursiveLoopsTreeNodeConstruction(node.Nodes);
					}

					if (tag.NodeType == NodeType.Loop)
					{
						var lines = CollectLinesFromChildren(node.Nodes);
						tag.Line = string.Join(Environment.NewLine, lines);
						tag.Lines = lines;
					}
				}
			}
		}

		/// <summary>
		/// Collects lines depth-first in tree order. A loop node adds its descendants' lines
		/// instead of its own, and a non-loop node adds only its own Line, so children of segment
		/// nodes are never read. Those children include error nodes and a TRN nested under an HL.
		/// Spacers inside a loop add "Spacer".
		/// </summary>
		public static List<string> CollectLinesFromChildren(TreeNodeCollection childNodes)
		{
			List<string> collectedLines = new List<string>();
			foreach (TreeNode node in childNodes)
			{
				if (node.Tag is NodeTagWrapper tag)
				{
					if (tag.NodeType == NodeType.Loop)
					{
						collectedLines.AddRange(CollectLinesFromChildren(node.Nodes));
					}
					else if (!string.IsNullOrEmpty(tag.Line))
					{
						collectedLines.Add(tag.Line);
					}
				}
			}

			return collectedLines;
		}
	}
}
