/*
 * Drives the plan-selection and registration flow shown inside the main window. The constructor
 * creates the view model, places it on the parent controller's view model, and wires every button
 * to a command. InitAsync must then be awaited to fill the three plan cards from the license
 * service. The flow moves by switching ViewModel.ViewState and ends through _onReturn: false on
 * cancel, and true once the user is registered or a purchase has been verified.
 * SettingsHelper.Activation is read at several steps and is written only after a successful
 * registration.
 */
using Valbera.Core;
using Valbera.UI.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using CroplandWpf.Components;
using CroplandWpf.MVVM;
using Valbera.Utils;
using Valbera.License.Client;
using Valbera;

namespace Valbera.UI.Controllers
{
    public class UISelectPlanAndRegisterController
    {
        /// <summary>
        /// These are the choices offered on the registration form.
        /// </summary>
        private readonly string[] _professions = new[] { "Accountant", "Architect", "Blogger", "Designer", "Developer", "Lawyer", "Marketers", "Photographer", "Project Manager", "Writer", "Other" };
        /// <summary>
        /// This callback ends the flow. Its argument tells the caller whether the user finished
        /// registration or purchase (true) or cancelled (false).
        /// </summary>
        private readonly Action<bool> _onReturn;
        /// <summary>
        /// This is set when a paid plan is picked and is read by Purchase to build the browser URL.
        /// </summary>
        private UISelectPlanAndRegisterViewModel.Product _selectedProduct;

        public UISelectPlanAndRegisterController(UIMainWindowController parentController, int creditsRequired, int creditBalance, Action<bool> onReturn, UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans reasonsForShowingPlans = UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans.None)
        {
            _onReturn = onReturn;
            // The activation may be null. The IsAnonymous initializer then treats the user as
            // anonymous.
            var activation = SettingsHelper.Activation;
            ParentController = parentController;
            ParentController.ViewModel.UISelectPlanAndRegisterViewModel = ViewModel = new UISelectPlanAndRegisterViewModel
            {
                ViewState = UISelectPlanAndRegisterViewModel.ViewStates.SelectPlan,
                Professions = _professions,
                OnCancel = new DelegateCommand(OnCancel),
                OnStartFreePlan = new DelegateCommand(OnStartFreePlan),
                OnStartPurchasePersonalPlan = new DelegateCommand(OnStartPurchasePersonalPlan),
                OnBackToCreateRegistration = new DelegateCommand(OnBackToCreateRegistration),
                OnBackToSelectPlan = new DelegateCommand(OnBackToSelectPlan),
                OnCreateRegistration = new AsyncDelegateCommand(OnCreateRegistration),
                OnRegisterActivation = new AsyncDelegateCommand(OnRegisterActivation),
                OnFaq = new DelegateCommand(_ => ApplicationUtils.OpenWebpage(Valbera.Core.Properties.Resources.PurchaseUrl)),
                OnTalkToSales = new DelegateCommand(_ => ApplicationUtils.OpenWebpage(Valbera.Core.Properties.Resources.ContactUrl)),
                OnValidatePurchase = new AsyncDelegateCommand(OnValidatePurchase),
                OnRegisterAndValidatePurchase = new AsyncDelegateCommand(OnRegisterAndValidatePurchase),
                CreditsRequired = creditsRequired,
                CreditBalance = creditBalance,
                IsAnonymous = activation?.IsAnonymous ?? true,
                ReasonForShowingPlans = UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans.None,
                OnRestorePreviousPurchase = new DelegateCommand(OnRestorePreviousPurchase)
            };

            ViewModel.ReasonForShowingPlans = reasonsForShowingPlans;
        }

        /// <summary>
        /// Single throws if any of the three product keys is missing from the response or appears
        /// more than once. Nothing catches that here, so the exception reaches the caller of
        /// InitAsync.
        /// </summary>
        public async Task InitAsync()
        {
            var api = GetApiService();
            ApiGetProductsResponse products = await api.GetProductsAsync();
            ViewModel.FreeProduct = Convert(products.Products.Single(e => e.Key == "FREE"));
            ViewModel.Personal1MProduct = Convert(products.Products.Single(e => e.Key == "PERSONAL_1M_UNLIMITED"));
            ViewModel.Personal1YrProduct = Convert(products.Products.Single(e => e.Key == "PERSONAL_1YR_UNLIMITED"));
        }

        public UISelectPlanAndRegisterViewModel ViewModel { get; }
        public UIMainWindowController ParentController { get; }

