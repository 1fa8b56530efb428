/*
 * Header cell that sizes itself to its text. The constructor sets the name label's font size from
 * a platform-dependent named size. When a label's Text changes, the handler hides blank labels and
 * recomputes the cell Height. It does this by measuring each visible label's text at the screen
 * width minus the layout's horizontal padding.
 */
using System.Diagnostics.CodeAnalysis;

using Common;
using Common.Utilities;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry"), SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    public partial class ControlPlanHeaderCell : ViewCell
    {
        public ControlPlanHeaderCell()
        {
            InitializeComponent();

            NameLabel.FontSize = Device.GetNamedSize(CalbedexUtil.OnPlatform(NamedSize.Large, NamedSize.Medium, NamedSize.Default), NameLabel);
        }

        private void NameLabel_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes are ignored, so measuring runs only when label text may have
            // changed.
            if (e.PropertyName != Label.TextProperty.PropertyName)
                return;

            NameLabel.IsVisible = !string.IsNullOrWhiteSpace(NameLabel.Text);
            SubtitleLabel.IsVisible = !string.IsNullOrWhiteSpace(SubtitleLabel.Text);

            var deviceSizePoints = Common.DependencyServices.DependencyServiceFactory.AppUtils.GetDeviceDimensions();
            var labelWidth = (float)deviceSizePoints.Width - MainStackLayout.Padding.HorizontalThickness;

            var nameLabelHeight = !NameLabel.IsVisible ? 0 : Common.DependencyServices.DependencyServiceFactory.AppUtils.MeasureTextSize(NameLabel.Text, NameLabel.FontSize, NameLabel.FontAttributes, (float)labelWidth).Height;
            var subtitleLabelHeight = !SubtitleLabel.IsVisible ? 0 : Common.DependencyServices.DependencyServiceFactory.AppUtils.MeasureTextSize(
                                          SubtitleLabel.Text,
                                          SubtitleLabel.FontSize,
                                          SubtitleLabel.FontAttributes,
                                          (float)labelWidth).Height;

            // Sums both text heights, the vertical padding and one Spacing gap, e.g. 40 + 20 + 16
            // + 6 = 82; the gap is added even when a label is hidden.
            Height = nameLabelHeight + subtitleLabelHeight + MainStackLayout.Padding.VerticalThickness + MainStackLayout.Spacing;
        }
    }
}
