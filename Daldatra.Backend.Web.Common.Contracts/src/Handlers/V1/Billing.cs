namespace Daldatra.Backend.Web.Common.Handlers.V1.Billing
{
    namespace CreateCustomerPortalSession { public static class CreateCustomerPortalSessionHandler { public const string BaseRoute = "create-customer-portal-session"; } }
    namespace GetBillingPlatformDetails { public static class GetBillingPlatformDetailsHandler { public const string BaseRoute = "get-billing-platform-details"; } }
    namespace GetProductCatalogItems { public static class GetProductCatalogItemsHandler { public const string BaseRoute = "get-product-catalog-items"; } }
    namespace GetSubscriptionDetails { public static class GetSubscriptionDetailsHandler { public const string BaseRoute = "get-subscription-details"; } }
}