        /// <summary>
        /// Copies the API product fields one to one into the view model's product type.
        /// </summary>
        public UISelectPlanAndRegisterViewModel.Product Convert(ApiGetProductsResponse.Product product)
        {
            return new UISelectPlanAndRegisterViewModel.Product
            {
                Unlimited = product.Unlimited,
                PriceInUsd = product.PriceInUsd,
                Name = product.Name,
                MonthlyCredits = product.MonthlyCredits,
                PurchaseUrl = product.PurchaseUrl,
                FileTypes = product.FileTypes,
                Skills = product.Skills,
            };
        }

        private void OnCancel(object args)
        {
            _onReturn.Invoke(false);
        }

        /// <summary>
        /// The free plan needs no payment, so choosing it goes straight to the registration check.
        /// </summary>
        private void OnStartFreePlan(object args)
        {
            InsightsHelper.TrackEvent("selected-free");

            CheckRegistration();
        }

        private void OnStartPurchasePersonalPlan(object args)
        {
            InsightsHelper.TrackEvent("selected-purchase");

            // The Yearly toggle picks the product. For example, Yearly true selects the card
            // loaded from "PERSONAL_1YR_UNLIMITED".
            _selectedProduct = ViewModel.Yearly ? ViewModel.Personal1YrProduct : ViewModel.Personal1MProduct;
            Purchase();
        }

        private void OnRestorePreviousPurchase(object args)
        {
            // Restoring a purchase skips plan selection and goes to the view where the activation
            // code is entered.
            ViewModel.ViewState = UISelectPlanAndRegisterViewModel.ViewStates.Register;
        }

        private void OnBackToCreateRegistration(object args)
        {
            ViewModel.ViewState = UISelectPlanAndRegisterViewModel.ViewStates.CreateRegistration;
        }

        private void OnBackToSelectPlan(object args)
        {
            ViewModel.ViewState = UISelectPlanAndRegisterViewModel.ViewStates.SelectPlan;
        }

        private async Task OnCreateRegistration(object args)
        {
            InsightsHelper.TrackEvent("init-registration");

            ViewModel.Email = ViewModel.Email?.Trim().ToLower();
            if (string.IsNullOrEmpty(ViewModel.Email) || !Validators.ValidateEmail(ViewModel.Email))
            {
                AlertHelpers.ShowWarning("Please enter a valid email.");
                return;
            }

            try
            {
                // Registering stays true while the request runs. The finally block resets it on
                // every exit, including the early return after an invalid-format error.
                ViewModel.Registering = true;
                using (new WaitCursor())
                {
                    var api = GetApiService();
                    await api.CreateRegistrationAsync(ViewModel.Email, ViewModel.Profession, CoreUtils.ClientKey.Value);
                }

                // This is reached only if CreateRegistrationAsync did not throw. The user then
                // enters the activation code in the RegisterActivation view.
                ViewModel.ViewState = UISelectPlanAndRegisterViewModel.ViewStates.RegisterActivation;
            }
            catch (ApiException apiEx)
            {
                // A format rejection from the server gets a specific message instead of the
                // generic failure dialog.
                if (apiEx.Type == ApiExceptionType.InvalidEmailFormat)
                {
                    AlertHelpers.ShowWarning($"Email '{ViewModel.Email}' is not a valid email address.");
                    return;
                }

                _FailedCreateRegistration(apiEx.Type.GetStringValue() + ":" + apiEx.Message);
            }
            catch (Exception ex)
            {
                _FailedCreateRegistration(ex.GetType().Name + ":" + ex.Message);
            }
            finally
            {
                ViewModel.Registering = false;
            }
        }

        /// <summary>
        /// A stored activation that is not anonymous ends the flow at once with true. A missing or
        /// anonymous activation sends the user to create a registration.
        /// </summary>
        private void CheckRegistration()
        {
            var activation = SettingsHelper.Activation;
            if (activation != null && !activation.IsAnonymous)
            {
                // if they are already registered,
                // no need to prompt them to register
                AfterRegistration();
            }
            else
            {
                ViewModel.ViewState = UISelectPlanAndRegisterViewModel.ViewStates.CreateRegistration;
            }
        }

        private void AfterRegistration()
        {
            _onReturn.Invoke(true);
        }

        private void Purchase()
        {
            var activation = SettingsHelper.Activation;
            // The product's purchase URL gets the current activation id as a referrer query
            // parameter. The page opens in the browser, and the view moves to ValidatePurchase,
            // where the user confirms after paying.
            var url = _selectedProduct.PurchaseUrl + "?referrer=" + activation.ActivationId;

            InsightsHelper.TrackEvent("init-purchase");

            ApplicationUtils.OpenWebpage(url);
            ViewModel.ViewState = UISelectPlanAndRegisterViewModel.ViewStates.ValidatePurchase;
        }

