/*
 * Builds and runs the About window. The constructor creates the view model with its commands and
 * fixed details, binds it to the view, and on Loaded verifies registration again before filling in
 * either a credit balance or the product details, depending on the current product key. For FREE
 * or ANONYMOUS products, a background task animates dots while the credit balance is fetched. Both
 * share _balanceCts, which is cancelled once the fetch ends or when the window closes.
 * Unregistering asks the license service and then stores a new anonymous activation; if an
 * ApiException occurs, the user may reset the activation anyway.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using CroplandWpf.Components;
using CroplandWpf.MVVM;
using Valbera.License.Client;
using Valbera.Properties;
using Valbera.UI.Views;
using Valbera.UI.ViewModels;
using Valbera.Core;
using CoreResources = Valbera.Core.Properties.Resources;
using Valbera.Utils;
using Valbera.Analytics;

namespace Valbera.UI.Controllers
{
    public class UIAboutWindowController : IWindowController
    {

        /// <summary>
        /// Created only on the FREE/ANONYMOUS path, so it stays null for licensed products; that is
        /// why Closing uses a null-conditional cancel.
        /// </summary>
        public CancellationTokenSource _balanceCts = null;



        public UIAboutWindow View { get; } 

        public UIAboutWindowViewModel ViewModel { get; }



        private UIMainWindowController _mainWindowController;


        public UIAboutWindowController(UIMainWindowController mainWindowController)
        {
            _mainWindowController = mainWindowController;


            ViewModel = new UIAboutWindowViewModel()
            {
                OnUnregisterActivation = new AsyncDelegateCommand(OnUnregisterActivation),
                OnShowOpenSource = new DelegateCommand((_ =>
                {
                    ApplicationUtils.OpenWebpage(Valbera.Properties.Resources.OpenSourceUrl);
                })),
                OnShowSelectPlanAndRegister = new AsyncDelegateCommand(OnShowSelectPlanAndRegister),
                OnTellAFriend = new DelegateCommand(OnTellAFriend),
                CompanyName = CoreResources.CompanyName,
                Version = CoreUtils.GetApplicationVersion().ToString(),
                ClientKey = CoreUtils.ClientKey.Value,
                ViewState = UIAboutWindowViewModel.ViewStates.Default,
                ActivationId = SettingsHelper.Activation?.ActivationId.ToString()
            };

            View = new UIAboutWindow()
            {
                DataContext = ViewModel
            };

            Tracker.TrackScreenView("/about/");

            View.Loaded += async (sender, args) =>
            {

                // Awaited first, so the activation read next is taken only after verification has
                // finished.
                await ActivationHelper.VerifyRegistrationAsync();
                var activation = SettingsHelper.Activation;
                var currentProduct = activation.CurrentProduct;
                var productKey = currentProduct.Key;

                ViewModel.CustomerName = activation.CustomerName;

                if (productKey == "FREE" || productKey == "ANONYMOUS")
                {


                    // FREE shows ActivatedStandard; ANONYMOUS shows ActivatedAsStandard.
                    ViewModel.ViewState = productKey == "FREE"
                    ? UIAboutWindowViewModel.ViewStates.ActivatedStandard
                    : UIAboutWindowViewModel.ViewStates.ActivatedAsStandard;


                    var licenseService = ActivationHelper.GetLicenseService();
                    _balanceCts = new CancellationTokenSource();

                    var _loadCreditsTask = Task.Run(async () =>
                    {
                        // Cycles the balance text through ".", "..", "..." every 500 ms; the only
                        // exit is the return on cancellation, so this task does not finish by
                        // itself.
                        while(true)
                        {
                            for (int i = 1; i <= 3; i++)
                            {
                                if (_balanceCts.IsCancellationRequested == false)
                                {
                                    ViewModel.CreditBalance = new string('.', i);
                                }
                                else
                                {
                                    return;
                                }

                                // ContinueWith absorbs the cancellation of the delay, so the loop
                                // ends through the IsCancellationRequested check instead of the
                                // task faulting.
                                await Task.Delay(500, _balanceCts.Token).ContinueWith((task) => { return; });
                            }
                        }
                    });





                    try
                    {
                        var balanceTask = licenseService.GetCreditBalanceAsync(SettingsHelper.Activation.ActivationId, _balanceCts.Token);


                        // Because the animation task ends only after cancellation, this normally
                        // resumes when the balance request finishes; closing the window can also
                        // end the animation first.
                        await Task.WhenAny(_loadCreditsTask, balanceTask);


                        // Stops the dots before the real balance is written, so the animation
                        // cannot overwrite it.
                        _balanceCts.Cancel();
                        // If the request failed or was cancelled, Result throws and the catch
                        // shows "0".
                        ViewModel.CreditBalance = balanceTask.Result.ToString();
                    }
                    catch
                    {
                        ViewModel.CreditBalance = "0";
                    }
                }
                else
                {
                    ViewModel.ProductName = currentProduct.Name;

                    // Non-perpetual products show the date as year-month-day, or an empty string
                    // when no date is set; perpetual products show PERPETUAL.
                    ViewModel.ProductExpires = currentProduct.Perpetual == false ? currentProduct.Expires?.ToString("yyyy-MM-dd") ?? "" : "PERPETUAL";

                    ViewModel.ProductRenews = currentProduct.Perpetual == false ? currentProduct.Renews?.ToString("yyyy-MM-dd") ?? "" : "PERPETUAL";

                    // A product without a renew date is shown in the grandfathered state.
                    ViewModel.ViewState = currentProduct.Renews == null ?
                        UIAboutWindowViewModel.ViewStates.ActivatedGrandfathered :
                        UIAboutWindowViewModel.ViewStates.ActivatedLicenseKey;

                }
            };

            View.Closing += (sender, args) =>
            {
                _balanceCts?.Cancel();
            };

        }

        public async Task OnShowSelectPlanAndRegister(object a)
        {
            // The About window closes before the plan selection flow is awaited.
            View.Close();
            await _mainWindowController.ShowSelectPlanAndRegisterAsync();
        }



        public async Task OnUnregisterActivation(object a)
        {
            try
            {
                ViewModel.Registering = true;
                var activation = SettingsHelper.Activation;

                // The wait cursor covers both network calls and is restored when the using block
                // ends.
                using (new WaitCursor())
                {
                    await ActivationHelper.GetLicenseService().UnregisterAsync(activation.ActivationId);

                    // The unregistered activation is replaced in settings by a newly requested
                    // anonymous one.
                    SettingsHelper.Activation = await ActivationHelper.RequestAnonymousActivation();
                }

                View.Close();
            }
            catch(ApiException ex)
            {
                // Only ApiException is handled here; its type string and message are joined as
                // "type:message" for the prompt.
                _FailedToUnregister(ex.Type.GetStringValue() + ":" + ex.Message);
            }
            finally
            {
                // Registering is cleared on every path, including success and a handled failure.
                ViewModel.Registering = false;
            }
            
        }

        public void OnTellAFriend(object a)
        {
            ApplicationUtils.TellAFriend();
        }

        private void _FailedToUnregister(string error)
        {
            // Yes clears the local activation without the server call succeeding and closes the
            // window; No leaves both unchanged.
            if (
            AlertHelpers.ShowYesNo(
                $"Failed to unregister.{Environment.NewLine}{Environment.NewLine}{error}{Environment.NewLine}{Environment.NewLine}Remove activation anyway?",
                MessageBoxIconBrushDefaultKeys.Question))
            {
                SettingsHelper.ResetActivation();
                View.Close();
            }
        }

        public Window GetWindow()
        {
            return View;
        }
    }
}
