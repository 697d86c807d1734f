namespace Daldatra.Backend.Web.Common.Handlers.V1.Person
{
    namespace AddTags { public static class AddTagsHandler { public const string BaseRoute = "add-tags"; } }
    namespace Create { public static class CreatePersonHandler { public const string BaseRoute = "create-person"; } }
    namespace Delete { public static class DeletePersonHandler { public const string BaseRoute = "delete-person"; } }
    namespace DenyAccess { public static class DenyAccessHandler { public const string BaseRoute = "deny-access"; } }
    namespace Dx { public static class PersonDxHandler { public const string BaseRoute = "person-dx"; } }
    namespace Get { public static class GetPersonHandler { public const string BaseRoute = "get-person"; } }
    namespace GetAll { public static class GetAllPeopleHandler { public const string BaseRoute = "get-all-people"; } }
    namespace GetPersonsRequestingAccess { public static class GetPersonsRequestingAccessHandler { public const string BaseRoute = "get-persons-requesting-access"; } }
    namespace GetSelfServiceItems { public static class GetSelfServiceItemsHandler { public const string BaseRoute = "get-self-service-items"; } }
    namespace GrantAccess { public static class GrantAccessHandler { public const string BaseRoute = "grant-access"; } }
    namespace GrantAccessRbac { public static class GrantAccessRbacHandler { public const string BaseRoute = "grant-access-rbac"; } }
    namespace RemoveTags { public static class RemoveTagsHandler { public const string BaseRoute = "remove-tags"; } }
    namespace Update { public static class PutPersonHandler { public const string BaseRoute = "put-person"; } }
}
