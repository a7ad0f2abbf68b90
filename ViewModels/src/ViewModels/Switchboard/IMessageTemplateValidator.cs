/*
 * Validates a message templates view model and returns a list of strings.
 */
using System.Collections.Generic;

namespace ViewModels.Switchboard
{
    public interface IMessageTemplateValidator
    {
        List<string> Validate(MessageTemplatesViewModel viewModel);
    }
}
