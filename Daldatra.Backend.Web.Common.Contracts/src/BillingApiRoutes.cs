/*
 * Prefixes each billing handler's own BaseRoute with "api/v1/", so the handler constant owns
 * everything after that prefix.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Billing.CreateCustomerPortalSession;
using Daldatra.Backend.Web.Common.Handlers.V1.Billing.GetBillingPlatformDetails;
using Daldatra.Backend.Web.Common.Handlers.V1.Billing.GetProductCatalogItems;
using Daldatra.Backend.Web.Common.Handlers.V1.Billing.GetSubscriptionDetails;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class BillingApiRoutes
{
    /// <summary>
    /// These are compile-time constants, so a changed handler BaseRoute reaches code in other
    /// assemblies only after that code is rebuilt.
    /// </summary>
    public const string CreateCustomerPortalSession = $"{ApiRoutes.Base}/{CreateCustomerPortalSessionHandler.BaseRoute}";

    public const string GetSubscriptionDetails = $"{ApiRoutes.Base}/{GetSubscriptionDetailsHandler.BaseRoute}";

    public const string GetProductCatalogItems = $"{ApiRoutes.Base}/{GetProductCatalogItemsHandler.BaseRoute}";

    public const string GetBillingPlatformDetails = $"{ApiRoutes.Base}/{GetBillingPlatformDetailsHandler.BaseRoute}";
}
