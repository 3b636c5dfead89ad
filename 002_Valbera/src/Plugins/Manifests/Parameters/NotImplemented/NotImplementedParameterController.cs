/*
 * Controller for NotImplementedParameter: its model gets only the base class's shared fields, and
 * OnModelPropertyChanged ignores every change, so no value change is ever raised.
 */
using Valbera.Core.Plugins.Manifests.Parameters.NotImplemented;
using Valbera.UI.Parameters.NotImplemented;

namespace Valbera.Plugins.Manifests.Parameters.NotImplemented
{
	public class NotImplementedParameterController : ParameterController<NotImplementedParameter, UINotImplementedParameterViewModel>
	{
		public NotImplementedParameterController(NotImplementedParameter parameter) : base(parameter)
		{
		}

		protected override UINotImplementedParameterViewModel CreateModel()
		{
			return new UINotImplementedParameterViewModel();
		}

		protected override void OnModelPropertyChanged(string property)
		{
		}
	}
}
