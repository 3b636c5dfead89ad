/*
 * Uses the same list binding as the options controller, with one difference: each fill from the
 * parameter also raises ValueChanged with the current item's Id, so listeners get the value even
 * when the user changed nothing.
 */
using System.Collections.ObjectModel;
using Valbera.Core.Plugins.Manifests.Parameters.Select;
using Valbera.Core.Plugins.Manifests.Parameters.Shared;
using Valbera.UI.Parameters.Select;
using Valbera.UI.Parameters.Shared;
using Valbera.Utils;

namespace Valbera.Plugins.Manifests.Parameters.Select
{
	public class SelectParameterController : ParameterController<SelectParameter, UISelectParameterViewModel>
	{
		private Map<IListParameterItem, UIListParameterItemViewModel> _itemsMap;
		/// <summary>
		/// Set only while the list is rebuilt, so the selection assigned there is not written back
		/// into the parameter.
		/// </summary>
		private bool _syncing;

		public SelectParameterController(SelectParameter parameter) : base(parameter)
		{
		}

		protected override UISelectParameterViewModel CreateModel()
		{
			return new UISelectParameterViewModel();
		}

		protected override void SetModelFromParameter()
		{
			base.SetModelFromParameter();

			_syncing = true;
			_itemsMap = Parameter.Items.ToMap(item => new UIListParameterItemViewModel
			{
				Title = !string.IsNullOrEmpty(item.Title)
					? item.Title
					: item.Id.ToString()
			});

			Model.Items = new ObservableCollection<UIListParameterItemViewModel>(_itemsMap.Forward);
			Model.SelectedItem = Parameter.Value != null ? _itemsMap.Forward[Parameter.Value] : null;
			_syncing = false;

			// Raised after _syncing is cleared; the value is null when the parameter has no
			// selection.
			OnValueChanged(Parameter.Value?.Id);
		}

		protected override void OnModelPropertyChanged(string property)
		{
			if (property == nameof(Model.SelectedItem) && !_syncing)
			{
				Parameter.Value = Model.SelectedItem != null ? _itemsMap.Reverse[Model.SelectedItem] : null;
				OnValueChanged(Parameter.Value?.Id);
			}
		}
	}
}
