/*
 * Carries custom overview info, fixed at construction, and a ViewModel property that starts null
 * and can be filled in later through its setter.
 */
using Models.Overview;

namespace ViewModels.Messages
{
    public class OverviewAddOverviewCustomMessage
    {
        public OverviewAddOverviewCustomMessage(CustomOverviewInfo customOverviewInfo)
        {
            CustomOverviewInfo = customOverviewInfo;
        }

        public CustomOverviewInfo CustomOverviewInfo { get; private set; }

        public OverviewCustomViewModel ViewModel { get; set; }
    }
}
