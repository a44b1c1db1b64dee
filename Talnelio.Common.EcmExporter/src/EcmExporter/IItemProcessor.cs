namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Pre and post hooks run around each item; the overloads without an Item run once around the
    /// whole batch.
    /// </summary>
    public interface IItemProcessor
    {
        // to be called by migrator
        bool PostProcessItem(Item item, params object[] args);
        bool PreProcessItem(Item item, params object[] args);
        bool PostProcessItem(params object[] args);
        bool PreProcessItem(params object[] args);

        // to be inserted into migration configuration
        string Title { get; }
        string Description { get; }
    }
}
