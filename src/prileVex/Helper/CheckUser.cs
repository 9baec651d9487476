/*
 * Puts the passport and activation services behind static calls that request handlers use. They
 * check a login, test one permission code against the user's grants, and activate a company, with
 * passport results mapped onto the shared Response shape.
 */
using System;
using System.Linq;
using Activation;
using Passport;

namespace prileVex.Helper
{
    /// <summary>
    /// 用户校验：登录、权限、激活
    /// </summary>
    static class CheckUser
    {
        /// <summary>
        /// 校验用户登录（通行证）
        /// </summary>
        public static Response Entrance(Request request)
        {
            PassportModel passport = PassportService.Validate(new ValidateRequest
            {
                pstId = request.pstId,
                loginCode = request.loginCode,
                pdName = request.pdName,
                pdCode = request.pdCode
            });
            // Only the status code and message from the passport result are passed back, so the
            // caller sees the passport's own verdict.
            return new Response { statusCode = passport.statusCode, message = passport.message };
        }

        /// <summary>
        /// 用户是否有权执行该请求
        /// </summary>
        public static bool IsUserPower(int pstId, string type)
        {
            string[] powers = PassportService.UserPower(pstId).Split(',');
            // A "*" grant allows every type. Otherwise the match is exact and case-sensitive with
            // no trimming, so the grant list "Add,Edit" allows "Edit", but "Add, Edit" splits into
            // " Edit", which does not match.
            return powers.Contains("*") || powers.Contains(type);
        }

        /// <summary>
        /// 激活系统
        /// </summary>
        public static Response Active(ActiveRequest request)
        {
            // The company id is logged before the call, so the attempt is recorded even if
            // activation throws.
            FileHelper.WriteFile("激活请求：corpId=" + request.corpId);
            return ActivationService.Active(request.cmsKey, request.corpId);
        }
    }
}
