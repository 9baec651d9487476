using System;

namespace prileVex.Helper
{
    /// <summary>
    /// Ids and verification flags are all strings here, while the request classes carry pstId and
    /// corpId as int.
    /// </summary>
    public class PassportModel
    {
        /// <summary>
        /// statusCode and message carry the call result next to the profile fields.
        /// </summary>
        public string statusCode { get; set; }

        public string message { get; set; }

        public string LoginCode { get; set; }		// 用户登录代码
        public string PstID { get; set; }			// 用户编号
        public string PstLastName { get; set; }		// 用户名
        public string PstFirstName { get; set; }		// 用户昵称
        public string PstSex { get; set; }			// 性别
        /// <summary>
        /// Nullable, so a missing birthday stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? PstBirthday { get; set; }		// 生日
        public string PstMobile { get; set; }		// 手机
        public string PstEmail { get; set; }    	        // Email
        public string PstRank { get; set; }         	// 账户等级
        public string PstAuEmail { get; set; }    	// Email已验证？
        public string PstAuMobile { get; set; }   	// 手机已验证？
        public string PstAuUser { get; set; }     	// 实名已验证？
        public string PstAuCorp { get; set; }      	// 企业认证？
        public string CorpID { get; set; }			// 企业或小组编号
        public string CorpName { get; set; }		// 企业或小组名
        public string CorpDepart { get; set; }		// 部门名
        public string CorpPost { get; set; }		// 岗位名
        public string UserPower { get; set; }			// 权限
        public string CorpChk { get; set; }       	// 是否验证部门
        public string CorpPower { get; set; }    	// 管理权限
        public string CmsChk { get; set; }        	// 是否激活系统
        public string CmsVip { get; set; }        	// 免费用户
        public string CmsVipEnd { get; set; }     	// 服务期至
        public string CmsModule { get; set; }     	// 业务类型
        public string CmsServer { get; set; }     	// 服务类型
    }
}
