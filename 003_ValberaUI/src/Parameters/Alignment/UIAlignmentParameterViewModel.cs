/*
 * Editor state for an alignment parameter: one horizontal and one vertical alignment plus four
 * double margins, each kept in a backing field and set through the inherited Set.
 */
using Valbera.Core.Plugins.Manifests.Enums;

namespace Valbera.UI.Parameters.Alignment
{
    public class UIAlignmentParameterViewModel : UIParameterViewModel
    {
        private HorizontalAlignments _horizontalAlignmentValue;
        public HorizontalAlignments HorizontalAlignmentValue { get => _horizontalAlignmentValue; set => Set(ref _horizontalAlignmentValue, value); }

        private VerticalAlignments _verticalAlignmentValue;
        public VerticalAlignments VerticalAlignmentValue { get => _verticalAlignmentValue; set => Set(ref _verticalAlignmentValue, value); }

        private double _marginTop;
        public double MarginTop { get => _marginTop; set => Set(ref _marginTop, value); }

        private double _marginBottom;
        public double MarginBottom { get => _marginBottom; set => Set(ref _marginBottom, value); }

        private double _marginLeft;
        public double MarginLeft { get => _marginLeft; set => Set(ref _marginLeft, value); }

        private double _marginRight;
        public double MarginRight { get => _marginRight; set => Set(ref _marginRight, value); }

        /// <summary>
        /// Kept apart from the margins; switching it off leaves their values as they are.
        /// </summary>
        private bool _showMarginEditors;
        public bool ShowMarginEditors { get => _showMarginEditors; set => Set(ref _showMarginEditors, value); }
    }
}
