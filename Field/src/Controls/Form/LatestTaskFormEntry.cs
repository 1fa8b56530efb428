/*
 * Presents a task as a form cell, styled as a short stack of text lines. GetCell builds a
 * LatestTaskCell around this entry and applies its accessory type. GetLatestTaskElements turns the
 * label and the three task strings into text lines, each with a font size and colour.
 */
using Common.Controls.Form;
using System.Collections.Generic;
using Xamarin.Forms;
using System;

namespace Field.Controls.Form
{
    public class LatestTaskFormEntry : FormEntry<string>
    {
        public class TextLabel
        {
            public string Text { get; set; }
            public NamedSize FontSize { get; set; }
            public Color TextColor { get; set; }
        }

        /// <summary>
        /// This is a plain public delegate field rather than an event, so assigning it replaces any
        /// earlier handler.
        /// </summary>
        public Action Clicked;

        public string Title { get; set; }
        public string Responsible { get; set; }
        public string Description { get; set; }

        public override Cell GetCell()
        {
            var cell = new LatestTaskCell(this);
            // The accessory is applied to the new cell before it is returned.
            SetAccessoryType(cell);
            return cell;
        }

        /// <summary>
        /// Builds the label lines in a fixed order: label, title, responsible, description. Null or
        /// empty fields are skipped, so the list can be empty.
        /// </summary>
        public List<TextLabel> GetLatestTaskElements()
        {
            var elements = new List<TextLabel>();

            // Label comes from the base entry and becomes the only Medium-sized black line.
            if (!string.IsNullOrEmpty(Label))
            {
                elements.Add(new TextLabel
                {
                    Text = Label,
                    FontSize = NamedSize.Medium,
                    TextColor = Color.Black
                });
            }

            if (!string.IsNullOrEmpty(Title))
            {
                elements.Add(new TextLabel
                {
                    Text = Title,
                    FontSize = NamedSize.Small,
                    TextColor = Color.Gray
                });
            }

            if (!string.IsNullOrEmpty(Responsible))
            {
                elements.Add(new TextLabel
                {
                    Text = Responsible,
                    FontSize = NamedSize.Small,
                    TextColor = Color.Gray
                });
            }

            if (!string.IsNullOrEmpty(Description))
            {
                elements.Add(new TextLabel
                {
                    Text = Description,
                    FontSize = NamedSize.Micro,
                    TextColor = Color.Gray
                });
            }

            // For example, with only Title and Description set, this returns two lines: Title in
            // Small gray, then Description in Micro gray.
            return elements;
        }
    }
}
