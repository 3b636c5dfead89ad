/*
 * Links a color parameter to its view model, copying the color and tooltip out of the parameter.
 * Only edits to the color are written back and reported.
 */
using Valbera.Core.Plugins.Manifests.Parameters.Color;
using Valbera.UI.Parameters.Color;

namespace Valbera.Plugins.Manifests.Parameters.Color
{
    public class ColorParameterController : ParameterController<ColorParameter, UIColorParameterViewModel>
    {
        public ColorParameterController(ColorParameter parameter)
            : base(parameter)
        {
        }

        protected override UIColorParameterViewModel CreateModel()
        {
            return new UIColorParameterViewModel();
        }

        protected override void SetModelFromParameter()
        {
            base.SetModelFromParameter();

            Model.Value   = Parameter.Value;
            // ToolTip flows one way only. OnModelPropertyChanged ignores it, so a tooltip set on
            // the model never reaches the parameter.
            Model.ToolTip = Parameter.ToolTip;
        }

        protected override void OnModelPropertyChanged(string property)
        {
            if (property == "Value")
            {
                Parameter.Value = Model.Value;
                base.OnValueChanged(Parameter.Value);
            }
        }
    }
}
