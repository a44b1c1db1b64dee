/*
 * Orders a batch of create-file commands so that items referenced by lookup or related-item values
 * are created before the items that refer to them. OrderCommandsForItemsInLists maps each command
 * to its parent list and links lists by their lookup and related-item properties into a dependency
 * graph. It splits that graph into single lists, acyclic components, and looped components with
 * the lists on either side of them, then moves commands group by group into the sorted list.
 * Acyclic groups are ordered list by list with a reversed topological sort, while loops and lists
 * that look into themselves are ordered item by item through one shared command graph. Commands no
 * rule placed are appended, and page creations are then moved to the end, where SortedCommands
 * exposes the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuikGraph;
using QuikGraph.Algorithms;

using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;



namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// All grouping lists and graphs are filled by OrderCommandsForItemsInLists and never reset, so
    /// one instance orders one batch.
    /// </summary>
    public class CommandOrderManager
    {
        /// <summary>
        /// An edge from a list to a list it looks up into: the source depends on the target, so the
        /// target's items must be created first.
        /// </summary>
        private class ListEdge : QuikGraph.Edge<SPS2003BaseList>
        {
            public ListEdge(SPS2003BaseList source, SPS2003BaseList target)
                : base(source, target)
            {
            }
        }

        /// <summary>
        /// Graph of lists with one vertex per list that has upload commands and at most one edge
        /// per ordered pair of lists.
        /// </summary>
        private class ListsGraph : QuikGraph.AdjacencyGraph<SPS2003BaseList,
                                                             ListEdge>
        {
            /// <summary>
            /// QuikGraph's topological sort puts each edge's source before its target, so reversing
            /// it puts every looked-at list ahead of the lists that look into it. For example,
            /// edges A-&gt;B and B-&gt;C sort to A, B, C and come back as C, B, A. An empty graph
            /// returns an empty list without running the sort.
            /// </summary>
            public IEnumerable<SPS2003BaseList> ReversedTopologicalSort()
            {
                List<SPS2003BaseList> lst = new List<SPS2003BaseList>();
                if (VertexCount == 0)
                {
                    return lst;
                }

                lst.AddRange(QuikGraph.Algorithms.AlgorithmExtensions.TopologicalSort<SPS2003BaseList, ListEdge>(this));
                lst.Reverse();
                return lst;
            }
        }

        /// <summary>
        /// Created on first need and shared by every per-item pass; AddSortedLoopedCommands empties
        /// it after each use.
        /// </summary>
        private CommandsGraph _commandGraph;
        /// <summary>
        /// Keys are the Guid string of a list's DeploySource, matched case-insensitively, and
        /// values are the list being uploaded; related-item values name their target list by this
        /// id.
        /// </summary>
        private readonly Dictionary<string, SPS2003BaseList> _guidToList;
        /// <summary>
        /// Components of two or more lists whose edges form no cycle, each ordered as a whole by
        /// its reversed topological sort.
        /// </summary>
        private readonly List<ListsGraph> _simpleConnectedLists =
            new List<ListsGraph>(0);
        /// <summary>
        /// Lists peeled off looped components because the loops look into them; one graph is shared
        /// by all looped components.
        /// </summary>
        private readonly ListsGraph _listsOnWhichLoopedListsDepend =
            new ListsGraph();
        /// <summary>
        /// What is left of each cyclic component after peeling, ordered item by item in
        /// OrderCommandsInLoopedGraph.
        /// </summary>
        private readonly List<ListsGraph> _loopedLists =
            new List<ListsGraph>(0);
        /// <summary>
        /// Lists peeled off looped components because they look into the loops; one graph is shared
        /// by all looped components.
        /// </summary>
        private readonly ListsGraph _listsDependentOnLoopedLists =
            new ListsGraph();
        /// <summary>
        /// Lists with no link to another list that do look into themselves, ordered item by item.
        /// </summary>
        private readonly List<SPS2003BaseList> _independentSelfLookupLists =
            new List<SPS2003BaseList>(0);
        /// <summary>
        /// Lists with no link to any other list, ordered only by the category order in
        /// OrderListCommands.
        /// </summary>
        private readonly List<SPS2003BaseList> _independentLists =
            new List<SPS2003BaseList>(0);
        /// <summary>
        /// One vertex per list that has upload commands, with an edge from each list to every other
        /// list it looks into.
        /// </summary>
        private readonly ListsGraph _mainListsGraph = new ListsGraph();
        /// <summary>
        /// A list is added once per self-reference found, so it can appear several times; only
        /// membership is ever tested.
        /// </summary>
        private readonly List<SPS2003BaseList> _selfLookupLists =
            new List<SPS2003BaseList>(0);

        /// <summary>
        /// The result, filled in placement order as commands are moved out of
        /// _unsortedUploadCommands.
        /// </summary>
        private readonly List<Command> _sortedUploadCommands =
            new List<Command>(0);
        /// <summary>
        /// Replaced in the constructor by the caller's list; each command is removed from it when
        /// placed.
        /// </summary>
        private readonly List<Command> _unsortedUploadCommands =
            new List<Command>(0);
        private readonly List<Command> _uploadPageCommandsOfIndependantLists =
            new List<Command>(0);

        /// <summary>
        /// Parent list to its create-file commands; a list without commands has no entry and so no
        /// vertex.
        /// </summary>
        private readonly OneToListMap<SPS2003BaseList, Command>
            _listToUploadCommands =
                new OneToListMap<SPS2003BaseList, Command>(0);
        private readonly IExecutionReport _executionReport;

        private readonly int _originalCommandCount;

        public CommandOrderManager(List<Command> uploadCommands, IExecutionReport executionReport)
        {
            // The caller's list itself is kept, not a copy, so removals here and the final Clear
            // in OrderUploadCommands empty the caller's list.
            _unsortedUploadCommands = uploadCommands;
            _originalCommandCount = _unsortedUploadCommands.Count;
            _guidToList = new Dictionary<string, SPS2003BaseList>(0, StringComparer.InvariantCultureIgnoreCase);
            _executionReport = executionReport;
        }

        /// <summary>
        /// Entry point: groups commands by list, derives list-to-list dependencies from lookup and
        /// related-item properties, classifies the lists, and fills SortedCommands.
        /// </summary>
        public void OrderCommandsForItemsInLists()
        {
            BuildListCommandsDictionary();
            Dictionary<string, SPS2003BaseList> urlDictionary =
                new Dictionary<string, SPS2003BaseList>(0,
                                                        StringComparer
                                                            .InvariantCultureIgnoreCase);
            // Only lists that have upload commands enter urlDictionary, so a lookup into any other
            // list adds no edge.
            foreach (SPS2003BaseList list in _listToUploadCommands.Keys)
            {
                urlDictionary[list.Url] = list;
                if (list.DeploySource != null && list.DeploySource is SPS2003BaseList)
                {
                    // Related-item values carry the id of the list they were deployed from, so
                    // this maps that id to the list now being uploaded.
                    _guidToList[((SPS2003BaseList)list.DeploySource).Guid.ToString()] = list;
                }
            }

            foreach (SPS2003BaseList listCurrent in _listToUploadCommands.Keys)
            {
                _mainListsGraph.AddVertex(listCurrent);
                foreach (
                    InfoItemProperty prop in
                        listCurrent.ChildrenPropertySet.Values)
                {
                    // Any failure for one property, such as a missing target list, a bad JSON
                    // value or an unknown related list, is logged and skips just that property;
                    // the list's other properties are still scanned.
                    try
                    {
                        if (prop.IsLookupProperty &&
                            !prop.IsHidden && !prop.IsInternalLookupProperty)
                        {
                            SPS2003BaseList targetList = ((SPS2003InfoItemProperty)prop).GetLookingAtList();
                            if (targetList == null)
                            {
                                throw new Exception(string.Format(
                                        "Lookup target list not found for property '{0}' " +
                                        "in source list '{1}'. Values of this property in the list may be " +
                                        "lost after commit.",
                                            prop.Name,
                                            listCurrent.Url));
                            }
                            string lookingAt = targetList.Url;
                            SPS2003BaseList target;
                            // The target is found only if it also has upload commands; otherwise
                            // its items are not in this batch and impose no order.
                            if (urlDictionary.TryGetValue(lookingAt, out target))
                            {
                                // A lookup into its own list adds no edge, because such a loop
                                // would block the list sort. These items are ordered per item in
                                // OrderCommandsInSelfLookupLists, or in OrderCommandsInLists when the
                                // list also joins other lists.
                                if (target == listCurrent)
                                {
                                    _selfLookupLists.Add(listCurrent);
                                    continue;
                                }

                                ListEdge edge;
                                // Several properties pointing at the same list still give a single
                                // edge.
                                if (!_mainListsGraph.TryGetEdge(listCurrent, target,
                                                                out edge))
                                {
                                    _mainListsGraph.AddEdge(
                                        new ListEdge(listCurrent,
                                                     target));
                                }
                            }
                        }
                        else if (prop.IsRelatedItemProperty)
                        {
                            // Related-item targets are stored per item value rather than on the
                            // property, so every item's value has to be read.
                            foreach (InfoItem infoItem in listCurrent.Children)
                            {
                                string propertyValue = infoItem.GetPropertyString(prop);
                                if (propertyValue != null)
                                {
                                    // Deserialization errors are caught by the handler below and
                                    // skip the rest of this property.
                                    List<RelatedItemsValue> value =
                                        Newtonsoft.Json.JsonConvert.
                                            DeserializeObject<RelatedItemValueList>(
                                                propertyValue);
                                    foreach (var relatedItem in value)
                                    {
                                        // A related item with no list id points into the same
                                        // list.
                                        if (relatedItem.ListId == null)
                                        {
                                            _selfLookupLists.Add(listCurrent);
                                        }
                                        else
                                        {
                                            SPS2003BaseList targetList;
                                            if (_guidToList.TryGetValue(relatedItem.ListId, out targetList))
                                            {
                                                if (targetList == listCurrent)
                                                {
                                                    _selfLookupLists.Add(listCurrent);
                                                }
                                                else
                                                {
                                                    ListEdge edge;
                                                    if (!_mainListsGraph.TryGetEdge(listCurrent, targetList,
                                                        out edge))
                                                    {
                                                        _mainListsGraph.AddEdge(
                                                            new ListEdge(listCurrent,
                                                                targetList));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // The warning reaches the execution report only when
                                                // one was supplied; the exception that follows stops
                                                // scanning this property's remaining items.
                                                if (_executionReport != null)
                                                {
                                                    _executionReport.AddEntry(new ExecutionReportEntry(ExecutionReportEntryType.Warning,
                                                        string.Format(
                                                            "Related item target list not found in source list '{0}'. " +
                                                            "Values of this Related item property in the list may be " +
                                                            "lost after commit.",
                                                            listCurrent.Url)));
                                                }

                                                throw new Exception(string.Format(
                                                    "Related item target list not found in source list '{0}'. " +
                                                    "Values of this Related item property in the list may be " +
                                                    "lost after commit.",
                                                    listCurrent.Url));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, this, "Failed finding Lookup dependencies for list " +
                                                            "'{0}'.",
                                      listCurrent.Url, ex);
                    }
                }
            }

            // Classification must finish before ordering, because OrderUploadCommands reads only
            // the group lists and graphs built here.
            BuildListGraphs();
            OrderUploadCommands();
        }

        /// <summary>
        /// WeaklyConnectedComponents returns the number of components and fills components with
        /// each list's component index. That count equals the vertex count only when no edge
        /// exists, so every list stands alone and the second branch files them directly. For
        /// example, four lists with one edge A-&gt;B give three components and take the first
        /// branch.
        /// </summary>
        private void BuildListGraphs()
        {
            IDictionary<SPS2003BaseList, int>
                components =
                    new Dictionary<SPS2003BaseList, int>(0);

            if (_mainListsGraph.WeaklyConnectedComponents(
                    components) !=
                _mainListsGraph.VertexCount)
            {
                foreach (
                    ListsGraph graph in
                        GetComponentGraphs(components))
                {
                    if (graph.VertexCount != 0)
                    {
                        // A cyclic component is peeled in two steps on the same graph: first the
                        // lists the loop looks into, then, from what is left, the lists that look
                        // into the loop. The remaining core is then stored.
                        if (!graph.IsDirectedAcyclicGraph())
                        {
                            BuildGraphOnWhichLoopDepend(graph);
                            BuildGraphDependentOnLoop(graph);
                            _loopedLists.Add(graph);
                        }
                        else
                        {
                            _simpleConnectedLists.Add(graph);
                        }
                    }
                }
            }
            else
            {
                foreach (SPS2003BaseList list in _mainListsGraph.Vertices)
                {
                    if (_selfLookupLists.Contains(list))
                    {
                        _independentSelfLookupLists.Add(list);
                    }
                    else
                    {
                        _independentLists.Add(list);
                    }
                }
            }
        }

        /// <summary>
        /// Only create-file commands are grouped; any other command stays unsorted and is appended
        /// by OrderUploadCommands. The created item must be an SPS2003File, as the cast requires.
        /// </summary>
        private void BuildListCommandsDictionary()
        {
            foreach (Command cmd in _unsortedUploadCommands)
            {
                if (cmd is CreateSPS2003FileCommand)
                {
                    CreateSPS2003FileCommand uploadCmd =
                        (cmd as CreateSPS2003FileCommand);
                    SPS2003BaseList parent = ((SPS2003File)uploadCmd.CreatedItem).GetParentList();
                    _listToUploadCommands.AddValue(parent, uploadCmd);
                }
            }
        }

        /// <summary>
        /// A single-list component is filed as independent and the returned graph is empty, which
        /// BuildListGraphs skips. A larger component gets a new graph holding its edges.
        /// </summary>
        private ListsGraph CreateGraphForComponent(
            IList<SPS2003BaseList> component)
        {
            ListsGraph graph = new ListsGraph();
            if (component.Count == 1)
            {
                if (_selfLookupLists.Contains(component[0]))
                {
                    _independentSelfLookupLists.Add(component[0]);
                }
                else
                {
                    _independentLists.Add(component[0]);
                }
            }
            else
            {
                List<ListEdge> edges = new List<ListEdge>();
                foreach (ListEdge edge in _mainListsGraph.Edges)
                {
                    // Testing only the source is enough, because a weakly connected component
                    // contains both ends of each of its edges; lists with only incoming edges join
                    // through AddVerticesAndEdgeRange.
                    if (component.Contains(edge.Source))
                    {
                        edges.Add(edge);
                    }
                }
                graph.AddVerticesAndEdgeRange(edges);
            }

            return graph;
        }

        /// <summary>
        /// Inverts the list-to-index map into one list of lists per component index.
        /// </summary>
        private IEnumerable<ListsGraph> GetComponentGraphs(
            IEnumerable<KeyValuePair<SPS2003BaseList, int>> components)
        {
            List<ListsGraph> retVal = new List<ListsGraph>(0);
            OneToListMap<int, SPS2003BaseList>
                componentsMap =
                    new OneToListMap<int, SPS2003BaseList>(0);
            foreach (KeyValuePair<SPS2003BaseList, int>
                    keyValuePair in components)
            {
                componentsMap.Add(keyValuePair.Value, keyValuePair.Key);
            }
            foreach (List<SPS2003BaseList> component in
                componentsMap.ValuesCollections)
            {
                retVal.Add(this.CreateGraphForComponent(component));
            }
            return retVal;
        }

        /// <summary>
        /// Repeatedly removes an edge whose target has no outgoing edge, together with that target,
        /// until every remaining edge leads to a list that itself looks somewhere. For example,
        /// with A-&gt;B, B-&gt;A, B-&gt;C and C-&gt;D, D is removed first, then C, leaving the A-B
        /// loop. C-&gt;D is recorded with both ends and C alone is recorded, so the dependency
        /// graph later yields D before C.
        /// </summary>
        private void BuildGraphOnWhichLoopDepend(
            QuikGraph.IMutableVertexAndEdgeSet<SPS2003BaseList,
                                              ListEdge>
                componentGraph)
        {
            List<ListEdge> edgesToBeRemoved = new List<ListEdge>(0);
            bool somethingIsRemoved = true;
            while (somethingIsRemoved)
            {
                somethingIsRemoved = false;
                // The scan stops after each removal because the edge set has changed, and the
                // while loop restarts it.
                foreach (ListEdge edge in componentGraph.Edges)
                {
                    bool isSourceFoundAsTarget = false;
                    foreach (ListEdge checkedEdge in componentGraph.Edges)
                    {
                        if (edge.Target == checkedEdge.Source)
                        {
                            isSourceFoundAsTarget = true;
                            break;
                        }
                    }
                    if (!isSourceFoundAsTarget)
                    {
                        edgesToBeRemoved.Add(edge);
                        componentGraph.RemoveEdge(edge);
                        // Removing the vertex also drops any other edges into it.
                        componentGraph.RemoveVertex(edge.Target);
                        somethingIsRemoved = true;
                        break;
                    }
                }
            }

            // A removed edge whose source is still in the loop is recorded as its target alone; an
            // edge whose source was peeled too keeps its edge, so the two peeled lists stay
            // ordered.
            foreach (ListEdge edge in edgesToBeRemoved)
            {
                bool isTargetFoundAsSource = false;
                foreach (SPS2003BaseList vertex in componentGraph.Vertices)
                {
                    if (vertex == edge.Source)
                    {
                        isTargetFoundAsSource = true;
                        _listsOnWhichLoopedListsDepend.AddVertex(edge.Target);
                    }
                }
                if (!isTargetFoundAsSource)
                {
                    _listsOnWhichLoopedListsDepend.AddVerticesAndEdge(edge);
                }
            }
        }

        /// <summary>
        /// Mirrors BuildGraphOnWhichLoopDepend from the other end: it repeatedly removes an edge
        /// whose source no remaining list looks into, together with that source. For example, with
        /// E-&gt;A and an A-B loop, E has no incoming edge, so E-&gt;A and E go, and E is recorded
        /// alone because A is still in the loop.
        /// </summary>
        private void BuildGraphDependentOnLoop(
            QuikGraph.IMutableVertexAndEdgeSet<SPS2003BaseList,
                                              ListEdge>
                componentGraph)
        {
            List<ListEdge> edgesToBeRemoved = new List<ListEdge>(0);
            bool somethingIsRemoved = true;
            while (somethingIsRemoved)
            {
                somethingIsRemoved = false;
                foreach (ListEdge edge in componentGraph.Edges)
                {
                    bool isSourceFoundAsTarget = false;
                    foreach (ListEdge checkedEdge in componentGraph.Edges)
                    {
                        if (edge.Source == checkedEdge.Target)
                        {
                            isSourceFoundAsTarget = true;
                            break;
                        }
                    }
                    if (!isSourceFoundAsTarget)
                    {
                        edgesToBeRemoved.Add(edge);
                        componentGraph.RemoveEdge(edge);
                        componentGraph.RemoveVertex(edge.Source);
                        somethingIsRemoved = true;
                        break;
                    }
                }
            }

            foreach (ListEdge edge in edgesToBeRemoved)
            {
                bool isSourceFoundAsTarget = false;
                foreach (SPS2003BaseList vertex in componentGraph.Vertices)
                {
                    if (vertex == edge.Target)
                    {
                        isSourceFoundAsTarget = true;
                        _listsDependentOnLoopedLists.AddVertex(edge.Source);
                    }
                }
                if (!isSourceFoundAsTarget)
                {
                    _listsDependentOnLoopedLists.AddVerticesAndEdge(edge);
                }
            }
        }

        /// <summary>
        /// Groups are placed in this order: independent lists, acyclic components, lists the loops
        /// look into, the loops themselves, lists looking into the loops, and then lists that look
        /// only into themselves. Each group therefore precedes the groups that may refer to it.
        /// </summary>
        private void OrderUploadCommands()
        {
            OrderCommandsInLists(_independentLists);

            foreach (ListsGraph simpleConnectedGraph in _simpleConnectedLists)
            {
                if (simpleConnectedGraph.VertexCount != 0)
                {
                    OrderCommandsInLists(
                        simpleConnectedGraph.ReversedTopologicalSort());
                }
            }

            OrderCommandsInLists(
                _listsOnWhichLoopedListsDepend.ReversedTopologicalSort());

            foreach (ListsGraph graph in _loopedLists)
            {
                OrderCommandsInLoopedGraph(graph);
            }

            OrderCommandsInLists(
                _listsDependentOnLoopedLists.ReversedTopologicalSort());
            
            OrderCommandsInSelfLookupLists();

            // Commands no pass placed, such as non-file commands or unreached discussion replies,
            // are appended in their original order.
            _sortedUploadCommands.AddRange(_unsortedUploadCommands);
            // Here a page is recognised through CommitInfoItem, whereas OrderListCommands uses
            // CreatedItem.
            List<Command> pageCreateCommands = _sortedUploadCommands.Where(d =>
            {
                if (d is CreateSPS2003FileCommand fileCommand)
                    if (fileCommand.CommitInfoItem is SPS2003File file)
                        return file.IsPage;
                return false;
            }).ToList();
            // Except returns distinct elements, so a command listed twice appears once among the
            // documents; the relative order of both parts is kept.
            List<Command> documents =
                _sortedUploadCommands.Except(pageCreateCommands).ToList();

            _sortedUploadCommands.Clear();
            _sortedUploadCommands.AddRange(documents);
            _sortedUploadCommands.AddRange(pageCreateCommands);
            // Every command is now in _sortedUploadCommands, so the caller's list ends empty.
            _unsortedUploadCommands.Clear();
            if (_uploadPageCommandsOfIndependantLists.Count > 0)
            {
                AddCommandRange(_uploadPageCommandsOfIndependantLists);
                _uploadPageCommandsOfIndependantLists.Clear();
            }
        }

        /// <summary>
        /// Places each given list's commands in turn, so the sequence's order decides which list's
        /// items are created first; null is ignored.
        /// </summary>
        private void OrderCommandsInLists(IEnumerable<SPS2003BaseList> independentLists)
        {
            if (independentLists == null)
            {
                return;
            }

            _uploadPageCommandsOfIndependantLists.Clear();

            foreach (SPS2003BaseList list in independentLists)
            {
                IList<Command> cmds = _listToUploadCommands.GetValuesCollection(list);
                if (cmds.Count != 0)
                {
                    // Discussion boards use thread order instead of the category order.
                    if (list.BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DiscussionBoard)
                    {
                        OrderDiscussionBoardCommands(cmds);
                    }
                    else
                    {
                        // A list that also looks up into itself is first ordered per item, as
                        // OrderCommandsInSelfLookupLists orders one that looks up only into itself.
                        if (_selfLookupLists.Contains(list))
                        {
                            // The list's self-references are turned into item-to-item edges and
                            // placed first; the filter then keeps only commands still unplaced for
                            // the category order.
                            _commandGraph = _commandGraph ?? new CommandsGraph();
                            OrderCommandsListsFormingLoops(list, list);
                            AddSortedLoopedCommands();
                            cmds = cmds.Where(_unsortedUploadCommands.Contains).ToList();
                        }
                        OrderListCommands(cmds);
                    }
                }
            }
        }

        /// <summary>
        /// Splits commands into categories and places them in a fixed order: non-create commands,
        /// then folders, items that are not files, documents, other data items and pages. A file
        /// that is neither a page, a document nor a data item counts as a folder.
        /// </summary>
        private void OrderListCommands(IEnumerable<Command> cmds)
        {
            List<Command> generalCommands = new List<Command>(0);
            List<Command> folderCommands = new List<Command>(0);
            List<Command> standartDatumCommands = new List<Command>(0);
            List<Command> nonStandartDatumCommands = new List<Command>(0);
            List<Command> pageCommands = new List<Command>(0);
            List<Command> otherFileCommands = new List<Command>(0);
            foreach (Command cmd in cmds)
            {
                if (cmd is CreateSPS2003FileCommand)
                {
                    CreateSPS2003FileCommand uploadCommand =
                            (CreateSPS2003FileCommand)cmd;
                    if (uploadCommand.CreatedItem is SPS2003File)
                    {
                        if (((SPS2003File)uploadCommand.CreatedItem).IsPage)
                        {
                            pageCommands.Add(cmd);
                        }
                        else if (((SPS2003File)uploadCommand.CreatedItem).IsDocument)
                        {
                            standartDatumCommands.Add(cmd);
                        }
                        else if (uploadCommand.CreatedItem.IsDataItem)
                        {
                            nonStandartDatumCommands.Add(cmd);
                        }
                        else
                        {
                            folderCommands.Add(cmd);
                        }
                    }
                    else
                    {
                        generalCommands.Add(cmd);
                    }
                }
                else
                {
                    otherFileCommands.Add(cmd);
                }
            }

            AddCommandRange(otherFileCommands);
            AddCommandRange(folderCommands);
            AddCommandRange(generalCommands);
            AddCommandRange(standartDatumCommands);
            AddCommandRange(nonStandartDatumCommands);
            AddCommandRange(pageCommands);
        }

        /// <summary>
        /// Places each root message followed by its replies breadth-first, so a reply always comes
        /// after its parent. For example, root R with replies X and Z and a reply Y to X gives R,
        /// X, Z, Y. Each command must be a CreateSPS2003FileCommand, as the loop casts it, and a
        /// file appearing in two replies makes Add throw. A reply whose chain reaches no root stays
        /// unsorted and is appended at the end.
        /// </summary>
        private void OrderDiscussionBoardCommands(IEnumerable<Command> cmds)
        {
            List<Command> rootMessages = new List<Command>();
            OneToListMap<SPS2003File, SPS2003File>
                parentToMessage =
                    new OneToListMap<SPS2003File, SPS2003File>();
            Dictionary<SPS2003File, Command> fileToCmdDictionary =
                new Dictionary<SPS2003File, Command>();
            foreach (CreateSPS2003FileCommand uploadCmd in cmds)
            {
                // A message with no parent, or that is its own parent, starts a thread.
                if (uploadCmd.NewFile.ParentItem == null
                    || uploadCmd.NewFile == uploadCmd.NewFile.ParentItem)
                {
                    rootMessages.Add(uploadCmd);
                }
                else
                {
                    SPS2003File parent = uploadCmd.NewFile.ParentItem as SPS2003File;
                    if (parent != null)
                    {
                        parentToMessage.AddValue(parent,
                                                 uploadCmd.NewFile);
                    }

                    fileToCmdDictionary.Add(uploadCmd.NewFile,
                                            uploadCmd);
                }
            }

            foreach (CreateSPS2003FileCommand rootCmd in rootMessages)
            {
                AddSortedCommand(rootCmd);
                Queue<SPS2003File> messageQueue =
                    new Queue<SPS2003File>();
                foreach (SPS2003File child in parentToMessage.GetValuesCollection(rootCmd.NewFile))
                {
                    messageQueue.Enqueue(child);
                }
                while (messageQueue.Count > 0)
                {
                    SPS2003File currentFile = messageQueue.Dequeue();
                    AddSortedCommand(fileToCmdDictionary[currentFile]);
                    foreach (SPS2003File child in
                        parentToMessage.GetValuesCollection(currentFile))
                    {
                        messageQueue.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Builds item-to-item edges inside each independent self-lookup list and places the items
        /// in dependency order.
        /// </summary>
        private void OrderCommandsInSelfLookupLists()
        {
            if (_commandGraph == null)
            {
                _commandGraph = new CommandsGraph();
            }
            else
            {
                _commandGraph.Clear();
            }
            foreach (SPS2003BaseList independentList in _independentSelfLookupLists)
            {
                OrderCommandsListsFormingLoops(independentList,
                                               independentList);
            }

            if (_commandGraph.VertexCount > 0)
            {
                AddSortedLoopedCommands();
            }
        }

        /// <summary>
        /// For every list-to-list edge left in the loop, links the items of the source list to the
        /// items they reference, then places all those items in one topological order.
        /// </summary>
        private void OrderCommandsInLoopedGraph(IEdgeSet<SPS2003BaseList, ListEdge> graph)
        {
            if (_commandGraph == null)
            {
                _commandGraph = new CommandsGraph();
            }
            else
            {
                _commandGraph.Clear();
            }
            foreach (ListEdge edge in graph.Edges)
            {
                OrderCommandsListsFormingLoops(edge.Source, edge.Target);
            }

            if (_commandGraph.VertexCount > 0)
            {
                AddSortedLoopedCommands();
            }
        }

        /// <summary>
        /// Adds an edge from each item of sourceList to each item it references through a lookup
        /// into targetList or a related-item value. Any edge that would close a cycle is dropped
        /// and logged, so the graph stays acyclic for the sort in AddSortedLoopedCommands.
        /// </summary>
        private void OrderCommandsListsFormingLoops(SPS2003BaseList sourceList,
                                                    SPS2003BaseList targetList)
        {
            string targetListUrl = targetList.Url;
            foreach (CreateSPS2003FileCommand cmd in _listToUploadCommands[sourceList])
            {
                foreach (InfoItemProperty prop in
                    cmd.NewFile.Properties.GetProperties())
                {
                    bool isLookupProperty = (prop.PropertyType == PropertyType.Lookup
                        || prop.PropertyType == PropertyType.LookUpMulti) && !prop.IsInternalLookupProperty;
                    // Related items are recognised by the property name, not by its type.
                    bool isRelatedItemsProperty = prop.Name == "RelatedItems";
                    if (isLookupProperty || isRelatedItemsProperty)
                    {
                        if (isLookupProperty)
                        {
                            SPS2003BaseList lookupTargetList = ((SPS2003InfoItemProperty)prop).GetLookingAtList();
                            // Lookups into a list other than targetList are left for the pass of
                            // their own edge; URLs are compared case-insensitively.
                            if (lookupTargetList == null || string.Compare(targetListUrl,
                                lookupTargetList.Url, true) != 0)
                            {
                                continue;
                            }
                        }

                        RelatedItemValueList relatedItems = null;

                        object valueObj = cmd.NewFile.Properties[prop];
                        if (valueObj != null)
                        {
                            List<string> lookupIDs = new List<string>(0);
                            if (isLookupProperty)
                            {
                                if (prop.PropertyType ==
                                    PropertyType.LookUpMulti)
                                {
                                    // A multi-value lookup holds a sequence of strings, one per
                                    // referenced item.
                                    lookupIDs.AddRange((IEnumerable<string>)valueObj);
                                }
                                else
                                {
                                    lookupIDs.Add(valueObj.ToString());
                                }
                            }
                            else
                            {
                                try
                                {
                                    relatedItems = Newtonsoft.Json.JsonConvert.DeserializeObject<RelatedItemValueList>(valueObj.ToString());
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.Error, this, "Failed deserializing relatedItems for list " +
                                                                        "'{0}'.",
                                                  sourceList.Url, ex);
                                    continue;
                                }
                            }

                            if (lookupIDs.Count != 0 || (relatedItems != null && relatedItems.Count != 0))
                            {
                                List<string> lookupSPsIDs =
                                    new List<string>(lookupIDs.Count);
                                if (isLookupProperty)
                                {
                                    foreach (string lookupValue in
                                        lookupIDs)
                                    {
                                        // Keeps what follows the first '#', so "x#y" gives "y";
                                        // with no '#', IndexOf returns -1 and the whole value is
                                        // kept.
                                        string lookupSpsId =
                                            lookupValue.Substring(lookupValue.IndexOf('#') +
                                                                  1);

                                        lookupSPsIDs.Add(lookupSpsId);
                                    }
                                }

                                if (isLookupProperty)
                                {
                                    // The name of the field in the target list whose value a
                                    // lookup entry must match.
                                    string lookingAt = ((SPS2003InfoItemProperty)prop).PropertyLookingAt;
                                    foreach (CreateSPS2003FileCommand cmdTarget in _listToUploadCommands[targetList])
                                    {
                                        object targetObj = cmdTarget.NewFile.Properties[lookingAt];
                                        // If the field is not found under that name and the name
                                        // contains "_x", it is looked up again through the list's
                                        // original-name mapping.
                                        if (targetObj != null || (lookingAt.Contains("_x") && TryGetLookupPropertyValueByInternalName(targetList, cmdTarget, lookingAt, out targetObj)))
                                        {
                                            string targetObjStr =
                                                targetObj.ToString();
                                            if (lookupSPsIDs.Contains(
                                                    targetObjStr))
                                            {
                                                // The edge runs from the referring item to the
                                                // referenced one, so the reversed sort creates the
                                                // referenced item first.
                                                Edge<Command> edge =
                                                    new Edge<Command>(
                                                        cmd,
                                                        cmdTarget);
                                                _commandGraph.AddVerticesAndEdge(
                                                    edge);
                                                // Each looked-up value is matched at most once, even
                                                // if another target item holds the same value.
                                                lookupSPsIDs.Remove(
                                                    targetObjStr);
                                                // The cycle check runs after every addition; a
                                                // dropped edge leaves that reference unordered and
                                                // its value is reported as lost.
                                                if (!_commandGraph.
                                                        IsDirectedAcyclicGraph
                                                        ())
                                                {
                                                    _commandGraph.
                                                        RemoveEdge(
                                                            edge);
                                                    Log.WriteLine(LogLevel.
                                                                      Error, this, 
                                                        "Loop detected. " +
                                                        "Information of Lookup property '{0}' of item '{1}'" +
                                                        " in " +
                                                        "List '{2}' will be lost.",
                                                        prop.DisplayName,
                                                        cmd.NewFile.
                                                            DisplayName,
                                                        cmd.NewFile.
                                                            Parent.Url);
                                                }
                                                // Once every looked-up value is matched, the
                                                // remaining target items need not be checked.
                                                if (lookupSPsIDs.Count ==
                                                    0)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Related items find their list through ListId rather than
                                    // targetList, so this branch adds edges to any list in the
                                    // batch, including the source list itself.
                                    foreach (RelatedItemsValue relatedItem in relatedItems)
                                    {
                                        SPS2003BaseList relatedTargetList;
                                        // A reference with an item id but no list id points into
                                        // the source list.
                                        if (relatedItem.ListId == null
                                            && relatedItem.ItemId != null)
                                        {
                                            relatedTargetList = sourceList;
                                        }
                                        else
                                        {
                                            _guidToList.TryGetValue(relatedItem.ListId, out relatedTargetList);
                                        }

                                        if (relatedTargetList != null)
                                        {
                                            foreach (
                                                CreateSPS2003FileCommand
                                                cmdTarget in _listToUploadCommands[relatedTargetList])
                                            {
                                                // Matched against the source file's SPS id, which
                                                // the related-item value stores.
                                                string spsId =
                                                    (((SPS2003File)cmdTarget.SourceFile).SpsId).ToString();


                                                if (relatedItem.ItemId
                                                    == spsId)
                                                {
                                                    Edge<Command> e = new Edge<Command>(cmd,
                                                                    cmdTarget);
                                                    _commandGraph.AddVerticesAndEdge(e);
                                                    // Both outcomes stop at the first matching item. On
                                                    // a cycle the new edge and any opposite edge between
                                                    // the same pair are removed, leaving the two items
                                                    // unordered.
                                                    if (_commandGraph.IsDirectedAcyclicGraph())
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        _commandGraph.RemoveEdge(e);
                                                        Edge<Command> reversEdge;

                                                        if (_commandGraph.TryGetEdge(cmdTarget, cmd, out reversEdge))
                                                        {
                                                            _commandGraph.RemoveEdge(reversEdge);
                                                        }

                                                        Log.WriteLine(LogLevel.Error, this,
                                                                      "Loop detected for Related Item property '{0}'. "
                                                                      +
                                                                      "Item '{1}' in List '{2}' and Item '{3}' in List '{4}' loops.",
                                                                      prop.DisplayName,
                                                                      cmd.NewFile.DisplayName,
                                                                      cmd.NewFile.
                                                                          Parent.Url,
                                                                      cmdTarget.NewFile.
                                                                          DisplayName,
                                                                      cmdTarget.
                                                                          NewFile.Parent.Url);
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the commands of _commandGraph with referenced items first, using the reversed
        /// topological sort. Commands already placed by an earlier pass are skipped, so each is
        /// placed once.
        /// </summary>
        private void AddSortedLoopedCommands()
        {
            List<Command> outVerticesList = new List<Command>(
                _commandGraph.VertexCount);
            outVerticesList.AddRange(_commandGraph.TopologicalSort());
            outVerticesList.Reverse();
            foreach (Command cmd in outVerticesList)
            {
                if (_unsortedUploadCommands.Contains(cmd))
                {
                    _sortedUploadCommands.Add(cmd);
                    _unsortedUploadCommands.Remove(cmd);
                }
            }
            // The graph is shared by every looped group and the self-lookup passes, so it is emptied
            // after each use.
            _commandGraph.Clear();
        }

        /// <summary>
        /// Appends in the given order, then removes each given command from the unsorted list.
        /// </summary>
        private void AddCommandRange(ICollection<Command> cmds)
        {
            _sortedUploadCommands.AddRange(cmds);
            _unsortedUploadCommands.RemoveAll(cmds.Contains);
        }

        private void AddSortedCommand(Command cmd)
        {
            _sortedUploadCommands.Add(cmd);
            _unsortedUploadCommands.Remove(cmd);
        }

        /// <summary>
        /// Graph of create commands, with an edge from an item to each item it references.
        /// </summary>
        private class CommandsGraph : QuikGraph.AdjacencyGraph<Command,
                                          Edge<Command>>
        {
        }

        /// <summary>
        /// Returns the live list, so it reflects any later change to this instance.
        /// </summary>
        public List<Command> SortedCommands
        {
            get { return _sortedUploadCommands; }
        }


        /// <summary>
        /// Reads a target item's value for a field given by its original name: finds the list
        /// property whose "PropertyOrigNameEntry" equals targetPropName and reads the item's value
        /// by that property's "DisplayName". It returns true only for a non-null value.
        /// </summary>
        private static bool TryGetLookupPropertyValueByInternalName(SPS2003BaseList currentList,
            CreateSPS2003FileCommand cmdTarget, string targetPropName, out object targetObj)
        {
            targetObj = null;

            //looking for the logical name of the property with the orig name set to targetPropName 
            foreach (var p in currentList.ChildrenPropertySet.Properties)
            {
                // The first property with a matching original name decides the result; later
                // properties are not checked.
                if (p.GetExtraData("PropertyOrigNameEntry") == targetPropName)
                {
                    string displayName = p.GetExtraData("DisplayName");
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        try
                        {
                            targetObj = cmdTarget.NewFile.Properties.GetPropertyValueByDisplayName(displayName);
                            if (targetObj != null)
                            {
                                return true;
                            }
                        }
                        catch
                        {
                            // A failed read counts as not found, leaving targetObj null.
                            return false;
                        }
                    }
                    return false;
                }
            }
            return false;
        }
    }
}
