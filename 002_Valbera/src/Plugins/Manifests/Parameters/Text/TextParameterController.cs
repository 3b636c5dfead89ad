/*
 * Binds a text parameter to its view model; all six fields fill the model, and only an edited
 * Value is copied back and announced through ValueChanged.
 */
using Valbera.Core.Plugins.Manifests.Parameters.Text;
using Valbera.UI.Parameters.Text;

namespace Valbera.Plugins.Manifests.Parameters.Text
{
	public class TextParameterController : ParameterController<TextParameter, UITextParameterViewModel>
	{
		public TextParameterController(TextParameter parameter) : base(parameter)
		{
		}

		protected override UITextParameterViewModel CreateModel()
		{
			return new UITextParameterViewModel();
		}

		protected override void SetModelFromParameter()
		{
			base.SetModelFromParameter();

			Model.Value = Parameter.Value;
			Model.IsMultiline = Parameter.IsMultiline;
			Model.IsPassword = Parameter.IsPassword;
			Model.Prefix = Parameter.Prefix;
			Model.Suffix = Parameter.Suffix;
			Model.MaxLength = Parameter.MaxLength;
		}

		/// <summary>
		/// Changes in the model to multiline, password, prefix, suffix or maximum length are
		/// ignored here.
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
