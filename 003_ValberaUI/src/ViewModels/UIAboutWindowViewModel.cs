/*
 * Holds what an about window shows: product, customer, credit and activation text, a debug flag,
 * four commands assigned from outside, and a ViewState that picks one of five layouts. Each backed
 * property compares the new value with its field and calls OnPropertyChanged only when the value
 * really changes, so setting the same value again stays silent.
 */
using CroplandWpf.MVVM;
using System;
using System.Windows.Input;

namespace Valbera.UI.ViewModels
{
	public class UIAboutWindowViewModel : ViewModelBase
	{
		private bool _showDebugInfo;
		private string _productName;
		private string _productExpires;
		private string _productRenews;
		private string _customerName;
		private bool _registering;
		private string _creditBalance;
		private string _activationId;
		private ViewStates _viewState;

		public ICommand OnUnregisterActivation { get; set; }

		public ICommand OnShowOpenSource { get; set; }

		public ICommand OnTellAFriend { get; set; }

		public ICommand OnShowSelectPlanAndRegister { get; set; }

		public bool ShowDebugInfo
		{
			get => _showDebugInfo;
			set
			{
				if (value == _showDebugInfo)
					return;

				_showDebugInfo = value;
				OnPropertyChanged(nameof(ShowDebugInfo));
			}
		}

		/// <summary>
		/// CompanyName, Version and ClientKey are plain auto-properties that never call
		/// OnPropertyChanged, so changing one after the view has read it raises no notification.
		/// </summary>
		public string CompanyName { get; set; }

		public string Version { get; set; }

		public string ClientKey { get; set; }

		public string ProductName
		{
			get => _productName;
			set
			{
				if (value == _productName)
					return;

				_productName = value;
				OnPropertyChanged(nameof(ProductName));
			}
		}

		public string ProductExpires
		{
			get => _productExpires;
			set
			{
				if (value == _productExpires)
					return;

				_productExpires = value;
				OnPropertyChanged(nameof(ProductExpires));
			}
		}

		public string ProductRenews
		{
			get => _productRenews;
			set
			{
				if (value == _productRenews)
					return;

				_productRenews = value;
				OnPropertyChanged(nameof(ProductRenews));
			}
		}

		public string CustomerName
		{
			get => _customerName;
			set
			{
				if (value == _customerName)
					return;

				_customerName = value;
				OnPropertyChanged(nameof(CustomerName));
			}
		}

		public bool Registering
		{
			get => _registering;
			set
			{
				if (value == _registering)
					return;

				_registering = value;
				OnPropertyChanged(nameof(Registering));
			}
		}

		public string CreditBalance
		{
			get => _creditBalance;
			set
			{
				if (value == _creditBalance)
					return;

				_creditBalance = value;
				OnPropertyChanged(nameof(CreditBalance));
			}
		}

		public string ActivationId
		{
			get => _activationId;
			set
			{
				if (value == _activationId)
					return;

				_activationId = value;
				OnPropertyChanged(nameof(ActivationId));
			}
		}

		public ViewStates ViewState
		{
			get => _viewState;
			set
			{
				if (value == _viewState)
					return;

				_viewState = value;
				OnPropertyChanged(nameof(ViewState));
			}
		}

		/// <summary>
		/// Each alias below shares the underlying value of one of the first five members, so
		/// ActivatedStandard and Credits are both 2 and compare equal. ViewState's equality check
		/// therefore treats a switch between two such names as no change.
		/// </summary>
		public enum ViewStates
		{
			Loading,
			Anonymous,
			Credits,
			Product,
			Subscription,
			// The names the controller uses for the same states.
			Default = Loading,
			ActivatedAsStandard = Anonymous,
			ActivatedStandard = Credits,
			ActivatedGrandfathered = Product,
			ActivatedLicenseKey = Subscription
		}
	}
}
