/// <summary>
/// One edge of the area and star graphs as seen from a node: the node at its other end and the
/// length of the link, which the shortest path search adds up.
/// </summary>
public class GraphNodeNeighbour
{
    public GraphNodeNeighbour(IGraphNode node, float distance)
    {
        Node = node;
        Distance = distance;
    }

    public IGraphNode Node { get; private set; }
    public float Distance { get; private set; }
}
