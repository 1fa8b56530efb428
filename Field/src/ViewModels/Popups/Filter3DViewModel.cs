/*
 * Builds the single form section of a filter picker: an "Entire model" entry followed by one entry
 * per filter in Filters, with a checkmark on the active choice. A click is reported through
 * FilterSelected with the chosen filter, or with null for the entire model.
 */
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Service;
using System;
using System.Collections.Generic;

namespace Field.ViewModels.Popups
{
    internal class Filter3DViewModel : ViewModelBase
    {
        public EventHandler<BIMProxy.ViewElementFilter> FilterSelected;
        public List<BIMProxy.ViewElementFilter> Filters { get; set; }
        public int? CurrentFilterID { get; set; }
        public Models.BimSelection Selection { get; set; }

        public Filter3DViewModel()
        {
            PageTitle = L.T("Select");
        }

        public List<FormSection> GetSections()
        {
            FormSection section = new FormSection();
            // A null, zero or negative CurrentFilterID marks the entire model as the current
            // choice.
            section.Children.Add(new NavigateFormEntry
            {
                CellAccessory = ((CurrentFilterID ?? 0) <= 0).BoolToCheckmark(),
                Label = L.T("Entire model"),
                Image = "FullModel.png",
                Clicked = FullModelClicked,
            });

            // A null Filters list yields only the entire-model entry.
            foreach (BIMProxy.ViewElementFilter filter in Filters ?? new List<BIMProxy.ViewElementFilter>())
            {
                section.Children.Add(new NavigateFormEntry
                {
                    CellAccessory = (CurrentFilterID == filter.ID).BoolToCheckmark(),
                    ImageBytes = filter.Icon,
                    Label = filter.Name,
                    Clicked = () =>
                    {
                        // Each closure captures its own foreach variable, so a click passes the
                        // filter of that entry.
                        FilterSelected.Invoke(this, filter);
                    }
                });
            }

            List<FormSection> sections = new List<FormSection>() { section };

            return sections;
        }

        private void FullModelClicked()
        {
            FilterSelected?.Invoke(this, null);
        }
    }
}
