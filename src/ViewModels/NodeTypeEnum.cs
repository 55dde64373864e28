namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// Kind of a node in the class-type tree: an exchange (or portfolio) node, or a class node
    /// below it. Only class nodes are returned by GetSelected and GetAllSymbol.
    /// </summary>
    public enum NodeTypeEnum
    {
        Exchange,
        Class
    }
}
