namespace RenriRix.Enums
{
    /// <summary>
    /// The functions the portal page calls on the host. The names are what the page passes;
    /// Unknown stands for any other name.
    /// </summary>
    public enum FunctionCall
    {
        Unknown,
        Cancel,
        InsertProduct,
        SelectionToolInsert,
        SelectionToolInsertSet,
    }
}
