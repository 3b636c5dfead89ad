/*
 * Backs a list-editing view with a title, a string collection, the selected index and a remove
 * command assigned from outside.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CroplandWpf.MVVM;
using Valbera.Utils;

namespace Valbera.UI.ViewModels
{
	public class UIManageListViewModel : ViewModelBase
	{
		private string _title;
		private ObservableCollection<string> _list;
		/// <summary>
		/// Starts at -1, meaning no selection, until the view sets an index.
		/// </summary>
		private int _selectedIndex = -1;

		public ICommand OnRemove { get; set; }

		public string Title
		{
			get { return _title; }
			set
			{
				if (value == _title)
				{
					return;
				}
				_title = value;
				OnPropertyChanged("Title");
			}
		}

		public int SelectedIndex
		{
			get => _selectedIndex;
			set
			{
				if (value == _selectedIndex)
					return;

				_selectedIndex = value;
				OnPropertyChanged(nameof(SelectedIndex));
			}
		}

		public ObservableCollection<string> List
		{
			get { return _list; }
			set
			{
				// object.Equals compares the collections by reference and handles nulls, so only a
				// different instance raises the notification.
				if (Equals(value, _list))
				{
					return;
				}
				_list = value;
				OnPropertyChanged("List");
			}
		}
	}
}
