/*
 * Base for parameter controllers. It creates its view model lazily, fills it from the parameter,
 * then forwards model property changes to the subclass, which writes them back and raises
 * ValueChanged.
 */
using System;
using CroplandWpf.MVVM;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.UI.Parameters;
using Valbera.UI.ViewModels.Shared;

namespace Valbera.Plugins.Manifests.Parameters
{
	public abstract class ParameterController<TParameter, TModel> : IParameterController where TParameter : IParameter
		where TModel : UIParameterViewModel
	{
		private TModel _model;

		public event ValueChangedEventHandler ValueChanged;

		protected abstract TModel CreateModel();
		protected abstract void OnModelPropertyChanged(string property);

		protected TParameter Parameter { get; }
		protected TModel Model
		{
			get
			{
				// _model is assigned before SetModelFromParameter so the nested Model reads there
				// return it instead of recursing. The handler is attached afterwards, so the
				// initial fill is not passed to OnModelPropertyChanged.
				if (_model == null)
				{
					_model = CreateModel();
					SetModelFromParameter();

					_model.PropertyChanged += (s, e) =>
					{
						OnModelPropertyChanged(e.PropertyName);
					};
				}

				return _model;
			}
		}

		protected ParameterController(TParameter parameter)
		{
			Parameter = parameter;
		}

		/// <summary>
		/// Refills the model from the parameter; unlike the first fill, the property handler is
		/// attached by now.
		/// </summary>
		public void SyncModel()
		{
			SetModelFromParameter();
		}

		protected virtual void SetModelFromParameter()
		{
			Model.Title = Parameter.Title;
			Model.HasHelpLink = !string.IsNullOrEmpty(Parameter.HelpUrl) || !string.IsNullOrEmpty(Parameter.HelpTooltip);
			// A relative or malformed HelpUrl gives no Uri either.
			Model.HelpLink = new UILinkViewModel(Parameter.HelpTooltip, Uri.TryCreate(Parameter.HelpUrl, UriKind.Absolute, out var helpUrl) ? helpUrl : null, new DelegateCommand(url => OpenHelpLink((Uri)url)));
			Model.Required = Parameter.Required;
			Model.DefaultValue = Parameter.DefaultValue;
		}

		/// <summary>
		/// Does nothing when the help URL gave no absolute Uri.
		/// </summary>
		private void OpenHelpLink(Uri url)
		{
			if (url != null)
			{
				ApplicationUtils.OpenWebpage(url.OriginalString);
			}
		}

		UIParameterViewModel IParameterController.Model => Model;
		IParameter IParameterController.Parameter => Parameter;

		/// <summary>
		/// Reports the parameter's Id together with the given value.
		/// </summary>
		protected virtual void OnValueChanged(object value)
		{
			ValueChanged?.Invoke(this, new ValueChangedEventArgs(Parameter.Id, value));
		}
	}

	public class ValueChangedEventArgs : EventArgs
	{
		public string ParameterId { get; }
		public object Value { get; }

		public ValueChangedEventArgs(string parameterId, object value)
		{
			ParameterId = parameterId;
			Value = value;
		}
	}
}
