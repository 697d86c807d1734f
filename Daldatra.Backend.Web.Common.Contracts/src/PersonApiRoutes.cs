/*
 * Builds person paths, each "api/v1/" plus a handler's BaseRoute. They cover reads, create, update
 * and delete, access requests and grants, self-service items and tags.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Person.AddTags;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.Create;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.Delete;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.DenyAccess;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.Dx;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.Get;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.GetAll;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.GetPersonsRequestingAccess;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.GetSelfServiceItems;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.GrantAccess;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.GrantAccessRbac;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.RemoveTags;
using Daldatra.Backend.Web.Common.Handlers.V1.Person.Update;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class PersonApiRoutes
{
    public const string Dx = $"{ApiRoutes.Base}/{PersonDxHandler.BaseRoute}";

    public const string GetAll = $"{ApiRoutes.Base}/{GetAllPeopleHandler.BaseRoute}";

    public const string Get = $"{ApiRoutes.Base}/{GetPersonHandler.BaseRoute}";

    public const string Delete = $"{ApiRoutes.Base}/{DeletePersonHandler.BaseRoute}";

    /// <summary>
    /// The update path is named Put after PutPersonHandler, although the namespace imported for it
    /// is Person.Update.
    /// </summary>
    public const string Put = $"{ApiRoutes.Base}/{PutPersonHandler.BaseRoute}";

    public const string Create = $"{ApiRoutes.Base}/{CreatePersonHandler.BaseRoute}";

    public const string GetPersonsRequestingAccess = $"{ApiRoutes.Base}/{GetPersonsRequestingAccessHandler.BaseRoute}";

    /// <summary>
    /// GrantAccess and GrantAccessRbac read separate handlers, so both paths exist at once.
    /// DenyAccess below is their counterpart.
    /// </summary>
    public const string GrantAccess = $"{ApiRoutes.Base}/{GrantAccessHandler.BaseRoute}";

    public const string GrantAccessRbac = $"{ApiRoutes.Base}/{GrantAccessRbacHandler.BaseRoute}";

    public const string DenyAccess = $"{ApiRoutes.Base}/{DenyAccessHandler.BaseRoute}";

    public const string GetSelfServiceItems = $"{ApiRoutes.Base}/{GetSelfServiceItemsHandler.BaseRoute}";

    /// <summary>
    /// AddTagsHandler and RemoveTagsHandler here are the Person.AddTags and Person.RemoveTags
    /// types. ComputerApiRoutes uses same-named types from Computer namespaces, so which one binds
    /// depends only on each file's usings.
    /// </summary>
    public const string AddTags = $"{ApiRoutes.Base}/{AddTagsHandler.BaseRoute}";

    public const string RemoveTags = $"{ApiRoutes.Base}/{RemoveTagsHandler.BaseRoute}";
}
