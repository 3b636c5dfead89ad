/*
 * Checks whether the machine can reach the internet and stores the answer in the main window view
 * model's HasInternetConnection. Start creates a dispatcher timer whose Tick runs Refresh, runs
 * one check right away, and then starts the timer. Refresh also changes how often the timer fires:
 * every two seconds while offline and every minute while online. Refresh writes to the timer's
 * Interval, so Start must run before any direct call to Refresh.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using Valbera.UI.ViewModels;

namespace Valbera.UI.Controllers.Helpers
{
    public class InternetConnectionTracker
    {
        private readonly HttpClient _httpClient;
        private readonly UIMainWindowViewModel _viewModel;
        private DispatcherTimer _hasInternetConnectionTimer;

        public InternetConnectionTracker(UIMainWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            // The five-second timeout limits each HEAD request, so a check in which all three
            // sites fail takes at most about fifteen seconds.
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(5)
            };
        }

        public async Task Start()
        {
            _hasInternetConnectionTimer = new DispatcherTimer();
            _hasInternetConnectionTimer.Tick += async (object o, EventArgs e) => {
                await Refresh();
            };
            _hasInternetConnectionTimer.Interval = new TimeSpan(0, 1, 0);

            // The first check runs before the timer starts, so the view model gets a value without
            // waiting a full minute for the first Tick.
            await Refresh();

            _hasInternetConnectionTimer.Start();
        }

        public async Task Refresh()
        {
            _viewModel.HasInternetConnection = await HasInternetConnection().ConfigureAwait(false);

            if (!_viewModel.HasInternetConnection)
            {
                _hasInternetConnectionTimer.Interval = new TimeSpan(0, 0, 2);
            }
            else
            {
                _hasInternetConnectionTimer.Interval = new TimeSpan(0, 1, 0);
            }
        }

        private async Task<bool> HasInternetConnection()
        {
            // try multiple urls in case some corps block these sites
            var urls = new[]
            {
                "https://valbera.com",
                "https://www.google.com",
                "https://www.microsoft.com"
            };

            // Sites are tried in order, and the first one that answers with a success status
            // returns true. Non-success codes and exceptions move on to the next URL. False comes
            // back only when all three fail.
            foreach (var url in urls)
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Head, url);
                    var response = await _httpClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                }
                catch
                {
                    // couldn't connect, carry on
                }
            }

            return false;
        }
    }
}
