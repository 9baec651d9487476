// Stand-in for the sign-in (passport) service, an outside host that can't be had here.
// It answers from its own small list of users: pstId, current loginCode, company and the
// request types each may run ("*" for all). No real accounts are made or checked.
using System.Collections.Generic;
using System.Linq;
using prileVex.Helper;

namespace Passport
{
    public static class PassportService
    {
        private class User
        {
            public int PstID;
            public string LoginCode;
            public int CorpID;
            public string UserPower;
        }

        private static readonly List<User> Users = new List<User>
        {
            new User { PstID = 1, LoginCode = "LC-0001", CorpID = 1, UserPower = "*" },
            new User { PstID = 2, LoginCode = "LC-0002", CorpID = 1, UserPower = "SYS_SYSDEPT_PAGE,SYS_SYSDEPT_VIEW" },
            new User { PstID = 3, LoginCode = "LC-0003", CorpID = 2, UserPower = "*" }
        };

        /// <summary>
        /// 校验用户的登录代码
        /// </summary>
        public static PassportModel Validate(ValidateRequest request)
        {
            User user = Users.FirstOrDefault(u => u.PstID == request.pstId);
            if (user == null || user.LoginCode != request.loginCode)
            {
                return new PassportModel { statusCode = "error", message = "用户未登录或登录已失效！" };
            }
            return new PassportModel
            {
                statusCode = "ok",
                PstID = user.PstID.ToString(),
                LoginCode = user.LoginCode,
                CorpID = user.CorpID.ToString(),
                UserPower = user.UserPower
            };
        }

        /// <summary>
        /// 用户的权限（请求类型，以“,”分隔；“*”为全部）
        /// </summary>
        public static string UserPower(int pstId)
        {
            User user = Users.FirstOrDefault(u => u.PstID == pstId);
            return user == null ? "" : user.UserPower;
        }
    }
}
