/*
 * Checks, without starting the program, that changing the script while OverviewViewModel is
 * editing a queue's script redraws that queue exactly once and keeps it as ScriptItem.
 */
using Communicator.Services.DTO;
using Models;
using Xunit;

namespace Communicator.Tests.ViewModels
{
    public class OverviewScriptTests
    {
        [Fact]
        public void EditingAQueueScriptRedrawsItsPreview()
        {
            var queue = new OverviewQueue(new QueueElement(null, new Queue { Extension = 600 })) { Script = "<%Calls%>" };
            var viewModel = new global::ViewModels.OverviewViewModel(null);
            viewModel.EditScript(queue);
            int redraws = 0;
            // The redraw counter is attached after EditScript, so only the later Script change is
            // counted.
            queue.GenerateGridAction = () => redraws++;

            viewModel.Script = "<%Calls%>|<%Agents%>";

            Assert.Equal(1, redraws);
            Assert.Same(queue, viewModel.ScriptItem);
        }
    }
}
