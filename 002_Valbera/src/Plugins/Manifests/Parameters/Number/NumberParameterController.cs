/*
 * Binds a number parameter to its view model; all six fields go to the model, but only Value comes
 * back.
 */
using Valbera.Core.Plugins.Manifests.Parameters.Number;
using Valbera.UI.Parameters.Number;

namespace Valbera.Plugins.Manifests.Parameters.Number
{
	public class NumberParameterController : ParameterController<NumberParameter, UINumberParameterViewModel>
	{
		public NumberParameterController(NumberParameter parameter) : base(parameter)
		{
		}

		protected override UINumberParameterViewModel CreateModel()
		{
			return new UINumberParameterViewModel();
		}

		protected override void SetModelFromParameter()
		{
			base.SetModelFromParameter();

			Model.Value = Parameter.Value;
			Model.Minimum = Parameter.Minimum;
			Model.Maximum = Parameter.Maximum;
			Model.Increment = Parameter.Increment;
			Model.Prefix = Parameter.Prefix;
			Model.Suffix = Parameter.Suffix;
		}

		/// <summary>
		/// Changes to Minimum, Maximum, Increment, Prefix or Suffix are ignored; only a Value
		/// change updates the parameter and raises ValueChanged with the new number.
		/// </summary>
		protected override void OnModelPropertyChanged(string property)
		{
			if (property == nameof(Model.Value))
			{
				Parameter.Value = Model.Value;
				OnValueChanged(Parameter.Value);
			}
		}
	}
}
