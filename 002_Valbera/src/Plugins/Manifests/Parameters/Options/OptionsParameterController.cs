/*
 * Shows an options parameter's items as a list of view models and keeps the selected one in step
 * with Parameter.Value, using a two-way map between items and their view models.
 */
using System.Collections.ObjectModel;
using Valbera.Core.Plugins.Manifests.Parameters.Options;
using Valbera.Core.Plugins.Manifests.Parameters.Shared;
using Valbera.UI.Parameters.Options;
using Valbera.UI.Parameters.Shared;
using Valbera.Utils;

namespace Valbera.Plugins.Manifests.Parameters.Options
{
	public class OptionsParameterController : ParameterController<OptionsParameter, UIOptionsParameterViewModel>
	{
		private Map<IListParameterItem, UIListParameterItemViewModel> _itemsMap;
		/// <summary>
		/// True while SetModelFromParameter rebuilds the list, so the selection it assigns is not
		/// echoed back into the parameter.
		/// </summary>
		private bool _syncing;

		public OptionsParameterController(OptionsParameter parameter) : base(parameter)
		{
		}

		protected override UIOptionsParameterViewModel CreateModel()
		{
			return new UIOptionsParameterViewModel();
		}

		protected override void SetModelFromParameter()
		{
			base.SetModelFromParameter();

			_syncing = true;
			// An item with a null or empty title is shown by its Id's string form.
			_itemsMap = Parameter.Items.ToMap(item => new UIListParameterItemViewModel
			{
				Title = !string.IsNullOrEmpty(item.Title)
					? item.Title
					: item.Id.ToString()
			});

			Model.Items = new ObservableCollection<UIListParameterItemViewModel>(_itemsMap.Forward);
			Model.SelectedItem = Parameter.Value != null ? _itemsMap.Forward[Parameter.Value] : null;
			_syncing = false;
		}

		protected override void OnModelPropertyChanged(string property)
		{
			if (property == nameof(Model.SelectedItem) && !_syncing)
			{
				Parameter.Value = Model.SelectedItem != null ? _itemsMap.Reverse[Model.SelectedItem] : null;
				// The event carries the chosen item's Id, or null when nothing is selected.
				OnValueChanged(Parameter.Value?.Id);
			}
		}
	}
}
