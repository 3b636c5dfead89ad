/*
 * Controller for a hidden parameter: only the base class's shared fields reach the model, and no
 * model edit is written back or raised as a value change.
 */
using Valbera.Core.Plugins.Manifests.Parameters.Hidden;
using Valbera.UI.Parameters.Hidden;

namespace Valbera.Plugins.Manifests.Parameters.Hidden
{
	public class HiddenParameterController : ParameterController<HiddenParameter, UIHiddenParameterViewModel>
	{
		public HiddenParameterController(HiddenParameter parameter) : base(parameter)
		{
		}

		protected override UIHiddenParameterViewModel CreateModel()
		{
			return new UIHiddenParameterViewModel();
		}

		protected override void OnModelPropertyChanged(string property)
		{
		}
	}
}
