/*
 * The rules a message template must keep before it is saved. In namespace Models.Interfaces,
 * where ViewModelLocator looks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Switchboard;

namespace Models.Interfaces
{
    /// <summary>
    /// Collects every failed rule rather than stopping at the first.
    /// </summary>
    public class MessageTemplateValidator : IMessageTemplateValidator
    {
        /// <summary>The problems found, translated; empty when the template may be saved.</summary>
        public List<string> Validate(MessageTemplatesViewModel viewModel)
        {
            var errors = new List<string>();
            // The trimmed name is used for both the emptiness and the duplicate checks, so " Sales
            // " clashes with "sales" regardless of case.
            string name = viewModel.Name?.Trim();
            // Duplicates are counted only among templates other than the one being edited, and
            // only of the same kind: company templates (EmployeeID null) against company
            // templates, personal ones against personal ones.
            if (string.IsNullOrEmpty(name))
                errors.Add("The template needs a name");
            else if (viewModel.Templates.Any(t => t != viewModel.EditedTemplate && string.Equals(t.DTO.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase)
                                                  && (t.DTO.EmployeeID == null) == viewModel.IsCompanyTemplate))
                errors.Add("A template with this name already exists");
            if (string.IsNullOrWhiteSpace(viewModel.Text))
                errors.Add("The template needs a text");
            // && binds tighter than ||, so a template counts as being for others when it is a
            // company template, or when it is new with employees selected. Editing a personal
            // template does not count.
            bool forOthers = viewModel.IsCompanyTemplate || viewModel.EditedTemplate == null && viewModel.SelectedEmployees.Any();
            if (forOthers && !viewModel.CanEditCompanyTemplates)
                errors.Add("You may not write templates for others");
            if (!viewModel.IsCompanyTemplate && viewModel.SelectedCompanyLocations.Any())
                errors.Add("Only a company template can be limited to locations");
            // Rules add English keys; translation happens once at the end.
            return errors.Select(StaticTranslations.Instance.Translate).ToList();
        }
    }
}
