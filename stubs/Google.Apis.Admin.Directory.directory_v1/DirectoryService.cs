// Stand-in for Google.Apis.Admin.Directory.directory_v1 (Admin SDK Directory API), which no
// registry serves: only the members the cloud interfaces call. The one call, members.hasMember,
// goes over HTTP through the Google.Apis request machinery, with the caller's credentials.
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Admin.Directory.directory_v1
{
    /// <summary>
    /// The Directory API. Its address is https://admin.googleapis.com/ unless the initializer
    /// gives a BaseUri.
    /// </summary>
    public class DirectoryService : BaseClientService
    {
        public DirectoryService(Initializer initializer)
            : base(initializer)
        {
            BaseUri = initializer.BaseUri ?? "https://admin.googleapis.com/";
            Members = new MembersResource(this);
        }

        public static class Scope
        {
            public const string AdminDirectoryGroupMemberReadonly = "https://www.googleapis.com/auth/admin.directory.group.member.readonly";
        }

        public MembersResource Members { get; }

        public override IList<string> Features => new string[0];

        public override string Name => "admin";

        public override string BaseUri { get; }

        public override string BasePath => string.Empty;
    }

    /// <summary> The members of groups. </summary>
    public class MembersResource
    {
        private readonly IClientService _service;

        public MembersResource(IClientService service)
        {
            _service = service;
        }

        /// <summary> Whether memberKey (an email address or id) belongs to the group groupKey. </summary>
        public HasMemberRequest HasMember(string groupKey, string memberKey)
        {
            return new HasMemberRequest(_service, groupKey, memberKey);
        }

        public class HasMemberRequest : ClientServiceRequest<Data.MembersHasMember>
        {
            public HasMemberRequest(IClientService service, string groupKey, string memberKey)
                : base(service)
            {
                GroupKey = groupKey;
                MemberKey = memberKey;
                InitParameters();
            }

            [RequestParameter("groupKey", RequestParameterType.Path)]
            public string GroupKey { get; }

            [RequestParameter("memberKey", RequestParameterType.Path)]
            public string MemberKey { get; }

            public override string MethodName => "hasMember";

            public override string HttpMethod => "GET";

            public override string RestPath => "admin/directory/v1/groups/{groupKey}/hasMember/{memberKey}";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("groupKey", new Parameter { Name = "groupKey", IsRequired = true, ParameterType = "path" });
                RequestParameters.Add("memberKey", new Parameter { Name = "memberKey", IsRequired = true, ParameterType = "path" });
            }
        }
    }
}

namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    /// <summary> The reply of members.hasMember. </summary>
    public class MembersHasMember
    {
        [JsonProperty("isMember")]
        public bool? IsMember { get; set; }
    }
}
