/*
 * One markup shape on a drawing: its BuildMarkupShapeTypeEnum type, a uint Color, a flat list of
 * double Coordinates, a label and optional styling values.
 */
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DrawingMarkup
    {
        public BuildMarkupShapeTypeEnum ShapeType { get; set; }

        public uint Color { get; set; }

        /// <summary>
        /// A flat list of doubles; this class sets no rule on how many values a shape needs.
        /// </summary>
        public List<double> Coordinates { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Label position, attachment position, font size, line thickness, arrow head length and
        /// measurement offsets are all double?, and are null when unset.
        /// </summary>
        public double? LabelPositionU { get; set; }
        public double? LabelPositionV { get; set; }
        
        public double? LabelAttachmentPositionU { get; set; }
        public double? LabelAttachmentPositionV { get; set; }

        public double? FontSize { get; set; }

        public double? LineThickness { get; set; }

        public double? ArrowHeadLength { get; set; }

        public double? MeasurementOffsetVecX { get; set; }

        public double? MeasurementOffsetVecY { get; set; }
        public APP_DrawingMarkup()
        {
        }
    }
}
