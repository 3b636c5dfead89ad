using System;
using System.Threading.Tasks;
using Valbera.Core.Properties;
using Valbera.License.Client;

namespace Valbera.Core
{
    /// <summary>The licence check: every start asks the licence service for the activation.</summary>
    public static class ActivationHelper
    {
        public static LicenseService GetLicenseService()
        {
            return new LicenseService(Resources.LicenseUrl, Resources.LicenseSecret);
        }

        /// <summary>The stored activation's id, or the id of a new anonymous activation, which is then stored.</summary>
        public static async Task<Guid> GetOrRequestActivationId()
        {
            var activation = SettingsHelper.Activation;
            if (activation == null)
            {
                activation = await RequestAnonymousActivation();
                SettingsHelper.Activation = activation;
            }
            return activation.ActivationId;
        }

        /// <summary>Asks the licence service for an anonymous activation of this machine.</summary>
        public static Task<Activation> RequestAnonymousActivation()
        {
            return GetLicenseService().RegisterAnonymousAsync(SettingsHelper.FingerPrint.Value, CoreUtils.GetUserAgent(), CoreUtils.GetMachineName(), CoreUtils.ClientKey.Value);
        }

        /// <summary>
        /// Has the licence service confirm the activation (the stored one when no id is given) and stores the
        /// activation it returns.
        /// </summary>
        public static async Task VerifyRegistrationAsync(Guid? activationId = null)
        {
            var id = activationId ?? await GetOrRequestActivationId();
            SettingsHelper.Activation = await GetLicenseService().VerifyRegistrationAsync(id, SettingsHelper.FingerPrint.Value);
        }
    }
}
