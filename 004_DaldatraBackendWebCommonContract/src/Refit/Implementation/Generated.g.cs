namespace Refit.Implementation
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::Daldatra.Agent.HttpRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    static class Generated
    {
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.Generated))]
        public static void Initialize()
        {
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Daldatra.Agent.HttpRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class DaldatraAgentHttpIBackendApi : global::Daldatra.Agent.Http.IBackendApi
        {
            private readonly IRequestBuilder requestBuilder;

            public global::System.Net.Http.HttpClient Client { get; }

            static readonly global::System.Type[] ______typeParameters = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[] { typeof(global::System.Threading.CancellationToken) };

            public DaldatraAgentHttpIBackendApi(global::System.Net.Http.HttpClient client, IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />

            public async global::System.Threading.Tasks.Task<global::Daldatra.Shared.DataContracts.Agent.GetAgentSha256HashResponse> GetAgentSha256Hash(global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { cancellationToken };
                return (await ((global::System.Threading.Tasks.Task<global::Daldatra.Shared.DataContracts.Agent.GetAgentSha256HashResponse>)requestBuilder.BuildRestResultFuncForMethod("GetAgentSha256Hash", ______typeParameters)(Client, ______arguments)).ConfigureAwait(false));
            }

            async global::System.Threading.Tasks.Task<global::Daldatra.Shared.DataContracts.Agent.GetAgentSha256HashResponse> global::Daldatra.Agent.Http.IBackendApi.GetAgentSha256Hash(global::System.Threading.CancellationToken cancellationToken)
            {
                var ______arguments = new object[] { cancellationToken };
                return (await ((global::System.Threading.Tasks.Task<global::Daldatra.Shared.DataContracts.Agent.GetAgentSha256HashResponse>)requestBuilder.BuildRestResultFuncForMethod("GetAgentSha256Hash", ______typeParameters0)(Client, ______arguments)).ConfigureAwait(false));
            }
        }
    }
}

namespace Daldatra.Agent.HttpRefitInternalGenerated
{
    using global::System;

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    // We want to hide this type from intellisense and API scanners.
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        // Summary:
        //     Flag to indicate whether the annotated type should preserve all members.
        public bool AllMembers;

        // Summary:
        //     Flag to indicate whether the presence of the annotated type should force inclusion.
        public bool Conditional;
    }
}
