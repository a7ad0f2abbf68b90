/*
 * Carries a single MakeGrid flag, given at construction and settable later.
 */
namespace ViewModels.Messages
{
    public class OverviewSaveMessage
    {
        public OverviewSaveMessage(bool makeGrid)
        {
            MakeGrid = makeGrid;
        }

        public bool MakeGrid { get; set; }
    }
}
