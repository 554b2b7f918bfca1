/*
 * Enumerates simple paths with an exact node count between two nodes by depth-first search.
 * GetPaths pushes each node onto a shared stack and marks it visited. When it reaches the end
 * node, ShowAndSavePath records the stack. On the way back it pops and unmarks nodes so other
 * branches can reuse them. Saved paths go into sers as arrays and into sb as text lines. PathTest
 * builds a four-by-four grid and prints every 12-node path from node 0-3 to node 3-1.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class PathNode
{
    public string name;
    [Newtonsoft.Json.JsonIgnore]
    public List<PathNode> relationNodes; // 分支路径
    public int rowIndex; // 行数
    public int columIndex; // 列数
    public bool visited; // 访问过 
}

public class PathPrinter
{
    /// <summary>
    /// Holds the current path; the nodes' visited flags must all start false, and a fresh
    /// PathPrinter keeps sers and sb empty for a new search.
    /// </summary>
    public Stack<PathNode> stack = new Stack<PathNode>(); // 栈
    public List<PathNode[]> sers = new List<PathNode[]>();
    public StringBuilder sb = new StringBuilder();

    public bool IsNodeInStack(PathNode node)
    {
        foreach (var n in this.stack)
        {
            if (n == node)
                return true;
        }
        return false;
    }

    /// <summary>
    /// 打印并且保存当前记录的栈
    /// </summary>
    public void ShowAndSavePath(int pathCount)
    {
        // 只保存长度符合的路径
        if (pathCount != this.stack.Count)
        {
            return;
        }
        // Stack.ToArray lists the top first, so each saved array and line runs from the end node
        // back to the start, for example "node 3-1->...->node 0-3".
        var temp = this.stack.ToArray();
        for (int i = 0; i < temp.Length; i++)
        {
            var node = temp[i];
            if (i < temp.Length - 1)
            {
                sb.Append(node.name + "->");
            }
            else
            {
                sb.Append(node.name);
            }
        }
        this.sers.Add(temp);
        sb.AppendLine();
    }

    /// <summary>
    /// 寻找路径
    /// </summary>
    /// <param name="currentNode">当前节点</param>
    /// <param name="previousNode">上一个节点</param>
    /// <param name="startNode">起始节点</param>
    /// <param name="endNode">结束节点</param>
    public bool GetPaths(PathNode currentNode, PathNode previousNode, PathNode startNode, PathNode endNode, int pathCount)
    {
        PathNode preNode = null;
        if (currentNode != null && previousNode != null)
        {
            // Refuses to step straight back to the node just left.
            if (currentNode == previousNode)
                return false;
        }
        // A visited node is already on the current path, so entering it again would form a loop.
        if (currentNode != null && currentNode.visited)
            return false;
        if (currentNode != null)
        {
            int i = 0;
            this.stack.Push(currentNode);
            currentNode.visited = true;

            // 寻找结束时输出
            if (currentNode == endNode)
            {
                // The end node is checked before the length limit, so a path reaching it at
                // exactly pathCount nodes is saved and shorter ones are dropped by
                // ShowAndSavePath. The end node stays pushed and marked; the caller pops it when
                // this returns true.
                ShowAndSavePath(pathCount);
                return true;
            }
            // 寻找 最大长度 不接受
            if (this.stack.Count >= pathCount)
            {
                stack.Peek().visited = false;
                stack.Pop();
                return false;
            }

            preNode = currentNode.relationNodes[i];
            while (preNode != null)
            {
                // At the root previousNode is null, so every neighbour is tried. Deeper down, the
                // start node, the node just left and any node already on the stack are skipped.
                if (previousNode != null)
                {
                    if (preNode == startNode || preNode == previousNode || IsNodeInStack(preNode))
                    {
                        i++;
                        if (i >= currentNode.relationNodes.Count)
                        {
                            preNode = null;
                        }
                        else
                        {
                            preNode = currentNode.relationNodes[i];
                        }
                        continue;
                    }
                }
                // True only when the child was the end node and left itself on the stack, so the
                // caller pops it. On false the child has already popped itself or was never
                // pushed.
                if (this.GetPaths(preNode, currentNode, startNode, endNode, pathCount))
                {
                    stack.Peek().visited = false;
                    this.stack.Pop();
                }
                i++;
                if (i >= currentNode.relationNodes.Count)
                {
                    preNode = null;
                }
                else
                {
                    preNode = currentNode.relationNodes[i];
                }
            }
            // Unmarks and removes this node after all neighbours so it can appear in other
            // branches; the method then reports false.
            stack.Peek().visited = false;
            this.stack.Pop();
        }
        return false;
    }
}
public class PathTest
{
    public static void Test()
    {
        var pathPrinter = new PathPrinter();
        var createNode = CreateRelationPath(4, 4);
        // Index 3 is row 0 column 3 and index 13 is row 3 column 1, since the list is row-major
        // with four columns.
        pathPrinter.GetPaths(createNode[3], null, createNode[3], createNode[13], 12);
        Console.Write(pathPrinter.sb.ToString());
    }
    /// <summary>
    /// 最简单的方式
    /// </summary>
    public static List<PathNode> CreateRelationPath(int rowMax, int columnMax)
    {
        var nodeList = new List<PathNode>();
        for (int i = 0; i < rowMax; i++) // 行
        {
            for (int j = 0; j < columnMax; j++) // 列数
            {
                var n = new PathNode();
                n.name = string.Format("node {0}-{1}", i, j);
                n.rowIndex = i;
                n.columIndex = j;
                nodeList.Add(n);
            }
        }

        // 添加关系
        for (int i = 0; i < rowMax; i++) // 行
        {
            for (int j = 0; j < columnMax; j++) // 列数
            {
                // Nodes are stored row-major at i * columnMax + j; in a four-column grid, row 3
                // column 1 is index 13.
                PathNode currentNode = nodeList[i * columnMax + j];
                currentNode.relationNodes = new List<PathNode>();
                // Neighbours are added up, down, left, right, and that order is the order GetPaths
                // tries them.
                if (currentNode.rowIndex - 1 >= 0) // 如果前面还有
                {
                    currentNode.relationNodes.Add(nodeList[(i - 1) * columnMax + j]);
                }
                if (currentNode.rowIndex + 1 < rowMax) // 如果后面还有
                {
                    currentNode.relationNodes.Add(nodeList[(i + 1) * columnMax + j]);
                }
                if (currentNode.columIndex - 1 >= 0) // 如果其他列有
                {
                    currentNode.relationNodes.Add(nodeList[i * columnMax + j - 1]);
                }
                if (currentNode.columIndex + 1 < columnMax) // 如果其他列有
                {
                    currentNode.relationNodes.Add(nodeList[i * columnMax + j + 1]);
                }
            }
        }
        return nodeList;
    }
}
