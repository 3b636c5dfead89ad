// Stand-in for the licence and billing service's client, which cannot be had. Only the members the programs call.
// The service refuses every call with an ApiException, so registration, activation, credits, products and billing
// are always refused. It makes no key and lets nothing pass the licence check.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Valbera.License.Client
{
    public class LicenseService
    {
        private readonly string _url;
        private readonly string _secret;

        public LicenseService(string url, string secret)
        {
            _url = url;
            _secret = secret;
        }

        public Task<ApiGetProductsResponse> GetProductsAsync() => Refuse<ApiGetProductsResponse>();

        public Task CreateRegistrationAsync(string email, string profession, string clientKey) => Refuse<object>();

        public Task<Activation> RegisterAsync(Guid licenseKey, string fingerprint, string userAgent, string machineName, string clientKey) => Refuse<Activation>();

        public Task<Activation> RegisterAnonymousAsync(string fingerprint, string userAgent, string machineName, string clientKey) => Refuse<Activation>();

        public Task<Activation> VerifyRegistrationAsync(Guid activationId, string fingerprint) => Refuse<Activation>();

        public Task UnregisterAsync(Guid activationId) => Refuse<object>();

        public Task<int> GetCreditBalanceAsync(Guid activationId, CancellationToken token) => Refuse<int>();

        /// <summary>Opens a session in which a skill runs the given number of jobs; returns the session's id.</summary>
        public Task<Guid> RegisterSkillSessionAsync(Guid activationId, string clientName, string skillId, int jobCount) => Refuse<Guid>();

        public Task<int> GetSkillJobCreditCostAsync(Guid activationId, string skillId) => Refuse<int>();

        public Task<string> GetBillingUrlAsync(Guid activationId) => Refuse<string>();

        /// <summary>
        /// Nothing is sent: each call gets back a task that has already faulted with
        /// ServiceUnavailable, so callers meet the ApiException when they await it, not at the
        /// call.
        /// </summary>
        private Task<T> Refuse<T>()
        {
            return Task.FromException<T>(new ApiException(ApiExceptionType.ServiceUnavailable, $"The licence service at '{_url}' refused the request."));
        }
    }

    public class ApiException : Exception
    {
        public ApiException(ApiExceptionType type, string message) : base(message)
        {
            Type = type;
        }

        public ApiExceptionType Type { get; }
    }

    public enum ApiExceptionType
    {
        Unknown,
        [StringValue("Service unavailable")]
        ServiceUnavailable,
        [StringValue("Not found")]
        NotFound,
        [StringValue("Invalid email format")]
        InvalidEmailFormat,
        [StringValue("Over activation limit")]
        OverActivationLimit
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public static class ApiExceptionTypeExtensions
    {
        /// <summary>The text of the value's <see cref="StringValueAttribute"/>, or null when it has none.</summary>
        public static string GetStringValue(this ApiExceptionType type)
        {
            var field = typeof(ApiExceptionType).GetField(type.ToString());
            return field == null ? null : ((StringValueAttribute)Attribute.GetCustomAttribute(field, typeof(StringValueAttribute)))?.Value;
        }
    }

    public class Activation
    {
        public Guid ActivationId { get; set; }
        public bool IsAnonymous { get; set; }
        public string Email { get; set; }
        public string CustomerName { get; set; }
        public string ReferralKey { get; set; }
        public ActivationProduct CurrentProduct { get; set; }
    }

    public class ActivationProduct
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public bool Unlimited { get; set; }
        public bool AllowCli { get; set; }
        public bool AllowBatchProcessing { get; set; }
        public bool? Perpetual { get; set; }
        public DateTime? Expires { get; set; }
        public DateTime? Renews { get; set; }
    }

    public class ApiGetProductsResponse
    {
        public List<Product> Products { get; set; } = new List<Product>();

        public class Product
        {
            public string Key { get; set; }
            public string Name { get; set; }
            public bool Unlimited { get; set; }
            public double PriceInUsd { get; set; }
            public int MonthlyCredits { get; set; }
            public string PurchaseUrl { get; set; }
            public int FileTypes { get; set; }
            public int Skills { get; set; }
        }
    }
}