        /// <summary>
        /// Registered users have their registration re-verified, and the flow then returns true.
        /// Anonymous or missing activations go to the Register view to enter an activation code.
        /// </summary>
        private async Task AfterPurchase()
        {
            var activation = SettingsHelper.Activation;

            if (activation != null && !activation.IsAnonymous)
            {
                await ActivationHelper.VerifyRegistrationAsync();

                _onReturn.Invoke(true);
            }
            else
            {
                ViewModel.ViewState = UISelectPlanAndRegisterViewModel.ViewStates.Register;
            }
        }

        private async Task OnValidatePurchase(object args)
        {
            InsightsHelper.TrackEvent("validate-purchase");

            await AfterPurchase();
        }

        /// <summary>
        /// Validates the activation code and registers this machine with the license service. The
        /// code is trimmed, lowercased, and must parse as a GUID. It is sent with the fingerprint,
        /// user agent, machine name and client key, and the registration is then verified. Returns
        /// true only when both calls succeed. Every failure shows a message and returns false.
        /// </summary>
        private async Task<bool> _Register()
        {
            ViewModel.LicenseKey = ViewModel.LicenseKey?.Trim().ToLower();
            if (string.IsNullOrEmpty(ViewModel.LicenseKey) || !Validators.ValidateGuid(ViewModel.LicenseKey))
            {
                AlertHelpers.ShowWarning("Please enter a valid activation code.");
                return false;
            }

            try
            {
                ViewModel.Registering = true;
                Activation activation;
                using (new WaitCursor())
                {
                    var api = GetApiService();
                    activation = await api.RegisterAsync(new Guid(ViewModel.LicenseKey), SettingsHelper.FingerPrint.Value,
                        CoreUtils.GetUserAgent(), CoreUtils.GetMachineName(), CoreUtils.ClientKey.Value);

                    await ActivationHelper.VerifyRegistrationAsync();
                }

                // The activation is stored only after RegisterAsync and VerifyRegistrationAsync
                // have both completed without throwing.
                SettingsHelper.Activation = activation;
                return true;
            }
            catch (ApiException apiEx)
            {
                // An unknown code asks the user to retry. Too many activations offers the
                // activations page. Any other API error gets the generic failure dialog.
                if (apiEx.Type == ApiExceptionType.NotFound)
                {
                    AlertHelpers.ShowError("No account found with and activation code '" + ViewModel.LicenseKey +
                                           "'. Try again.");
                }
                else if (apiEx.Type == ApiExceptionType.OverActivationLimit)
                {
                    _AskToReviewActivations();
                }
                else
                {
                    // When GetStringValue gives null, the enum name is used instead.
                    _FailedRegister((apiEx.Type.GetStringValue() ?? apiEx.Type.ToString()) + ":" + apiEx.Message);
                }
            }
            catch (Exception ex)
            {
                _FailedRegister(ex.GetType().Name + ":" + ex.Message);
            }
            finally
            {
                ViewModel.Registering = false;
            }

            return false;
        }

        /// <summary>
        /// Finishes the flow with true only if registration succeeded. On failure the user stays on
        /// the current view.
        /// </summary>
        private async Task OnRegisterAndValidatePurchase(object args)
        {
            if (!await _Register())
            {
                return;
            }

            AfterRegistration();
        }

        /// <summary>
        /// Finishes the flow with true only if registration succeeded. On failure the user stays on
        /// the current view.
        /// </summary>
        private async Task OnRegisterActivation(object args)
        {
            if (!await _Register())
            {
                return;
            }

            AfterRegistration();
        }

        [Obsolete]
        private LicenseService GetApiService()
        {
            return new LicenseService(Valbera.Core.Properties.Resources.LicenseUrl, Valbera.Core.Properties.Resources.LicenseSecret);
        }

        private void _AskToReviewActivations()
        {
            // Yes opens the activations page in the browser. No leaves the user on the current
            // view.
            if (AlertHelpers.ShowYesNo(
                "No activations available for this account. Review activations?",
                MessageBoxIconBrushDefaultKeys.Question))
            {
                _ReviewActivations();
            }
        }

        private void _ReviewActivations()
        {
            ApplicationUtils.OpenWebpage(Valbera.Core.Properties.Resources.ActivationsUrl);
        }

        private void _FailedRegister(string error)
        {
            // The dialog text is a heading, a blank line, the error detail, another blank line,
            // and a retry prompt.
            AlertHelpers.ShowError("Failed to register." + Environment.NewLine +
                                   Environment.NewLine +
                                   error + Environment.NewLine +
                                   Environment.NewLine +
                                   "Please try again.");
        }

        private void _FailedCreateRegistration(string error)
        {
            AlertHelpers.ShowError("Failed to create registration." + Environment.NewLine +
                                   Environment.NewLine +
                                   error + Environment.NewLine +
                                   Environment.NewLine +
                                   "Please try again.");
        }
    }
}
