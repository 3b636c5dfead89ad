/*
 * Holds the state for a plan-selection and registration flow: three Product offers, a Yearly
 * toggle, credit and count figures, the current ViewStates step, the reason plans are shown, and
 * user entries such as email, license key and profession. Commands and the parent window model are
 * assigned from outside. Setters skip equal values and also renotify the derived properties that
 * read them, which keeps PersonalYearlyDiscount, PersonalMonthlyPrice and FreePlanEnabled current.
 * Validation follows INotifyDataErrorInfo over a dictionary of messages keyed by property name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using CroplandWpf.MVVM;

namespace Valbera.UI.ViewModels
{
    public class UISelectPlanAndRegisterViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// ViewState holds one of these steps; a new instance starts at SelectPlan, the enum's zero
        /// value.
        /// </summary>
        public enum ViewStates
        {
            SelectPlan,
            CreateRegistration,
            Register,
            CompletePurchase,
            ValidatePurchase,
            RegisterActivation
        }

        /// <summary>
        /// These values give the reason plans are offered. None is the zero value and so the
        /// initial ReasonForShowingPlans; UnlimitedSkillJobCreditLimit turns FreePlanEnabled off.
        /// </summary>
        public enum ReasonsForShowingPlans
        {
            None,
            NotEnoughCredits,
            NotAllowedToConvertMoreThanOne,
            UnlimitedSkillJobCreditLimit
        }

        private Product _freeProduct;
        private Product _personal1MProduct;
        private Product _personal1YrProduct;
        private bool _yearly;
        private int _creditsRequired;
        private int _creditBalance;
        private int _skills;
        private int _fileTypes;
        private ViewStates _viewState;
        private ReasonsForShowingPlans _reasonForShowingPlans;
        private bool _registering;
        private bool _isAnonymous;
        private string _email;
        private string _licenseKey;
        private string _professions;

        /// <summary>
        /// Every command is settable and stays null until the owner assigns it.
        /// </summary>
        public ICommand OnCancel { get; set; }
        public ICommand OnStartFreePlan { get; set; }
        public ICommand OnStartPurchasePersonalPlan { get; set; }
        public ICommand OnBackToCreateRegistration { get; set; }
        public ICommand OnBackToSelectPlan { get; set; }
        public ICommand OnRegisterActivation { get; set; }
        public ICommand OnCreateRegistration { get; set; }
        public ICommand OnFaq { get; set; }
        public ICommand OnTalkToSales { get; set; }
        public ICommand OnValidatePurchase { get; set; }
        public ICommand OnRegisterAndValidatePurchase { get; set; }
        public ICommand OnRestorePreviousPurchase { get; set; }

        public UIMainWindowViewModel ParentViewModel { get; set; }

        public Product FreeProduct
        {
            get => _freeProduct;
            set
            {
                // Product has no == overload, so this compares references; a new instance with
                // equal fields still notifies.
                if (value == _freeProduct) return;
                _freeProduct = value;
                OnPropertyChanged("FreeProduct");
            }
        }

        public Product Personal1MProduct
        {
            get => _personal1MProduct;
            set
            {
                if (value == _personal1MProduct) return;
                _personal1MProduct = value;
                // Both price strings are computed from both products, so they are renotified here.
                OnPropertyChanged("Personal1MProduct");
                OnPropertyChanged("PersonalYearlyDiscount");
                OnPropertyChanged("PersonalMonthlyPrice");
            }
        }

        public Product Personal1YrProduct
        {
            get => _personal1YrProduct;
            set
            {
                if (value == _personal1YrProduct) return;
                _personal1YrProduct = value;
                OnPropertyChanged("Personal1YrProduct");
                OnPropertyChanged("PersonalYearlyDiscount");
                OnPropertyChanged("PersonalMonthlyPrice");
            }
        }

        public bool Yearly
        {
            get => _yearly;
            set
            {
                if (value == _yearly) return;
                _yearly = value;
                OnPropertyChanged("Yearly");
                // Both derived strings are raised; PersonalMonthlyPrice uses this flag to choose
                // the yearly or the monthly price.
                OnPropertyChanged("PersonalYearlyDiscount");
                OnPropertyChanged("PersonalMonthlyPrice");
            }
        }

        /// <summary>
        /// True only for anonymous users outside the UnlimitedSkillJobCreditLimit case; the
        /// IsAnonymous and ReasonForShowingPlans setters renotify it.
        /// </summary>
        public bool FreePlanEnabled => IsAnonymous && ReasonForShowingPlans != ReasonsForShowingPlans.UnlimitedSkillJobCreditLimit;

        /// <summary>
        /// Empty until both products are set. It compares the yearly price with twelve monthly
        /// ones: a monthly price of 10 and a yearly price of 96 give 96/10/12 = 0.8, and
        /// (1-0.8)*100 rounds to 20, shown as '-20%'. Invariant culture keeps the number free of
        /// locale formatting.
        /// </summary>
        public string PersonalYearlyDiscount => _personal1YrProduct == null || _personal1MProduct == null
            ? ""
            : ("-" + Convert.ToString(Math.Round((1 - _personal1YrProduct.PriceInUsd / _personal1MProduct.PriceInUsd / 12) * 100,0), CultureInfo.InvariantCulture) + "%");

        /// <summary>
        /// Empty until both products are set. A yearly price of 96 gives 96/12 = 8, formatted as
        /// '8.00' and trimmed to '8'; a monthly 9.99 stays '9.99'. N2 uses the current culture, so
        /// the '.00' trim only matches where the decimal separator is a period, and group
        /// separators may appear, as in '1,234.50'.
        /// </summary>
        public string PersonalMonthlyPrice => _personal1YrProduct == null || _personal1MProduct == null
            ? ""
            : Math.Round((Yearly ? _personal1YrProduct.PriceInUsd / 12 : _personal1MProduct.PriceInUsd), 2).ToString("N2").Replace(".00","");


        /// <summary>
        /// Plain notifying numbers for display; no derived property in this class reads them.
        /// </summary>
        public int CreditsRequired
        {
            get => _creditsRequired;
            set
            {
                if (value == _creditsRequired) return;
                _creditsRequired = value;
                OnPropertyChanged("CreditsRequired");
            }
        }

        public int CreditBalance
        {
            get => _creditBalance;
            set
            {
                if (value == _creditBalance) return;
                _creditBalance = value;
                OnPropertyChanged("CreditBalance");
            }
        }

        public int Skills
        {
            get => _skills;
            set
            {
                if (value == _skills) return;
                _skills = value;
                OnPropertyChanged("Skills");
            }
        }

        public int FileTypes
        {
            get => _fileTypes;
            set
            {
                if (value == _fileTypes) return;
                _fileTypes = value;
                OnPropertyChanged("FileTypes");
            }
        }

        /// <summary>
        /// Changing the step notifies only ViewState itself.
        /// </summary>
        public ViewStates ViewState
        {
            get => _viewState;
            set
            {
                if (value == _viewState) return;
                _viewState = value;
                OnPropertyChanged("ViewState");
            }
        }

        public ReasonsForShowingPlans ReasonForShowingPlans
        {
            get => _reasonForShowingPlans;
            set
            {
                if (value == _reasonForShowingPlans) return;
                _reasonForShowingPlans = value;
                OnPropertyChanged("ReasonForShowingPlans");
                OnPropertyChanged("FreePlanEnabled");
            }
        }

        public bool Registering
        {
            get => _registering;
            set
            {
                if (value == _registering) return;
                _registering = value;
                OnPropertyChanged("Registering");
            }
        }

        public bool IsAnonymous
        {
            get => _isAnonymous;
            set
            {
                if (value == _isAnonymous) return;
                _isAnonymous = value;
                OnPropertyChanged("IsAnonymous");
                OnPropertyChanged("FreePlanEnabled");
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (value == _email) return;
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public string LicenseKey
        {
            get => _licenseKey;
            set
            {
                if (value == _licenseKey) return;
                _licenseKey = value;
                OnPropertyChanged("LicenseKey");
            }
        }

        /// <summary>
        /// Plain auto-property that, unlike the other properties, raises no change notification.
        /// </summary>
        public string[] Professions { get; set; }

        /// <summary>
        /// Backed by the field _professions, it holds the single chosen entry as a string.
        /// </summary>
        public string Profession
        {
            get => _professions;
            set
            {
                if (value == _professions) return;
                _professions = value;
                OnPropertyChanged("Profession");
            }
        }

        /// <summary>
        /// Messages per property name; HasErrors and GetErrors read this dictionary.
        /// </summary>
        private readonly Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();

        public IEnumerable GetErrors(string propertyName)
        {
            // Null or empty names, which INotifyDataErrorInfo uses for object-level errors, and
            // names with no entry give null instead of an empty list.
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName))
                return null;
            return _validationErrors[propertyName];
        }

        /// <summary>
        /// True while any property has an entry, even if that entry's collection is empty.
        /// </summary>
        public bool HasErrors => _validationErrors.Count > 0;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            // The null-conditional call skips raising when nobody has subscribed.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One purchasable plan as plain data; PriceInUsd feeds the discount and monthly price
        /// strings.
        /// </summary>
        public class Product
        {
            public string Name { get; set; }
            public int MonthlyCredits { get; set; }
            public double PriceInUsd { get; set; }
            public bool Unlimited { get; set; }
            public string PurchaseUrl { get; set; }
            public int FileTypes { get; set; }
            public int Skills { get; set; }
        }


        
    }
}
