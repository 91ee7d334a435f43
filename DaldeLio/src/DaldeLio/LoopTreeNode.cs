using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeLio
{
    public class LoopTreeNode
    {
        /// <summary>
        /// Gets or sets the data held by this node, which is an instance of the Class Loop.
        /// </summary>
        public IEdiContainer Data { get; set; }
        /// <summary>
        /// Gets or sets the children of this root in the form of LoopTreeNodes.
        /// </summary>
        public List<LoopTreeNode> Children { get; set; }
        /// <summary>
        /// Gets or sets the parent of the root in the form of a LoopTreeNode.
        /// </summary>
        public LoopTreeNode Parent { get; set; }
        /// <summary>
        /// Gets the line number in the document where this loop occurs.
        /// </summary>
        public int LineNumber => TopLevelSegments.First().Value.LineNumber;
        /// <summary>
        /// Gets or sets the root of the tree.
        /// </summary>
        public LoopTreeRoot Root { get; set; }
        /// <summary>
        /// Gets or sets the first segment in a loop, equal to the identifier segment for flat files.
        /// </summary>
        public List<KeyValuePair<SegmentStandard, Segment>> TopLevelSegments { get; set; }
        private List<KeyValuePair<SegmentStandard, Segment>> _AllSegments;
        /// <summary>
        /// Gets all segments in this loop and in all children loops.
        /// </summary>
        public List<KeyValuePair<SegmentStandard, Segment>> AllSegments { get {
                // Rebuilt on every read with no caching. Each level recurses into its children, so
                // the cost grows with the depth and size of the tree.
                _AllSegments = new List<KeyValuePair<SegmentStandard, Segment>>();
                _AllSegments.AddRange(TopLevelSegments);
                foreach (var child in Children.Where(c => c.AllSegments != null && c.AllSegments.Any()))
                {
                    _AllSegments.AddRange(child.AllSegments);
                }
                // Sorted by line number so that segments taken from children fall back into
                // document order.
                return _AllSegments.OrderBy(s => s.Value.LineNumber).ToList();
            } }
        /// <summary>
        /// Initializes a new instance of the <see cref="LoopTreeNode"/> class.
        /// </summary>
        public LoopTreeNode(IEdiContainer data, LoopTreeNode parent, LoopTreeRoot Root)
        {
            Data = data;
            Children = new List<LoopTreeNode>();
            TopLevelSegments = new List<KeyValuePair<SegmentStandard, Segment>>();
            Parent = parent;
            this.Root = Root;
        }
        /// <summary>
        /// This is most simple way to build your tree. Data and Parent are passed to
        /// this method to create a new Node and then it is added to the Parent.Children list.
        /// </summary>
        /// <param name="data">The Class Loop to be added to this object's data</param>
        /// <returns>LoopTreeNode</returns>
        public LoopTreeNode AddChild(IEdiContainer data)
        {
            var child = new LoopTreeNode(data, this, this.Root);
            Children.Add(child);
            return child;
        }
        /// <summary>
        /// Add a LoopTreeNode child to this Node.
        /// </summary>
        /// <param name="child">LoopTreeNode to add</param>
        public LoopTreeNode AddChild(LoopTreeNode child)
        {
            Children.Add(child);
            return child;
        }
        /// <summary>
        /// Add a list of Child Loops. Attatches them all to this LoopTreeNode (as children)
        /// </summary>
        public void AddChildren(IEnumerable<LoopStandard> childrenData)
        {
            foreach (var childData in childrenData)
            {
                var child = new LoopTreeNode(childData, this, this.Root);
                Children.Add(child);

                if (childData.AllTopLevelLoops != null)
                {
                    child.AddChildren(childData.AllTopLevelLoops);
                }
            }
        }

        /// <summary>
        /// Returns one (segment, value) pair per value found in every segment matching the
        /// element's parent segment.
        /// </summary>
        public List<KeyValuePair<Segment, string>> GetElementsWithSegments(ElementStandard element)
        {
            if (element.ParentElement != null)
            {
                //This one splits at the element level, such as where we create R_x_0 elements. We add a Trim here
                return GetSegments(element.ParentSegment).SelectMany(s =>
                {
                    // A segment with too few elements yields an empty string rather than an index
                    // error.
                    string elementValue = s.Value.Elements.Count > element.ParentElement.Ordinal ?
                        s.Value[element.ParentElement.Ordinal] : string.Empty;

                    if (Root?.Delimiters != null)
                    {
                        var delims = Root.Delimiters.Value;

                        List<string> repeatingList;

                        // A value holding the repetition delimiter gives one pair per repeat, each
                        // trimmed. Without the delimiter the value is kept as a single entry.
                        if (!elementValue.Contains(delims.repetition))
                        {
                            repeatingList = new List<string>() { elementValue };
                        }
                        else
                        {
                            repeatingList = elementValue.Split(delims.repetition).ToList().Select(i => i.Trim()).ToList();
                        }


                        // Each repeat gives this component's piece, or an empty string when it is absent.
                        return repeatingList.Select(v => new KeyValuePair<Segment, string>(s.Value, v.Split(delims.subelement).ElementAtOrDefault(element.Ordinal - 1) ?? string.Empty));
                    }
                    else
                    {
                        return new List<KeyValuePair<Segment, string>>() { new KeyValuePair<Segment, string>(s.Value, elementValue) };
                    }


                }).ToList();
            }



            //This one did not have any splits, and was just a segment element (such as when we create R_x_1)
            return GetSegments(element.ParentSegment).Select(s => new KeyValuePair<Segment, string>(s.Value, s.Value[element.Ordinal])).ToList();
        }

        public List<KeyValuePair<SegmentStandard, Segment>> GetSegments(IUniqueEntity entity) =>
            TopLevelSegments.Where(c => c.Key.UniqueId == entity.UniqueId)
            .ToList().Concat(Children.SelectMany(c => c.GetSegments(entity))).ToList();

        public List<KeyValuePair<SegmentStandard, string>> GetElementsWithStandards(ElementStandard element) =>
                GetSegments(element.ParentSegment).Select(s => new KeyValuePair<SegmentStandard, string>(s.Key, s.Value[element.Ordinal])).ToList();


        //Parent feature to recursivly drill down trough childrens
        public bool SegmentExists(SegmentStandard segment) =>
            GetSegments(segment).Any(c => c.Key.UniqueId == segment.UniqueId) || Children.Any(c => c.SegmentExists(segment));
        /// <summary>
        /// Matches on UniqueId anywhere in this node's subtree, including this node itself.
        /// </summary>
        public bool LoopExists(LoopStandard loop) =>
            Data.UniqueId == loop.UniqueId || Children.Any(c => c.LoopExists(loop));
        /// <summary>
        /// Collects matches in pre-order, so a parent comes before its own nested repeats.
        /// </summary>
        public List<LoopTreeNode> GetLoops(LoopStandard loop)
        {
            List<LoopTreeNode> result = new List<LoopTreeNode>();
            if (Data.UniqueId == loop.UniqueId) result.Add(this);
            foreach(var child in Children) result.AddRange(child.GetLoops(loop));
            return result; 
        }


        /// <summary>
        /// Override ToString so that it just prints out the data of the Data property this Node (makes printing easier).
        /// </summary>
        public override string ToString()
        {
            return Data.ToString();
        }
    }


    public class LoopTreeRoot
    {
        public LoopTreeNode Root { get; set; }

        /// <summary>
        /// Null when the tree was built without delimiters. In that case repeated element values
        /// are not split.
        /// </summary>
        public (char subelement, char element, char repetition, char segment)? Delimiters { get; }

        public LoopTreeRoot(IEdiContainer rootData, (char subelement, char element, char repetition, char segment)? delimiters = null)
        {
            // The root node keeps a reference back to this object, so nodes can reach Delimiters.
            Root = new LoopTreeNode(rootData, null, this);
            Delimiters = delimiters;
        }

        /// <summary>
        /// Pre-order list of nodes. The root is added only on the outermost call, where root is
        /// null, so recursive calls add just the descendants.
        /// </summary>
        public List<LoopTreeNode> GetAllLoopTreeNodes(LoopTreeNode root = null)
        {
            List<LoopTreeNode> result = new List<LoopTreeNode>();
            if (root == null)
            {
                root = Root;
                result.Add(root);
            }

            foreach (var child in root.Children)
            {
                result.Add(child);
                result.AddRange(GetAllLoopTreeNodes(child));
            }

            return result;
        }

        public List<IEdiContainer> GetAllNodesInOrder()
        {
            List<IEdiContainer> result = new List<IEdiContainer>();
            TraverseAndCollect(Root, result);
            return result;
        }

        private void TraverseAndCollect(LoopTreeNode node, List<IEdiContainer> list)
        {
            list.Add(node.Data);

            foreach (var child in node.Children)
            {
                TraverseAndCollect(child, list);
            }
        }

        /// <summary>
        /// Descends only when AllTopLevelLoops is non-null and non-empty, so leaf containers end
        /// the recursion.
        /// </summary>
        internal void AddChildrenRecursively(LoopTreeNode node, IEnumerable<IEdiContainer> children)
        {
            foreach (var entry in children)
            {
                var subnode = node.AddChild(entry);
                if (entry.AllTopLevelLoops != null && entry.AllTopLevelLoops.Any())
                {
                    AddChildrenRecursively(subnode, entry.AllTopLevelLoops);
                }
            }
        }

        public override string ToString() => Root != null ? Root.ToString() : "No root";

        private static void DrawLoopTreeNodeRecursive(LoopTreeNode node, string indent = "")
        {
            // Segment names are padded to this column width so the raw segment text lines up after
            // them.
            int maxSegmentLength = 75;
            Console.WriteLine($"{indent}{node}");

            indent += "  "; // Increase indentation

            // Print segments of the current loop
            if (node.TopLevelSegments != null)
            {
                foreach (var segment in node.TopLevelSegments)
                {
                    string wrappedSegment = indent + segment.Key.ToString();
                    
                    // Names longer than 70 characters are cut to 67 characters plus "...", which
                    // makes 70, and then padded to 75.
                    if (wrappedSegment.Length > maxSegmentLength - 5)
                        wrappedSegment = wrappedSegment.Substring(0, maxSegmentLength - 8) + "...";

                    string paddedSegment = wrappedSegment.PadRight(maxSegmentLength, ' ');

                    // Elements are joined with "*" and spaces are shown as dots so blank padding
                    // is visible.
                    Console.WriteLine($"{paddedSegment}{string.Join("*", (string[])segment.Value).Replace(" ", ".")}");
                }
                

            }

            // Child loops are indented two more spaces than this loop's segments, which is four
            // more than the loop line.
            indent += "  "; // Increase indentation (for child nodes)

            foreach (var child in node.Children)
            {
                DrawLoopTreeNodeRecursive(child, indent);
            }
        }

        public static void DrawLoopTreeNode(LoopTreeRoot loopTreeRoot)
        {
            if (loopTreeRoot == null || loopTreeRoot.Root == null)
            {
                Console.WriteLine("The loop tree is empty.");
                return; // No nodes to draw
            }

            DrawLoopTreeNodeRecursive(loopTreeRoot.Root, "");
        }


        /// <summary>
        /// Walks the standard tree and the actual tree side by side, pairing children by UniqueId,
        /// and returns every missing-mandatory-loop and too-many-repeats error found at any depth.
        /// </summary>
        public static List<EdiError> ValidateLoopTree(LoopTreeNode standard, LoopTreeNode actual)
        {
            List<EdiError> results = new List<EdiError>();
            foreach (var standardChild in standard.Children)
            {
                var actualChildren = actual.Children.Where(a => a.Data.UniqueId == standardChild.Data.UniqueId).ToList();

                if (standardChild.Data.Required && !actualChildren.Any())
                {
                    string line = "";
                    // The error location comes from the first segment of the parent loop, so the
                    // parent must hold at least one segment or indexing throws. For a CLM loop the
                    // claim identifier (element 1) is put in the message.
                    if (actual.AllSegments[0].Value.ID == "CLM")
                        line = $"At Claim {actual.AllSegments[0].Value[1]} near Line {actual.AllSegments[0].Value.LineNumber}";
                    else
                        line = $"near {actual.Data.VariableName} near Line {actual.AllSegments[0].Value.LineNumber}";

                    results.Add(EdiErrorFactory.Snip2Line.CreateMandatoryLoopMissingError(standardChild.Data as LoopStandard, line, actual.AllSegments[0].Value));
                    
                }

                if (actualChildren.Count > 1)
                {
                    switch ((standardChild.Data as LoopStandard).MaxRepetition)
                    {
                        // ">1" means unbounded, so no count check is done for it.
                        case ">1":
                            break;

                        default:
                            // Any other MaxRepetition must parse as an integer or int.Parse
                            // throws. For example, a limit of "2" with three matching loops gives
                            // one error reporting 3, tied to the first segment of the last
                            // matching loop.
                            if (actualChildren.Count > int.Parse((standardChild.Data as LoopStandard).MaxRepetition))
                                results.Add(EdiErrorFactory.Snip2Line.CreateLoopMaxRepetitionExceededError(
                                standardChild.Data as LoopStandard, actualChildren.Count, actualChildren.Last().AllSegments[0].Value));

                            break;
                    }
                    
                }

                // Each matching actual loop is checked against the same standard child, so errors
                // in every repeat are reported.
                foreach (var actualSubNode in actualChildren)
                    results.AddRange(ValidateLoopTree(standardChild, actualSubNode));
            }

            return results;
        }

        public bool SemanticSubjectExists(ISemanticSubject subject)
        {
            switch (subject)
            {
                // CompositeElement is tested before ElementStandard, so a subject matching both
                // takes the composite branch.
                case CompositeElement composite:
                    return Root.GetSegments(composite.ParentSegment).Any();


                case ElementStandard element:
                    return Root.GetSegments(element.ParentSegment).Any();

                case LoopStandard loop:
                    return Root.LoopExists(loop);

                case SegmentStandard segment:
                    return Root.SegmentExists(segment);
            }

            // Any subject type not listed above throws.
            throw new NotImplementedException("Invalid switch type at SemanticSubjectExists pattern matching switch");
        }

        internal List<LoopTreeNode> GetContainingLoops(ISemanticSubject subject)
        {
            // A null subject gives null, not an empty list.
            if (subject == null) return null;

            switch (subject)
            {
                case LoopStandard loop:
                    return Root.GetLoops(loop);

                // Segments and elements resolve to the loops that contain their parent segment,
                // including every repeat of that loop.
                case SegmentStandard segment:
                    return Root.GetLoops(segment.ParentLoop);

                case CompositeElement element:
                    return Root.GetLoops(element.ParentSegment.ParentLoop);

                case ElementStandard element:
                    return Root.GetLoops(element.ParentSegment.ParentLoop);
            }

            throw new NotImplementedException("Invalid switch type at GetContainingLoop pattern matching switch");
        }
    }
}
