/*
 * Binds a slider parameter to its view model. Step, range and tooltip format go one way into the
 * model, while Value goes both ways.
 */
using Valbera.Core.Plugins.Manifests.Parameters.Slider;
using Valbera.UI.Parameters.Slider;

namespace Valbera.Plugins.Manifests.Parameters.Slider
{
	public class SliderParameterController : ParameterController<SliderParameter, UISliderParameterViewModel>
	{
		public SliderParameterController(SliderParameter parameter) : base(parameter)
		{
		}

		protected override UISliderParameterViewModel CreateModel()
		{
			return new UISliderParameterViewModel();
		}

		protected override void SetModelFromParameter()
		{
			base.SetModelFromParameter();

			Model.Step = Parameter.Step;
			Model.Value = Parameter.Value;
			// The parameter's Minimum and Maximum map to the model's Min and Max.
			Model.Min = Parameter.Minimum;
			Model.Max = Parameter.Maximum;
			Model.ToolTipFormat = Parameter.ToolTipFormat;
		}

		protected override void OnModelPropertyChanged(string property)
		{
			// Only a Value change updates the parameter and raises ValueChanged.
			if (property == nameof(Model.Value))
			{
				Parameter.Value = Model.Value;
				OnValueChanged(Parameter.Value);
			}
		}
	}
}
