/*
 * Keeps an alignment parameter and its UI view model in step in both directions.
 * SetModelFromParameter copies seven values into the model: horizontal and vertical alignment, the
 * four margins and the margin-editor visibility flag. OnModelPropertyChanged writes the one
 * changed model property back to the parameter and reports the new value through OnValueChanged.
 * CreateModel only supplies an empty view model, so it has no values until SetModelFromParameter
 * runs.
 */
using Valbera.Core.Plugins.Manifests.Enums;
using Valbera.Core.Plugins.Manifests.Parameters.Alignment;
using Valbera.UI.Parameters.Alignment;

namespace Valbera.Plugins.Manifests.Parameters.Alignment
{
    public class AlignmentParameterController : ParameterController<AlignmentParameter, UIAlignmentParameterViewModel>
    {
        public AlignmentParameterController(AlignmentParameter parameter)
            : base(parameter)
        {
        }

        protected override UIAlignmentParameterViewModel CreateModel()
        {
            return new UIAlignmentParameterViewModel();
        }

        protected override void SetModelFromParameter()
        {
            // The base copy runs first, and the alignment-specific values are layered on top of
            // it.
            base.SetModelFromParameter();

            this.Model.HorizontalAlignmentValue = Parameter.HorizontalAlignmentValue;
            this.Model.VerticalAlignmentValue = Parameter.VerticalAlignmentValue;
            this.Model.MarginTop = Parameter.MarginTop;
            this.Model.MarginBottom = Parameter.MarginBottom;
            this.Model.MarginLeft = Parameter.MarginLeft;
            this.Model.MarginRight = Parameter.MarginRight;
            // ShowMarginEditors is stored on the parameter, so whether the margin editors are
            // shown is kept and reported like any other value.
            this.Model.ShowMarginEditors = Parameter.ShowMarginEditors;
        }

        /// <summary>
        /// Properties are matched by literal name strings. If a view-model property is renamed
        /// without changing its string here, its edits stop reaching the parameter and raise no
        /// notification. Each branch passes only that single field's value to OnValueChanged, not
        /// the whole alignment.
        /// </summary>
        protected override void OnModelPropertyChanged(string property)
        {
            if (property == "HorizontalAlignmentValue")
            {
                this.Parameter.HorizontalAlignmentValue = this.Model.HorizontalAlignmentValue;
                this.OnValueChanged(this.Parameter.HorizontalAlignmentValue);
            }
            if (property == "VerticalAlignmentValue")
            {
                this.Parameter.VerticalAlignmentValue = this.Model.VerticalAlignmentValue;
                this.OnValueChanged(this.Parameter.VerticalAlignmentValue);
            }
            if (property == "MarginTop")
            {
                this.Parameter.MarginTop = this.Model.MarginTop;
                this.OnValueChanged(this.Parameter.MarginTop);
            }
            if (property == "MarginBottom")
            {
                this.Parameter.MarginBottom = this.Model.MarginBottom;
                this.OnValueChanged(this.Parameter.MarginBottom);
            }
            if (property == "MarginLeft")
            {
                this.Parameter.MarginLeft = this.Model.MarginLeft;
                this.OnValueChanged(this.Parameter.MarginLeft);
            }
            if (property == "MarginRight")
            {
                this.Parameter.MarginRight = this.Model.MarginRight;
                this.OnValueChanged(this.Parameter.MarginRight);
            }
            if (property == "ShowMarginEditors")
            {
                this.Parameter.ShowMarginEditors = this.Model.ShowMarginEditors;
                this.OnValueChanged(this.Parameter.ShowMarginEditors);
            }
        }
    }
}
